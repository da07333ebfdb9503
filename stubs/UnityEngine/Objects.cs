// Stand-in for the Unity engine (not Unity itself): objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        static int nextId;
        [NonSerialized] internal readonly int id;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name = "";

        public Object() {
            id = ++nextId;
            Engine.byId[id] = this;
        }

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => id;

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Clone(original, null, false, position, rotation);

        /// <summary>Destroyed at the end of the frame, or once t scaled seconds have passed.</summary>
        public static void Destroy(Object obj, float t = 0f) {
            if (obj) Engine.pendingDestroys.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        /// <summary>
        /// A child object, or a component on one, marks its root to be kept here, unlike Unity,
        /// which only warns and keeps nothing when the object is not a root.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            // The new instance is named after its type here, unlike Unity, where it starts with an
            // empty name.
            so.name = typeof(T).Name;
            Serialization.FillDefaults(so);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public sealed class GameObject : Object {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool keepOnLoad;
        [NonSerialized] readonly Transform _transform;
        internal bool activeSelfField = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            _transform = new Transform();
            Attach(_transform);
            Engine.objects.Add(this);
        }

        public Transform transform => _transform;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is compared as it stands, unlike Unity, which reports an error for a tag that
        /// is not defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value) {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            Engine.HierarchyChanged(this, was);
        }

        internal void Attach(Component c) {
            c.gameObjectField = this;
            components.Add(c);
            Engine.components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Serialization.FillDefaults(c);
            if (Engine.suspend == 0 && activeInHierarchy) c.EngineEnable();
            return c;
        }

        public T GetComponent<T>() {
            foreach (var c in components)
                if (c is T t && !c.destroyed) return t;
            return default;
        }

        public T[] GetComponents<T>() {
            var list = new List<T>();
            foreach (var c in components)
                if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list) {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components)
                if (c is T t && !c.destroyed) list.Add(t);
            foreach (var child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>() {
            for (Transform t = transform; t != null; t = t.parent) {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object that has one.</summary>
        public void SendMessage(string methodName, object value = null) {
            // A method name that no component has is passed over silently, unlike Unity, whose
            // default options log an error when nothing receives the message.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) {
                    if (value == null) Engine.Call(c, methodName);
                    else Engine.Call(c, methodName, value);
                }
        }

        /// <summary>An active object by name, or by an "A/B" path below an object named A.</summary>
        public static GameObject Find(string name) {
            string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
            foreach (var go in Engine.objects.ToArray()) {
                if (go.destroyed || go.name != parts[0] || !go.activeInHierarchy) continue;
                if (parts.Length == 1) return go;
                Transform t = go.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject FindWithTag(string tag) {
            foreach (var go in Engine.objects.ToArray())
                if (!go.destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object {
        [NonSerialized] internal GameObject gameObjectField;
        public GameObject gameObject => gameObjectField;
        public Transform transform => gameObjectField.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
    }

    public class Behaviour : Component {
        bool _enabled = true;
        public bool enabled {
            get => _enabled;
            set {
                if (_enabled == value) return;
                _enabled = value;
                if (Engine.suspend > 0 || !gameObject.activeInHierarchy) return;
                if (value) EngineEnable(); else EngineDisable();
            }
        }
        public bool isActiveAndEnabled => _enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour {
        [NonSerialized] internal bool awoken, onEnabled, started;

        internal override void EngineEnable() {
            if (!awoken) {
                awoken = true;
                Engine.Call(this, "Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabled && !onEnabled) {
                onEnabled = true;
                Engine.Call(this, "OnEnable");
            }
        }

        internal override void EngineDisable() {
            if (!onEnabled) return;
            onEnabled = false;
            Engine.Call(this, "OnDisable");
        }

        public Coroutine StartCoroutine(IEnumerator routine) {
            var c = new Coroutine { owner = this, routine = routine };
            if (!gameObject.activeInHierarchy) {
                Debug.Log("Coroutine couldn't be started because " + name + " is inactive");
                return c;
            }
            Engine.coroutines.Add(c);
            Engine.Advance(c);
            return c;
        }

        public void StopCoroutine(IEnumerator routine) {
            foreach (var c in Engine.coroutines)
                if (c.owner == this && c.routine == routine) c.done = true;
        }

        /// <summary>Calls the method after time scaled seconds, even while the object is inactive.</summary>
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);

        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);

        // Host-only: the project's Script Execution Order setting, 0 for a script it leaves out.
        public static void SetExecutionOrder(Type script, int order) => Engine.executionOrder[script] = order;
    }

    public sealed class Coroutine {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waitFor;
    }

    public sealed class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root => parentField == null ? this : parentField.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform newParent, bool worldPositionStays = true) {
            if (newParent == parentField) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            parentField?.children.Remove(this);
            parentField = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
            }
            Engine.HierarchyChanged(gameObject, was);
        }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 lossyScale => parentField == null ? _localScale : Vector3.Scale(parentField.lossyScale, _localScale);

        public Vector3 position {
            get => parentField == null ? _localPosition : parentField.TransformPoint(_localPosition);
            set => _localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation {
            get => parentField == null ? _localRotation : parentField.rotation * _localRotation;
            set => _localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x != 0 ? local.x / s.x : 0, s.y != 0 ? local.y / s.y : 0, s.z != 0 ? local.z / s.z : 0);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => _localRotation = _localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);

        /// <summary>A child by name, or by an "A/B" path; inactive children included.</summary>
        public Transform Find(string path) {
            Transform t = this;
            foreach (var part in path.Split('/')) {
                Transform next = null;
                foreach (var c in t.children)
                    if (!c.destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }

    public class RectTransform : Transform { }

    public class UnityException : Exception {
        public UnityException(string message) : base(message) { }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    /// <summary>
    /// The keys are numbered from zero in this order, unlike Unity, where each KeyCode has its own
    /// fixed value, so casts to and from int differ.
    /// </summary>
    public enum KeyCode { Escape, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, E, Q, R }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The argument is dropped, unlike Unity's HeaderAttribute, which keeps it in its header field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    /// <summary>
    /// The bounds are dropped, unlike Unity's RangeAttribute, which keeps them in its min and max
    /// fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
