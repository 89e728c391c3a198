// Stand-in for the Unity engine: rigidbodies, colliders, joints and physics queries, with no simulation.
// Queries test the axis-aligned bounds of the enabled colliders of active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;
        public int solverIterations = 6;
        public int solverVelocityIterations = 1;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        static Vector3 Change(Vector3 v, float mass, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return v * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                case ForceMode.Impulse: return v / mass;
                default: return v;
            }
        }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode) { if (!isKinematic) velocity += Change(force, mass, mode); }
        /// <summary>
        /// Torque is divided by mass for Force and Impulse in this stub; Unity divides it by the
        /// body's inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode) { if (!isKinematic) angularVelocity += Change(torque, mass, mode); }

        /// <summary>Pushes away from the explosion (moved down by upwardsModifier), fading to nothing at radius.</summary>
        public void AddExplosionForce(float force, Vector3 explosionPosition, float radius, float upwardsModifier, ForceMode mode)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 dir = position - from;
            float distance = Vector3.Distance(position, explosionPosition);
            if (radius > 0f && distance > radius) return;
            float falloff = radius > 0f ? 1f - distance / radius : 1f;
            Vector3 n = dir.sqrMagnitude > 1e-10f ? dir.normalized : Vector3.up;
            AddForce(n * (force * falloff), mode);
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => go.GetComponentInParent<Rigidbody>(true);

        /// <summary>The collider's shape in local space, as a box.</summary>
        internal abstract Bounds LocalBox { get; }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBox;
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                    world.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return world;
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>0, 1, 2: the capsule lies along x, y, z.</summary>
        public int direction = 1;

        internal override Bounds LocalBox
        {
            get
            {
                Vector3 size = Vector3.one * (radius * 2f);
                size[direction] = Mathf.Max(height, radius * 2f);
                return new Bounds(center, size);
            }
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public class CharacterJoint : Component
    {
        public Rigidbody connectedBody;
        public bool enableProjection;
        public SoftJointLimit lowTwistLimit;
        public SoftJointLimit highTwistLimit;
        public SoftJointLimit swing1Limit;
        public SoftJointLimit swing2Limit;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b) => IgnoreCollision(a, b, true);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        internal static void Clear()
        {
            ignored.Clear();
            contacts.Clear();
        }

        /// <summary>The enabled colliders of active objects.</summary>
        static List<Collider> Live() => new List<Collider>(Array.FindAll(Object.FindObjectsOfType<Collider>(), c => c.enabled));

        static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (!c.isTrigger) return true;
            return q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        /// <summary>Sends OnTriggerEnter / OnCollisionEnter for pairs whose bounds began to overlap, OnTriggerExit when they part.</summary>
        internal static void SendContacts()
        {
            var live = Live();
            // Each collider's bounds and body are found once per frame, not once per pair.
            var bounds = live.ConvertAll(c => c.bounds);
            var bodies = live.ConvertAll(c => c.attachedRigidbody);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Events come from any overlapping pair here, even when neither collider has a
                    // Rigidbody; Unity sends no collision or trigger events between two colliders
                    // without any Rigidbody.
                    if (a.gameObject == b.gameObject || ignored.Contains((a, b))) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue;
                    if (bounds[i].Intersects(bounds[j])) now.Add((a, b));
                }
            var liveSet = new HashSet<Collider>(live);
            foreach (var (a, b) in now)
            {
                if (contacts.Contains((a, b))) continue;
                if (!a || !b || !a.enabled || !b.enabled) continue;
                if (a.isTrigger || b.isTrigger)
                {
                    Engine.SendToObject(a.gameObject, "OnTriggerEnter", b);
                    Engine.SendToObject(b.gameObject, "OnTriggerEnter", a);
                }
                else
                {
                    Engine.SendToObject(a.gameObject, "OnCollisionEnter", new Collision { collider = b });
                    Engine.SendToObject(b.gameObject, "OnCollisionEnter", new Collision { collider = a });
                }
            }
            foreach (var (a, b) in contacts)
            {
                if (now.Contains((a, b)) || !a || !b || !liveSet.Contains(a) || !liveSet.Contains(b)) continue;
                // Non-trigger pairs that part send nothing in this stub; Unity sends
                // OnCollisionExit for them and also sends the Stay messages while a contact lasts.
                if (!(a.isTrigger || b.isTrigger)) continue;
                Engine.SendToObject(a.gameObject, "OnTriggerExit", b);
                Engine.SendToObject(b.gameObject, "OnTriggerExit", a);
            }
            contacts = now;
        }

        /// <summary>Distance along the ray to the box (expanded by radius), or -1; 0 when the ray starts inside.</summary>
        static float Enter(Bounds box, Vector3 origin, Vector3 dir, float radius, bool startInsideHits)
        {
            box.extents += Vector3.one * radius;
            if (box.Contains(origin)) return startInsideHits ? 0f : -1f;
            float tMin = 0f, tMax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = dir[i], lo = box.min[i], hi = box.max[i];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi) return -1f;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return -1f;
            }
            return tMin;
        }

        static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction q, bool startInsideHits)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (var c in Live())
            {
                if (!Accepts(c, layerMask, q)) continue;
                float t = Enter(c.bounds, origin, dir, radius, startInsideHits);
                if (t < 0f || t > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, distance = t, point = origin + dir * t });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        /// <summary>
        /// Hits come sorted nearest first in this stub; Unity does not guarantee any order in the
        /// results array.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Fill(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false), results);

        /// <summary>
        /// A collider the sphere already overlaps at the origin is reported at distance 0 with the
        /// origin as its point; Unity also gives distance 0 for such hits but returns the zero
        /// vector as the point.
        /// </summary>
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Fill(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true), results);

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            OverlapSphere(position, radius, AllLayers, QueryTriggerInteraction.UseGlobal);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q)
        {
            var found = new List<Collider>();
            foreach (var c in Live())
                if (Accepts(c, layerMask, q) && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) found.Add(c);
            return found.ToArray();
        }

        /// <summary>
        /// The capsule is tested as the box bounds swept from point0 to point1 and grown by radius,
        /// which takes in more than the real capsule in Unity would.
        /// </summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction q)
        {
            var found = new List<Collider>();
            Vector3 seg = point1 - point0;
            float length = seg.magnitude;
            foreach (var c in Live())
            {
                if (!Accepts(c, layerMask, q)) continue;
                float t = Enter(c.bounds, point0, length > 1e-6f ? seg / length : Vector3.up, radius, true);
                if (t >= 0f && t <= length) found.Add(c);
            }
            return found.ToArray();
        }
    }
}
