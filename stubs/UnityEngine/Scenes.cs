// Stand-in for the Unity engine (not Unity itself): scene loading, Resources and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single }

    public struct Scene {
        public string name { get; internal set; }
    }

    public static class SceneManager {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene active = new Scene { name = "" };
        static string pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>Loads at the end of the frame: what is not kept on load is destroyed and the scene's
        /// builder makes the new one.</summary>
        public static void LoadScene(string sceneName) {
            // An unknown scene name throws ArgumentException in this stub, whereas Unity only logs
            // an error and loads nothing.
            if (!builders.ContainsKey(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' is not in the build");
            pending = sceneName;
        }

        // Host-only: what each scene holds, made in code.
        public static void AddScene(string sceneName, Action build) => builders[sceneName] = build;

        internal static void LoadPending() {
            if (pending == null) return;
            string sceneName = pending;
            pending = null;
            foreach (var go in Engine.objects.ToArray())
                if (go && go.transform.parent == null && !go.keepOnLoad) Engine.DestroyNow(go);
            active = new Scene { name = sceneName };
            Time.timeSinceLevelLoad = 0;
            Engine.suspend++;
            try {
                builders[sceneName]();
            } finally {
                Engine.suspend--;
            }
            foreach (var go in Engine.objects.ToArray())
                if (go.transform.parent == null) Engine.Activate(go);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine {
    public static class Resources {
        static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        public static T[] LoadAll<T>(string path) where T : Object =>
            assets.Where(a => a.path == path || a.path.StartsWith(path + "/")).Select(a => a.asset).OfType<T>().ToArray();

        // Host-only: an asset placed under a Resources folder.
        public static void Add(string path, Object asset) => assets.Add((path, asset));
    }

    /// <summary>Public and [SerializeField] fields in declaration order; objects as their instance ids.</summary>
    public static class JsonUtility {
        public static string ToJson(object obj) {
            var sb = new StringBuilder();
            Write(sb, obj, obj.GetType());
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v, Type t) {
            // At the top level, a UnityEngine.Object is written here only as its instanceID,
            // whereas Unity's ToJson writes the serialized fields of a MonoBehaviour or
            // ScriptableObject.
            if (typeof(Object).IsAssignableFrom(t)) {
                sb.Append("{\"instanceID\":").Append(v is Object o && o ? o.GetInstanceID() : 0).Append('}');
            } else if (t == typeof(string)) {
                sb.Append(System.Text.Json.JsonSerializer.Serialize((string)v ?? ""));
            } else if (t == typeof(bool)) {
                sb.Append((bool)v ? "true" : "false");
            } else if (t == typeof(float)) {
                sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
            } else if (t == typeof(double)) {
                sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture));
            } else if (t.IsEnum) {
                sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
            } else if (t.IsPrimitive) {
                sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
            } else if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                foreach (var item in (IEnumerable)v ?? Array.Empty<object>()) {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(sb, item, e);
                }
                sb.Append(']');
            } else {
                v = v ?? Activator.CreateInstance(t, true);
                sb.Append('{');
                bool first = true;
                foreach (var f in Serialization.Fields(t, true)) {
                    if (!Writable(f.FieldType)) continue;
                    if (!first) sb.Append(',');
                    first = false;
                    sb.Append('"').Append(f.Name).Append("\":");
                    Write(sb, f.GetValue(v), f.FieldType);
                }
                sb.Append('}');
            }
        }

        static bool Writable(Type t) {
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            return typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string)
                   || Serialization.IsSerializableClass(t) || (t.IsValueType && t.IsDefined(typeof(SerializableAttribute), false));
        }

        /// <summary>A parse error is an ArgumentException, as the engine gives it.</summary>
        public static T FromJson<T>(string json) {
            try {
                // For a T derived from UnityEngine.Object, this returns the live object with the
                // JSON's instance id, or null, whereas Unity's FromJson rejects such types with an
                // ArgumentException.
                return (T)Read(JsonNode.Parse(json), typeof(T));
            } catch (System.Text.Json.JsonException e) {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }

        static object Read(JsonNode node, Type t) {
            if (typeof(Object).IsAssignableFrom(t)) {
                int id = node?["instanceID"]?.GetValue<int>() ?? 0;
                return Engine.byId.TryGetValue(id, out var o) && o && t.IsInstanceOfType(o) ? o : null;
            }
            if (t == typeof(string)) return node?.GetValue<string>() ?? "";
            if (t.IsEnum) return Enum.ToObject(t, node?.GetValue<long>() ?? 0);
            if (t.IsPrimitive) return node == null ? Activator.CreateInstance(t) : System.Text.Json.JsonSerializer.Deserialize(node.ToJsonString(), t);
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = (node as JsonArray ?? new JsonArray()).Select(n => Read(n, e)).ToArray();
                if (!t.IsArray) {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var item in items) list.Add(item);
                    return list;
                }
                var arr = Array.CreateInstance(e, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            object target = t.GetConstructor(Type.EmptyTypes) != null || t.IsValueType
                ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            if (node is JsonObject obj)
                foreach (var f in Serialization.Fields(t, true))
                    if (obj.ContainsKey(f.Name) && Writable(f.FieldType)) f.SetValue(target, Read(obj[f.Name], f.FieldType));
            return target;
        }
    }
}
