// Stand-in for the Unity engine (not the engine itself): a small physics world. Box colliders are
// boxes along the world axes, spheres and capsules are exact; the character controller is a
// capsule that stops at solid colliders, rigidbodies fall and rest on them, and overlapping
// colliders get the trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>Signed distance from a world point to the surface, negative inside.</summary>
        internal abstract float SignedDistance(Vector3 p);

        /// <summary>Spheres and capsules are a segment with a radius; boxes have none.</summary>
        internal virtual bool Core(out Vector3 a, out Vector3 b, out float r) { a = b = default; r = 0f; return false; }

        internal float Scale => Mathf.Max(Mathf.Abs(transform.localScale.x),
            Mathf.Max(Mathf.Abs(transform.localScale.y), Mathf.Abs(transform.localScale.z)));

        internal Vector3 WorldCenter(Vector3 center)
        {
            Vector3 s = transform.localScale;
            return transform.position + transform.rotation * new Vector3(center.x * s.x, center.y * s.y, center.z * s.z);
        }

        internal bool Live => enabled && !destroyed && gameObject != null && !gameObject.destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal void Box(out Vector3 c, out Vector3 half)
        {
            c = WorldCenter(center);
            Vector3 s = transform.localScale;
            half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
        }

        internal override float SignedDistance(Vector3 p)
        {
            Box(out Vector3 c, out Vector3 h);
            Vector3 q = new Vector3(Mathf.Abs(p.x - c.x) - h.x, Mathf.Abs(p.y - c.y) - h.y, Mathf.Abs(p.z - c.z) - h.z);
            Vector3 outside = new Vector3(Mathf.Max(q.x, 0f), Mathf.Max(q.y, 0f), Mathf.Max(q.z, 0f));
            return outside.magnitude + Mathf.Min(Mathf.Max(q.x, Mathf.Max(q.y, q.z)), 0f);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool Core(out Vector3 a, out Vector3 b, out float r)
        {
            a = b = WorldCenter(center);
            r = radius * Scale;
            return true;
        }

        internal override float SignedDistance(Vector3 p) => Physics.CoreDistance(this, p);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override bool Core(out Vector3 a, out Vector3 b, out float r) =>
            Physics.Capsule(this, center, radius, height, out a, out b, out r);
        internal override float SignedDistance(Vector3 p) => Physics.CoreDistance(this, p);
    }

    /// <summary>A capsule that moves only where no solid collider is.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override bool Core(out Vector3 a, out Vector3 b, out float r) =>
            Physics.Capsule(this, center, radius, height, out a, out b, out r);
        internal override float SignedDistance(Vector3 p) => Physics.CoreDistance(this, p);

        /// <summary>Moves axis by axis, each as far as it goes before a solid collider.</summary>
        public void Move(Vector3 motion)
        {
            // Returns nothing and has no slope limit, step offset or skin width, unlike Unity,
            // whose Move returns CollisionFlags and climbs steps.
            Physics.Sweep(this, new Vector3(motion.x, 0f, 0f));
            Physics.Sweep(this, new Vector3(0f, 0f, motion.z));
            Physics.Sweep(this, new Vector3(0f, motion.y, 0f));
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public Vector3 linearVelocity { get; set; }
        /// <summary>Radians per second about each axis.</summary>
        public Vector3 angularVelocity { get; set; }
        internal Vector3 lastPosition;

        /// <summary>
        /// Divides by mass and scales by Time.deltaTime at once for Force and Acceleration, while
        /// Unity divides by the body's inertia tensor and applies the torque during its next
        /// physics step.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            float dt = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.deltaTime : 1f;
            float m = mode == ForceMode.Force || mode == ForceMode.Impulse ? mass : 1f;
            angularVelocity += torque * (dt / m);
        }
    }

    /// <summary>
    /// Holds only the collider and the distance, while Unity's hit also reports the point, the
    /// normal and more.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    /// <summary>
    /// Carries only the other collider, without the contact points or relative velocity that
    /// Unity's Collision gives.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public static class Physics
    {
        internal const int DefaultRaycastLayers = ~(1 << 2);
        internal const int AllLayers = ~0;
        static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        const float Contact = 0.01f, Skin = 1e-4f;

        // ---------------- shapes ----------------

        internal static bool Capsule(Collider c, Vector3 center, float radius, float height,
            out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = c.transform.localScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            float half = Mathf.Max(height * Mathf.Abs(s.y) * 0.5f - r, 0f);
            Vector3 mid = c.WorldCenter(center), up = c.transform.up;
            a = mid - up * half;
            b = mid + up * half;
            return true;
        }

        internal static float CoreDistance(Collider c, Vector3 p)
        {
            c.Core(out Vector3 a, out Vector3 b, out float r);
            return SegmentDistance(p, a, b) - r;
        }

        internal static float SegmentDistance(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            float t = len < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
            return (p - (a + ab * t)).magnitude;
        }

        /// <summary>Gap between two colliders, negative when they overlap.</summary>
        internal static float Distance(Collider x, Collider y)
        {
            if (!x.Core(out Vector3 a, out Vector3 b, out float r))
            {
                if (!y.Core(out _, out _, out _))
                {
                    ((BoxCollider)x).Box(out Vector3 c1, out Vector3 h1);
                    ((BoxCollider)y).Box(out Vector3 c2, out Vector3 h2);
                    Vector3 g = new Vector3(Mathf.Abs(c1.x - c2.x) - h1.x - h2.x, Mathf.Abs(c1.y - c2.y) - h1.y - h2.y,
                        Mathf.Abs(c1.z - c2.z) - h1.z - h2.z);
                    if (g.x < 0f && g.y < 0f && g.z < 0f) return Mathf.Max(g.x, Mathf.Max(g.y, g.z));
                    return new Vector3(Mathf.Max(g.x, 0f), Mathf.Max(g.y, 0f), Mathf.Max(g.z, 0f)).magnitude;
                }
                return Distance(y, x);
            }
            float best = float.MaxValue;
            const int samples = 8;
            for (int i = 0; i <= samples; i++)
            {
                best = Mathf.Min(best, y.SignedDistance(Vector3.Lerp(a, b, i / (float)samples)) - r);
                if (a == b) break;
            }
            return best;
        }

        static IEnumerable<Collider> Colliders(int layerMask) =>
            Engine.Objects.Where(g => !g.destroyed && g.activeInHierarchy && ((1 << g.layer) & layerMask) != 0)
                .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.Live).ToList();

        internal static bool Blocked(Collider self, ICollection<Collider> passed = null)
        {
            foreach (var other in Colliders(AllLayers))
                if (!other.isTrigger && other.gameObject != self.gameObject && (passed == null || !passed.Contains(other))
                    && Distance(self, other) < -Skin) return true;
            return false;
        }

        /// <summary>
        /// Moves a collider's transform by delta, as far as it goes without entering a solid. Solids it
        /// already overlaps (an agent walked into it) don't stop it; the others still do.
        /// </summary>
        internal static bool Sweep(Collider self, Vector3 delta)
        {
            Transform t = self.transform;
            Vector3 start = t.position;
            var inside = Colliders(AllLayers).Where(o => !o.isTrigger && o.gameObject != self.gameObject && Distance(self, o) < -Skin).ToList();
            t.position = start + delta;
            if (!Blocked(self, inside)) return false;
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 12; i++)
            {
                float mid = (lo + hi) * 0.5f;
                t.position = start + delta * mid;
                if (Blocked(self, inside)) hi = mid; else lo = mid;
            }
            t.position = start + delta * lo;
            return true;
        }

        // ---------------- queries ----------------

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Colliders(layerMask).Where(c => c.SignedDistance(position) <= radius).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            OverlapSphere(position, radius, layerMask).Length > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers) =>
            SphereCast(origin, 0f, direction, out _, maxDistance, layerMask);

        /// <summary>The nearest collider the moving sphere meets; colliders it starts inside are passed over.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            float nearest = float.MaxValue;
            foreach (var c in Colliders(layerMask))
            {
                if (c.SignedDistance(origin) - radius <= 0f) continue;
                float t = 0f;
                for (int i = 0; i < 200 && t <= maxDistance; i++)
                {
                    float d = c.SignedDistance(origin + dir * t) - radius;
                    if (d < 1e-3f)
                    {
                        if (t < nearest)
                        {
                            nearest = t;
                            hitInfo = new RaycastHit { collider = c, distance = t };
                        }
                        break;
                    }
                    t += d;
                }
            }
            return hitInfo.collider != null;
        }

        // ---------------- the step ----------------

        static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

        internal static void Clear() => contacts.Clear();

        static bool Dynamic(GameObject g)
        {
            var rb = g.GetComponent<Rigidbody>();
            return (rb != null && !rb.isKinematic) || g.GetComponent<CharacterController>() != null;
        }

        internal static void Step(float dt)
        {
            var bodies = Engine.Objects.Where(g => !g.destroyed && g.activeInHierarchy)
                .Select(g => g.GetComponent<Rigidbody>()).Where(rb => rb != null && !rb.isKinematic).ToList();
            foreach (var rb in bodies)
            {
                Transform t = rb.transform;
                rb.lastPosition = t.position;
                if (rb.useGravity) rb.linearVelocity += gravity * dt;
                rb.linearVelocity *= 1f / (1f + rb.linearDamping * dt);
                t.position += rb.linearVelocity * dt;
                Vector3 w = rb.angularVelocity;
                if (w.magnitude > 1e-6f) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * t.rotation;
                rb.angularVelocity = w * (1f / (1f + rb.angularDamping * dt));
            }

            var all = Colliders(AllLayers).ToList();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider x = all[i], y = all[j];
                    if (x.gameObject == y.gameObject) continue;
                    bool trigger = x.isTrigger || y.isTrigger;
                    // A trigger pair fires even when neither object has a rigidbody or controller,
                    // and a character controller gets OnCollision messages against static solids;
                    // Unity needs a rigidbody or controller on one side of a trigger pair and
                    // reports controller hits through OnControllerColliderHit instead.
                    if (!trigger && !Dynamic(x.gameObject) && !Dynamic(y.gameObject)) continue;
                    if (Distance(x, y) <= Contact) now[(x, y)] = trigger;
                }

            foreach (var pair in now)
                Dispatch(pair.Key, pair.Value, contacts.ContainsKey(pair.Key) ? "Stay" : "Enter");
            foreach (var pair in contacts)
                if (!now.ContainsKey(pair.Key) && pair.Key.Item1.Live && pair.Key.Item2.Live)
                    Dispatch(pair.Key, pair.Value, "Exit");
            contacts = now;

            // Bodies come to rest on the solids they fell into.
            foreach (var rb in bodies)
            {
                var col = rb.GetComponent<Collider>();
                if (col == null || col.isTrigger || rb.isKinematic || !Blocked(col)) continue;
                Vector3 end = rb.transform.position;
                rb.transform.position = rb.lastPosition;
                if (!Blocked(col)) Sweep(col, end - rb.lastPosition);
                // Velocity is zeroed on any contact, so a body never bounces or slides as it would
                // under Unity's solver.
                rb.linearVelocity = Vector3.zero;
            }
        }

        static void Dispatch((Collider x, Collider y) pair, bool trigger, string phase)
        {
            Send(pair.x, pair.y, trigger, phase);
            Send(pair.y, pair.x, trigger, phase);
        }

        static void Send(Collider self, Collider other, bool trigger, string phase)
        {
            if (self.gameObject == null || self.gameObject.destroyed) return;
            object arg = trigger ? (object)other : new Collision { collider = other };
            foreach (var mb in self.gameObject.GetComponents<MonoBehaviour>())
                Engine.Send(mb, (trigger ? "OnTrigger" : "OnCollision") + phase, arg);
        }
    }
}
