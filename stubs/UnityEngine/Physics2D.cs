// Stand-in for the Unity engine (not Unity itself): plain 2D physics with axis-aligned boxes and
// circles, gravity, push-out from solid colliders, effectors, joints, trigger messages and the
// scene queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public struct RaycastHit2D {
        public Collider2D collider;
        public Vector2 point, normal;
        public float distance;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public abstract class Collider2D : Behaviour {
        public Vector2 offset;
        public bool isTrigger;
        public bool usedByEffector;

        public Rigidbody2D attachedRigidbody {
            get {
                for (Transform t = transform; t != null; t = t.parent) {
                    var rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal Vector2 Center {
            get {
                Vector3 s = transform.lossyScale;
                return (Vector2)transform.position + new Vector2(offset.x * Math.Abs(s.x), offset.y * Math.Abs(s.y));
            }
        }

        internal abstract Vector2 HalfSize { get; }
        internal virtual float Radius => -1;
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;

        internal float Gap(Vector2 p) {
            Vector2 d = p - Center;
            if (Radius >= 0) return d.magnitude - Radius;
            Vector2 h = HalfSize;
            float dx = Math.Abs(d.x) - h.x, dy = Math.Abs(d.y) - h.y;
            return dx > 0 || dy > 0 ? new Vector2(Math.Max(dx, 0), Math.Max(dy, 0)).magnitude : Math.Max(dx, dy);
        }

        internal bool OverlapsCircle(Vector2 c, float r) => Gap(c) <= r;

        /// <summary>The gap between the two shapes along the axes: negative when they overlap.</summary>
        internal float Separation(Collider2D o) {
            if (Radius >= 0 && o.Radius >= 0) return (Center - o.Center).magnitude - Radius - o.Radius;
            if (Radius >= 0) return o.Gap(Center) - Radius;
            if (o.Radius >= 0) return Gap(o.Center) - o.Radius;
            Vector2 d = o.Center - Center, h = HalfSize + o.HalfSize;
            return Math.Max(Math.Abs(d.x) - h.x, Math.Abs(d.y) - h.y);
        }

        /// <summary>Distance along the ray to this shape, 0 when the origin is inside, or -1.</summary>
        internal float RayDistance(Vector2 origin, Vector2 dir, float max, out Vector2 normal) {
            normal = -dir;
            if (Gap(origin) <= 0) return 0;
            if (dir == Vector2.zero) return -1;
            Vector2 c = Center;
            if (Radius >= 0) {
                Vector2 m = origin - c;
                float b = Vector2.Dot(m, dir), cc = m.sqrMagnitude - Radius * Radius, disc = b * b - cc;
                if (disc < 0) return -1;
                float t = -b - (float)Math.Sqrt(disc);
                if (t < 0 || t > max) return -1;
                normal = (origin + dir * t - c).normalized;
                return t;
            }
            Vector2 h = HalfSize, lo = c - h, hi = c + h;
            float tmin = 0, tmax = max;
            Vector2 n = Vector2.zero;
            for (int axis = 0; axis < 2; axis++) {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? dir.x : dir.y;
                float l = axis == 0 ? lo.x : lo.y, u = axis == 0 ? hi.x : hi.y;
                if (Math.Abs(d) < 1e-9f) {
                    if (o < l || o > u) return -1;
                    continue;
                }
                float t1 = (l - o) / d, t2 = (u - o) / d;
                float sign = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1; }
                if (t1 > tmin) {
                    tmin = t1;
                    n = axis == 0 ? new Vector2(sign, 0) : new Vector2(0, sign);
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return -1;
            }
            normal = n;
            return tmin;
        }

        public bool OverlapPoint(Vector2 point) => Gap(point) <= 0;

        /// <summary>
        /// Decided on the spot from the shapes' gap, with 0.05 of slack, unlike Unity, which goes
        /// by the contacts found in the last simulation step.
        /// </summary>
        public bool IsTouching(Collider2D collider) => collider != null && collider != this && Live && collider.Live && Separation(collider) <= 0.05f;

        /// <summary>Casts from this collider's centre, leaving itself out; returns how many results were filled.</summary>
        public int Raycast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity) {
            var hits = Physics2D.Cast(Center, direction.normalized, distance, -1).Where(h => h.collider != this).ToArray();
            int n = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, n);
            return n;
        }
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = Vector2.one;
        internal override Vector2 HalfSize { get { Vector3 s = transform.lossyScale; return new Vector2(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y)) / 2; } }
    }

    /// <summary>
    /// Collides and casts as a plain box of this size, unlike Unity, where the capsule has rounded
    /// ends.
    /// </summary>
    public class CapsuleCollider2D : Collider2D {
        public Vector2 size = Vector2.one;
        internal override Vector2 HalfSize { get { Vector3 s = transform.lossyScale; return new Vector2(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y)) / 2; } }
    }

    public class CircleCollider2D : Collider2D {
        public float radius = 0.5f;
        internal override float Radius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal override Vector2 HalfSize => new Vector2(Radius, Radius);
    }

    public class Rigidbody2D : Component {
        public Vector2 velocity;
        /// <summary>
        /// Kept but never applied, since bodies in this stub do not rotate, unlike Unity, which
        /// turns a body by it.
        /// </summary>
        public float angularVelocity;
        public float mass = 1;
        public float gravityScale = 1;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        Vector2 force;

        public bool isKinematic {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        /// <summary>A body on an inactive object is not simulated and keeps no force for later.</summary>
        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) {
            if (bodyType != RigidbodyType2D.Dynamic || !gameObject.activeInHierarchy) return;
            if (mode == ForceMode2D.Impulse) velocity += f / mass;
            else force += f;
        }

        public bool IsTouching(Collider2D collider) => Colliders().Any(c => c.IsTouching(collider));

        internal IEnumerable<Collider2D> Colliders() =>
            gameObject.GetComponentsInChildren<Collider2D>().Where(c => c.Live && c.attachedRigidbody == this);

        internal void Step(float dt) {
            if (bodyType == RigidbodyType2D.Static) {
                velocity = Vector2.zero;
                return;
            }
            if (bodyType == RigidbodyType2D.Dynamic) velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
            force = Vector2.zero;
            Vector2 move = velocity * dt;
            int steps = Math.Max(1, (int)Math.Ceiling(move.magnitude / 4f));
            for (int i = 0; i < steps; i++) {
                transform.position += (Vector3)(move / steps);
                if (bodyType == RigidbodyType2D.Dynamic) PushOut();
            }
        }

        /// <summary>Moves the body out of solid colliders along the shallower axis and drops the
        /// velocity into them; another dynamic body, unless a joint ties the two, takes its share of
        /// the push by mass, and the two meet at a common speed along it.</summary>
        void PushOut() {
            var own = Colliders().Where(c => !c.isTrigger).ToArray();
            if (own.Length == 0) return;
            foreach (var other in Physics2D.LiveColliders()) {
                if (other.isTrigger || own.Contains(other)) continue;
                var body = other.attachedRigidbody;
                if (body == this) continue;
                bool dynamic = body != null && body.bodyType == RigidbodyType2D.Dynamic;
                foreach (var c in own) {
                    if (c.Separation(other) >= 0 || (dynamic && Joint2D.Joined(this, body))) continue;
                    Vector2 d = c.Center - other.Center, h = c.HalfSize + other.HalfSize;
                    float px = h.x - Math.Abs(d.x), py = h.y - Math.Abs(d.y);
                    Vector2 push = px < py ? new Vector2(d.x < 0 ? -px : px, 0) : new Vector2(0, d.y < 0 ? -py : py);
                    if (dynamic) {
                        float share = body.mass / (mass + body.mass);
                        body.transform.position -= (Vector3)(push * (1 - share));
                        transform.position += (Vector3)(push * share);
                        Vector2 n = push.normalized;
                        float mine = Vector2.Dot(velocity, n), theirs = Vector2.Dot(body.velocity, n);
                        if (mine >= theirs) continue;
                        float common = mine * (1 - share) + theirs * share;
                        velocity += n * (common - mine);
                        body.velocity += n * (common - theirs);
                        continue;
                    }
                    transform.position += (Vector3)push;
                    if (push.x != 0 && velocity.x * push.x < 0) velocity.x = 0;
                    if (push.y != 0 && velocity.y * push.y < 0) velocity.y = 0;
                }
            }
        }
    }

    public static class Physics2D {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static Collider2D[] LiveColliders() =>
            Engine.components.OfType<Collider2D>().Where(c => c.Live).ToArray();

        internal static bool InMask(Collider2D c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        internal static Vector2 Direction(float degrees) =>
            new Vector2((float)Math.Cos(degrees * Mathf.Deg2Rad), (float)Math.Sin(degrees * Mathf.Deg2Rad));

        /// <summary>Effector and spring forces, the bodies' moves, then the hinges; then the trigger messages.</summary>
        internal static void Step(float dt) {
            var bodies = Engine.components.OfType<Rigidbody2D>().Where(rb => !rb.destroyed && rb.gameObject.activeInHierarchy).ToArray();
            var joints = Engine.components.OfType<Joint2D>().ToArray();
            foreach (var effector in Engine.components.OfType<Effector2D>().ToArray()) effector.Act(bodies);
            foreach (var joint in joints) joint.Take();
            foreach (var rb in bodies) rb.Step(dt);
            foreach (var joint in joints) joint.Hold();
            var all = LiveColliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++) {
                    Collider2D a = all[i], b = all[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || ra == rb) continue;
                    if (a.Separation(b) < 0) now.Add((a, b));
                }
            // Only enter and exit messages go out, unlike Unity, which also sends OnTriggerStay2D
            // while a pair overlaps and OnCollisionEnter2D and its kin for solid contacts.
            foreach (var pair in now)
                if (!touching.Contains(pair)) Send("OnTriggerEnter2D", pair);
            foreach (var pair in touching)
                if (!now.Contains(pair)) Send("OnTriggerExit2D", pair);
            touching = now;
        }

        /// <summary>
        /// Each message goes to the collider's own object only, unlike Unity, which also sends it
        /// to the object that holds the attached Rigidbody2D.
        /// </summary>
        static void Send(string message, (Collider2D a, Collider2D b) pair) {
            if (pair.a && pair.b) pair.a.gameObject.SendMessage(message, pair.b);
            if (pair.a && pair.b) pair.b.gameObject.SendMessage(message, pair.a);
        }

        internal static IEnumerable<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask) {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in LiveColliders()) {
                if (!InMask(c, layerMask)) continue;
                float t = c.RayDistance(origin, dir, distance, out Vector2 normal);
                if (t >= 0) hits.Add(new RaycastHit2D { collider = c, distance = t, point = origin + dir * t, normal = normal });
            }
            return hits.OrderBy(h => h.distance);
        }

        /// <summary>
        /// The default mask of -1 takes every layer here, unlike Unity, whose default leaves out
        /// the Ignore Raycast layer.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1) =>
            Cast(origin, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1) =>
            Cast(origin, direction, distance, layerMask).ToArray();

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = -1) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask);

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = -1) =>
            RaycastAll(start, end - start, (end - start).magnitude, layerMask);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
            LiveColliders().Where(c => InMask(c, layerMask) && c.OverlapsCircle(point, radius)).OrderBy(c => c.Gap(point)).ToArray();

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = -1) => OverlapCircleAll(point, 0, layerMask);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1) => OverlapPointAll(point, layerMask).FirstOrDefault();
    }

    public class Effector2D : Behaviour {
        public int colliderMask = -1;

        /// <summary>Pushes each dynamic body, other than its own, whose solid collider in the mask overlaps
        /// this effector's own collider marked usedByEffector.</summary>
        internal void Act(Rigidbody2D[] bodies) {
            var zone = GetComponents<Collider2D>().FirstOrDefault(c => c.usedByEffector && c.Live);
            if (!isActiveAndEnabled || zone == null) return;
            foreach (var body in bodies) {
                if (body.bodyType != RigidbodyType2D.Dynamic || body == zone.attachedRigidbody) continue;
                var shape = body.Colliders().FirstOrDefault(c => !c.isTrigger && Physics2D.InMask(c, colliderMask) && c.Separation(zone) < 0);
                if (shape != null) body.AddForce(Force(body, zone, shape));
            }
        }

        internal virtual Vector2 Force(Rigidbody2D body, Collider2D zone, Collider2D shape) => Vector2.zero;
    }

    public class PointEffector2D : Effector2D {
        public float forceMagnitude;

        /// <summary>Along the line from the effector to the body; a negative magnitude pulls.</summary>
        internal override Vector2 Force(Rigidbody2D body, Collider2D zone, Collider2D shape) =>
            ((Vector2)body.transform.position - zone.Center).normalized * forceMagnitude;
    }

    public class AreaEffector2D : Effector2D {
        public float forceMagnitude, forceAngle;

        /// <summary>
        /// The angle is taken in world space here, unlike Unity, whose default turns it with the
        /// effector's rotation.
        /// </summary>
        internal override Vector2 Force(Rigidbody2D body, Collider2D zone, Collider2D shape) => Physics2D.Direction(forceAngle) * forceMagnitude;
    }

    public class BuoyancyEffector2D : Effector2D {
        /// <summary>Slows what moves in the fluid.</summary>
        const float Drag = 8;
        public float surfaceLevel, flowAngle, flowMagnitude;
        public float density = 1; // host-only: times the bodies' own; a body floats 1/density under

        /// <summary>Below the surface (surfaceLevel above the effector's origin): a lift by the share of the
        /// body under it, the drag and the flow.</summary>
        internal override Vector2 Force(Rigidbody2D body, Collider2D zone, Collider2D shape) {
            float surface = transform.position.y + surfaceLevel * transform.lossyScale.y;
            float under = Mathf.Clamp01((surface - shape.Center.y + shape.HalfSize.y) / (2 * shape.HalfSize.y));
            return under * (-Physics2D.gravity * body.gravityScale * density - body.velocity * Drag) * body.mass
                   + under * Physics2D.Direction(flowAngle) * flowMagnitude;
        }
    }

    public struct JointAngleLimits2D {
        public float min, max;
    }

    /// <summary>While enabled on a dynamic body, holds it at the anchor: its offset from the connected
    /// body (or its place in the world, with none) when the joint took hold.</summary>
    public class Joint2D : Behaviour {
        public Rigidbody2D connectedBody;
        internal Vector2 anchor;
        Rigidbody2D held;
        internal bool holding;

        internal Vector2 Base => connectedBody != null ? (Vector2)connectedBody.transform.position : Vector2.zero;

        internal static bool Joined(Rigidbody2D a, Rigidbody2D b) =>
            a.GetComponents<Joint2D>().Any(j => j.holding && j.connectedBody == b) || b.GetComponents<Joint2D>().Any(j => j.holding && j.connectedBody == a);

        /// <summary>Before the bodies move: takes the anchor when the joint starts to act, and pulls.</summary>
        internal void Take() {
            var body = GetComponent<Rigidbody2D>();
            bool acts = isActiveAndEnabled && body != null && body.bodyType == RigidbodyType2D.Dynamic
                        && (connectedBody == null || connectedBody.gameObject.activeInHierarchy);
            if (acts && (!holding || held != connectedBody)) anchor = (Vector2)body.transform.position - Base;
            holding = acts;
            held = connectedBody;
            if (acts) Pull(body);
        }

        internal virtual void Pull(Rigidbody2D body) { }

        internal virtual void Hold() { }
    }

    public class HingeJoint2D : Joint2D {
        /// <summary>
        /// useLimits and limits are never read, unlike Unity, which keeps the hinge's angle within
        /// them when useLimits is set.
        /// </summary>
        public bool useLimits;
        public JointAngleLimits2D limits;

        /// <summary>After the bodies move: the connected body, when dynamic, takes its share of the gap
        /// by mass, the body is put back at the anchor, and the two go on at a common speed.</summary>
        internal override void Hold() {
            if (!holding) return;
            var body = GetComponent<Rigidbody2D>();
            var other = connectedBody;
            if (other != null && other.bodyType == RigidbodyType2D.Dynamic) {
                float share = body.mass / (body.mass + other.mass);
                other.transform.position -= (Vector3)((Base + anchor - (Vector2)body.transform.position) * share);
                body.velocity = other.velocity = body.velocity * share + other.velocity * (1 - share);
            } else {
                body.velocity = other != null ? other.velocity : Vector2.zero;
            }
            body.transform.position += (Vector3)(Base + anchor - (Vector2)body.transform.position);
        }
    }

    public class SpringJoint2D : Joint2D {
        /// <summary>A stiff, critically damped spring: a body sags 1.5 under its own weight at a gravity of 1500.</summary>
        const float Frequency = 5, DampingRatio = 1;

        internal override void Pull(Rigidbody2D body) {
            float w = 2 * Mathf.PI * Frequency;
            Vector2 stretch = (Vector2)body.transform.position - Base - anchor;
            Vector2 speed = body.velocity - (connectedBody != null ? connectedBody.velocity : Vector2.zero);
            body.AddForce(-(stretch * w * w + speed * 2 * DampingRatio * w) * body.mass);
        }
    }
}
