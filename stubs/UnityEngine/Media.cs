// Stand-in for the Unity engine (not Unity itself): animation, audio, particles, rendering values,
// cameras, 2D lights and post-processing volumes. Nothing is drawn or heard; the values and timings are kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public struct AnimatorStateInfo {
        internal string name;
        public bool IsName(string stateName) => name == stateName;
    }

    /// <summary>Parameters, and the states and events that a controller asset would hold.</summary>
    public class Animator : Behaviour {
        class State {
            public string name, parameter;
            public int value;
            public float length;
            public (float time, string method)[] events;
        }

        List<State> states = new List<State>();
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        State current;
        float stateTime;
        int fired;
        public float speed = 1f;

        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        /// <summary>
        /// The layer index is ignored and the single state list is used, unlike Unity, where each
        /// layer has its own state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { name = current?.name };

        // Host-only: a state of the controller, entered when its condition holds ("trigger", "bool" or
        // "int=value"; none for the default state), with its length and its events (method, time).
        public void AddState(string name, float length, string condition = null, params (float time, string method)[] events) {
            var parts = condition?.Split('=');
            states.Add(new State {
                name = name, length = length, events = events, parameter = parts?[0],
                value = parts != null && parts.Length > 1 ? int.Parse(parts[1]) : 1
            });
            if (current == null && condition == null) current = states[states.Count - 1];
        }

        bool Holds(State s) {
            if (s.parameter == null) return false;
            if (triggers.Contains(s.parameter)) return true;
            if (!parameters.TryGetValue(s.parameter, out var v)) return false;
            return v is bool b ? b : v is int i && i == s.value;
        }

        void Enter(State s) {
            current = s;
            stateTime = 0;
            fired = 0;
            if (s != null && s.parameter != null) triggers.Remove(s.parameter);
        }

        internal override void EngineEnable() {
            triggers.Clear();
            Enter(states.FirstOrDefault(s => s.parameter == null));
        }

        internal void Step(float dt) {
            var next = states.FirstOrDefault(s => s != current && Holds(s));
            if (next != null) Enter(next);
            if (current == null) return;
            stateTime += dt * speed;
            while (current != null && fired < current.events.Length && current.events[fired].time <= stateTime + 1e-5f)
                gameObject.SendMessage(current.events[fired++].method);
            if (current == null || current.parameter == null) return;
            bool byTrigger = !parameters.ContainsKey(current.parameter);
            if (byTrigger ? stateTime >= current.length : !Holds(current))
                Enter(states.FirstOrDefault(s => s.parameter == null));
        }
    }

    public class AudioClip : Object {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays nothing, but is playing for the length of its clips in real time.</summary>
    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f, pitch = 1f;
        /// <summary>
        /// The time field is only read by Play and never moves on while playing, unlike Unity,
        /// where it reports the current playback position.
        /// </summary>
        public float time;
        float playStart = float.NaN, oneShotsEnd;

        public bool isPlaying {
            get {
                if (!isActiveAndEnabled) return false;
                bool main = !float.IsNaN(playStart) && clip != null && (loop || Time.unscaledTime - playStart < clip.length / Math.Abs(pitch));
                return main || Time.unscaledTime < oneShotsEnd;
            }
        }

        public void Play() => playStart = Time.unscaledTime - time;

        public void Stop() {
            playStart = float.NaN;
            oneShotsEnd = 0;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) {
            if (oneShot != null) oneShotsEnd = Math.Max(oneShotsEnd, Time.unscaledTime + oneShot.length / Math.Abs(pitch));
        }
    }

    public class ParticleSystem : Component {
        float playEnd = float.NegativeInfinity;

        /// <summary>One play lasts a second.</summary>
        public void Play() => playEnd = Time.time + 1;
        public bool IsAlive() => gameObject.activeInHierarchy && Time.time < playEnd;
    }

    public class Texture2D : Object {
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object {
        public Vector2 size { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { size = new Vector2(rect.width, rect.height) / pixelsPerUnit };
    }

    public class Material : Object {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Renderer : Component {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        [NonSerialized] Material _material;
        public Material material { get => _material ?? (_material = new Material()); set => _material = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>Whether the bounds reach into the main camera's view of the z = 0 plane.</summary>
        public bool isVisible {
            get {
                Camera cam = Camera.main;
                if (!enabled || !gameObject.activeInHierarchy || cam == null) return false;
                Bounds view = cam.ViewAtZeroPlane(), b = bounds;
                return b.min.x <= view.max.x && b.max.x >= view.min.x && b.min.y <= view.max.y && b.max.y >= view.min.y;
            }
        }
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;
        Vector2? _size;
        public Vector2 size { get => _size ?? (sprite != null ? sprite.size : Vector2.zero); set => _size = value; }

        public override Bounds bounds {
            get {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y)));
            }
        }
    }

    public class LineRenderer : Renderer {
        Vector3[] positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class TrailRenderer : Renderer {
        /// <summary>
        /// Clear does nothing in this stub, unlike Unity, where it removes all points of the trail.
        /// </summary>
        public void Clear() { }
    }

    public class Camera : Behaviour {
        public enum MonoOrStereoscopicEye { Mono }

        public static Camera main {
            get {
                foreach (var go in Engine.objects)
                    if (go.tag == "MainCamera" && go.activeInHierarchy) {
                        var cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabled) return cam;
                    }
                return null;
            }
        }

        /// <summary>A view of 60 degrees, top to bottom.</summary>
        float TanHalf => (float)Math.Tan(30 * Mathf.Deg2Rad);
        float Aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// The ray starts at the camera's position, unlike Unity, whose perspective rays start on
        /// the camera's near clip plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) {
            float nx = pos.x / Screen.width * 2 - 1, ny = pos.y / Screen.height * 2 - 1;
            return new Ray(transform.position, transform.rotation * new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1));
        }

        /// <summary>Corners of the view at distance z, in camera space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners) {
            float h = z * TanHalf, w = h * Aspect;
            float x0 = -w + 2 * w * viewport.x, x1 = x0 + 2 * w * viewport.width;
            float y0 = -h + 2 * h * viewport.y, y1 = y0 + 2 * h * viewport.height;
            outCorners[0] = new Vector3(x0, y0, z);
            outCorners[1] = new Vector3(x0, y1, z);
            outCorners[2] = new Vector3(x1, y1, z);
            outCorners[3] = new Vector3(x1, y0, z);
        }

        internal Bounds ViewAtZeroPlane() {
            float d = Math.Abs(transform.position.z), h = d * TanHalf;
            return new Bounds(new Vector3(transform.position.x, transform.position.y), new Vector3(2 * h * Aspect, 2 * h));
        }
    }
}

namespace UnityEngine.Experimental.Rendering.Universal {
    public class Light2D : Behaviour {
        public Color color = Color.white;
        public float pointLightOuterRadius = 1f;
    }
}

namespace UnityEngine.Rendering {
    public class VolumeComponent : ScriptableObject { }

    /// <summary>
    /// Nothing is clamped here and no range is held: value is a plain field, unlike Unity, which
    /// keeps the value within the parameter's min and max.
    /// </summary>
    public class ClampedFloatParameter {
        public float value;
    }

    public class VolumeProfile : ScriptableObject {
        readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// The overrides argument is ignored, whereas in Unity true switches on every parameter's
        /// override. A second component of the same type is simply added here, while Unity throws
        /// on a duplicate; TryGet then returns the first one added.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal {
    public class Vignette : VolumeComponent {
        public ClampedFloatParameter intensity = new ClampedFloatParameter();
    }

    public class ChromaticAberration : VolumeComponent {
        public ClampedFloatParameter intensity = new ClampedFloatParameter();
    }

    public class ColorAdjustments : VolumeComponent {
        public ClampedFloatParameter saturation = new ClampedFloatParameter();
    }
}
