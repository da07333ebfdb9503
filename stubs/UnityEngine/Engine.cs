// Stand-in for the Unity engine (not Unity itself): the player loop, the serializer's rules,
// Time, Input, Application, SystemInfo, Screen and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    internal static class Engine {
        internal static readonly Dictionary<int, Object> byId = new Dictionary<int, Object>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        internal static readonly List<Exception> errors = new List<Exception>();
        internal static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
        /// <summary>Above 0 while a scene is built or a copy is made: no Awake until it is done.</summary>
        internal static int suspend;
        static float fixedTime;
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name, int args) {
            if (methods.TryGetValue((type, name, args), out var found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
            return methods[(type, name, args)] = found;
        }

        /// <summary>Sends a message by name, as the engine does: a missing method is no error, and an
        /// exception is logged without stopping the frame.</summary>
        internal static bool Call(object target, string name, params object[] args) {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) return false;
            if (m.ReturnType == typeof(IEnumerator) && target is MonoBehaviour mb) {
                Guard(() => mb.StartCoroutine((IEnumerator)m.Invoke(target, args)));
                return true;
            }
            Guard(() => m.Invoke(target, args));
            return true;
        }

        internal static void Guard(Action action) {
            try {
                action();
            } catch (TargetInvocationException e) {
                Report(e.InnerException ?? e);
            } catch (Exception e) {
                Report(e);
            }
        }

        static void Report(Exception e) {
            errors.Add(e);
            Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
        }

        /// <summary>Runs Awake and OnEnable (and the engine components' own enabling) on what an
        /// activation or a parent change has made active, and OnDisable on what it made inactive.</summary>
        internal static void HierarchyChanged(GameObject go, bool wasActive) {
            bool now = go.activeInHierarchy;
            if (suspend > 0 || wasActive == now) return;
            if (now) Activate(go); else Deactivate(go);
        }

        internal static void Activate(GameObject go) {
            if (suspend > 0 || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (!c.destroyed && go.activeInHierarchy && (!(c is Behaviour b) || b.enabled || c is MonoBehaviour)) c.EngineEnable();
            foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go) {
            foreach (var c in go.components.ToArray()) {
                c.EngineDisable();
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfField) Deactivate(child.gameObject);
        }

        internal static void StopCoroutines(MonoBehaviour mb) {
            foreach (var c in coroutines)
                if (c.owner == mb) c.done = true;
        }

        internal static void DestroyNow(Object obj) {
            if (!obj) return;
            if (obj is GameObject go) {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                go.transform.parentField?.children.Remove(go.transform);
                go.transform.parentField = null;
            } else if (obj is Component c && !(c is Transform)) {
                if (c.gameObject.activeInHierarchy) c.EngineDisable();
                Forget(c);
                c.gameObject.components.Remove(c);
            } else {
                obj.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go) {
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray()) Forget(c);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void Forget(Component c) {
            if (c is MonoBehaviour mb) {
                StopCoroutines(mb);
                invokes.RemoveAll(i => i.owner == mb);
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
            components.Remove(c);
        }

        internal static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) where T : Object {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) {
                var copy = (T)Activator.CreateInstance(original.GetType(), true);
                Serialization.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name;
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            suspend++;
            try {
                GameObject root = CreateCopies(source, map);
                foreach (var pair in map)
                    if (pair.Key is Component) Serialization.CopyFields(pair.Key, pair.Value, map);
                root.name = source.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, worldStays);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            } finally {
                suspend--;
            }
            var result = (GameObject)map[source];
            Activate(result);
            return (T)map[original];
        }

        static GameObject CreateCopies(GameObject source, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.activeSelfField = source.activeSelfField;
            map[source] = copy;
            foreach (var c in source.components) {
                if (c.destroyed) continue;
                if (c is Transform) {
                    map[c] = copy.transform;
                    continue;
                }
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children) {
                if (child.destroyed) continue;
                GameObject cc = CreateCopies(child.gameObject, map);
                cc.transform.parentField = copy.transform;
                copy.transform.children.Add(cc.transform);
            }
            return copy;
        }

        internal static void Advance(Coroutine c) {
            bool more = false;
            try {
                more = c.routine.MoveNext();
            } catch (Exception e) {
                Report(e);
            }
            if (!more) {
                c.done = true;
                return;
            }
            c.resumeFrame = Time.frameCount + 1;
            c.resumeTime = 0;
            c.waitFor = null;
            switch (c.routine.Current) {
                case WaitForSeconds w:
                    c.resumeTime = Time.time + w.seconds;
                    break;
                case Coroutine inner:
                    c.waitFor = inner;
                    break;
                case IEnumerator nested:
                    c.waitFor = c.owner.StartCoroutine(nested);
                    break;
            }
        }

        /// <summary>The scripts in the host's execution order, creation order among equals.</summary>
        static MonoBehaviour[] Scripts() =>
            components.OfType<MonoBehaviour>().OrderBy(mb => executionOrder.TryGetValue(mb.GetType(), out int order) ? order : 0).ToArray();

        static void EachBehaviour(string message) {
            foreach (var mb in Scripts())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, message);
        }

        static void RunStarts() {
            foreach (var mb in Scripts())
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled) {
                    mb.started = true;
                    Call(mb, "Start");
                }
        }

        /// <summary>One frame of the player loop at the fixed step.</summary>
        internal static void Frame() {
            const float step = 0.02f;
            Time.frameCount++;
            Time.unscaledTime += step;
            float dt = step * Time.timeScale;
            Time.time += dt;
            Time.timeSinceLevelLoad += dt;
            RunStarts();
            fixedTime += dt;
            while (dt > 0 && fixedTime >= Time.fixedDeltaTime - 1e-5f) {
                fixedTime -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                EachBehaviour("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = dt;
            RunStarts();
            EachBehaviour("Update");
            foreach (var c in coroutines.ToArray()) {
                if (c.done || !c.owner || !c.owner.gameObject.activeInHierarchy) continue;
                if (Time.frameCount < c.resumeFrame || Time.time < c.resumeTime || (c.waitFor != null && !c.waitFor.done)) continue;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var i in invokes.ToArray())
                if (Time.time >= i.time && invokes.Remove(i) && i.owner) Call(i.owner, i.method);
            foreach (var c in components.ToArray())
                if (c is Animator a && a.isActiveAndEnabled) a.Step(dt);
            EachBehaviour("LateUpdate");
            Input.EndFrame();
            foreach (var d in pendingDestroys.ToArray())
                if (Time.time >= d.time) {
                    pendingDestroys.Remove(d);
                    DestroyNow(d.obj);
                }
            SceneManagement.SceneManager.LoadPending();
            if (errors.Count > 0) {
                var all = new AggregateException(errors);
                errors.Clear();
                throw all;
            }
        }
    }

    /// <summary>What Unity's serializer does with a script's fields.</summary>
    internal static class Serialization {
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        internal static IEnumerable<FieldInfo> Fields(Type type, bool serializedOnly) {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (serializedOnly ? IsSerialized(f) : !f.IsNotSerialized && !f.IsInitOnly) yield return f;
        }

        internal static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
            && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray && !t.IsGenericType;

        /// <summary>Empty arrays and lists, new events, new [Serializable] instances and "" for a new script's fields.</summary>
        internal static void FillDefaults(object target, int depth = 0) {
            if (depth > 7 || target.GetType().Assembly == typeof(Object).Assembly) return;
            foreach (var f in Fields(target.GetType(), true)) {
                if (f.GetValue(target) != null) continue;
                object value = DefaultValue(f.FieldType, depth);
                if (value != null) f.SetValue(target, value);
            }
        }

        internal static object DefaultValue(Type t, int depth) {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) return Activator.CreateInstance(t);
            if (IsSerializableClass(t)) {
                object v = Activator.CreateInstance(t, true);
                FillDefaults(v, depth + 1);
                return v;
            }
            return null;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
            foreach (var f in Fields(from.GetType(), false)) {
                object v = f.GetValue(from);
                if (Copyable(v)) f.SetValue(to, CopyValue(v, map));
            }
        }

        static bool Copyable(object v) {
            if (v == null) return true;
            Type t = v.GetType();
            return v is Object || t.IsValueType || t == typeof(string) || t.IsArray || v is Events.UnityEventBase
                   || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || IsSerializableClass(t);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map) {
            switch (v) {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var l = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) l.Add(CopyValue(item, map));
                    return l;
                case Events.UnityEventBase e: return e.Copy();
            }
            if (v.GetType().IsValueType) return v;
            object copy = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, copy, map);
            return copy;
        }
    }

    public static class Time {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>();

        public static Vector3 mousePosition { get; private set; }
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButton(int button) => buttons.Contains(button);

        // Host-only: the host feeds the input devices.
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static void SetKey(KeyCode key, bool held) {
            if (held && keys.Add(key)) keysDown.Add(key);
            if (!held) keys.Remove(key);
        }

        public static void SetMouseButton(int button, bool held) {
            if (held) buttons.Add(button); else buttons.Remove(button);
        }

        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        internal static void EndFrame() => keysDown.Clear();
    }

    public static class Application {
        public static bool isPlaying => true;
        public static bool isEditor => false;

        /// <summary>A folder on this machine; the environment variable GAME_DATA_PATH overrides it.</summary>
        public static string persistentDataPath {
            get {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "platformer");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() => quitRequested = true;

        // Host-only: whether Quit was called, and the loop that plays frames.
        public static bool quitRequested { get; private set; }

        public static void RunFrames(int count = 1) {
            for (int i = 0; i < count && !quitRequested; i++) Engine.Frame();
        }
    }

    public static class SystemInfo {
        public static DeviceType deviceType => DeviceType.Desktop;
    }

    public static class Screen {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        public static void SetResolution(int width, int height, bool fullscreen) {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
