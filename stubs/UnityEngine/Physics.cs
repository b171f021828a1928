// Stand-in for the Unity engine, written from how the game calls it; not Unity.
// Plain geometry instead of a physics solver: collider shapes, queries, body motion and contact messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground" };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
                if (NameToLayer(layerName) >= 0)
                    mask |= 1 << NameToLayer(layerName);
            return mask;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        /// <summary>Signed distance from a world point to the surface (negative inside).</summary>
        internal abstract float Distance(Vector3 point);

        /// <summary>A sphere or capsule as a segment with a radius; false for a box.</summary>
        internal virtual bool Core(out Vector3 a, out Vector3 b, out float radius)
        {
            a = b = Vector3.zero;
            radius = 0f;
            return false;
        }

        /// <summary>A sphere that holds the collider, for quick rejection.</summary>
        internal abstract void Bounds(out Vector3 middle, out float radius);

        internal Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal bool Usable => enabled && !IsGone && gameObject.activeInHierarchy && gameObject.started;

        internal static float SegmentDistance(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
            return (p - (a + ab * t)).magnitude;
        }

        protected float MaxScale(bool withY)
        {
            Vector3 s = transform.lossyScale;
            float m = Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            return withY ? Math.Max(m, Math.Abs(s.y)) : m;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override bool Core(out Vector3 a, out Vector3 b, out float r)
        {
            a = b = transform.TransformPoint(center);
            r = radius * MaxScale(true);
            return true;
        }

        internal override float Distance(Vector3 point)
        {
            Core(out Vector3 a, out _, out float r);
            return (point - a).magnitude - r;
        }

        internal override void Bounds(out Vector3 middle, out float r) => Core(out middle, out _, out r);
    }

    /// <summary>A capsule along the local y axis.</summary>
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        internal override bool Core(out Vector3 a, out Vector3 b, out float r)
        {
            r = radius * MaxScale(false);
            float half = Math.Max(height * Math.Abs(transform.lossyScale.y) / 2f - r, 0f);
            Vector3 middle = transform.TransformPoint(center);
            a = middle + transform.up * half;
            b = middle - transform.up * half;
            return true;
        }

        internal override float Distance(Vector3 point)
        {
            Core(out Vector3 a, out Vector3 b, out float r);
            return SegmentDistance(point, a, b) - r;
        }

        internal override void Bounds(out Vector3 middle, out float r)
        {
            Core(out Vector3 a, out Vector3 b, out float radius);
            middle = (a + b) / 2f;
            r = (a - b).magnitude / 2f + radius;
        }
    }

    /// <summary>A box (the host part uses it for the ground and walls).</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override float Distance(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point) - center;
            Vector3 q = new Vector3(Math.Abs(local.x) - size.x / 2f, Math.Abs(local.y) - size.y / 2f, Math.Abs(local.z) - size.z / 2f);
            Vector3 outside = new Vector3(Math.Max(q.x, 0f), Math.Max(q.y, 0f), Math.Max(q.z, 0f));
            return outside.magnitude + Math.Min(Math.Max(q.x, Math.Max(q.y, q.z)), 0f);
        }

        internal override void Bounds(out Vector3 middle, out float r)
        {
            middle = transform.TransformPoint(center);
            r = Vector3.Scale(size, transform.lossyScale).magnitude / 2f;
        }
    }

    public class Collision
    {
        internal Collision(Collider other) { collider = other; }

        public Collider collider { get; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void MovePosition(Vector3 position) => transform.position = position;

        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;

        public void AddTorque(Vector3 torque)
        {
            // The stub divides the torque by mass, whereas Unity scales it by the body's inertia
            // tensor.
            if (!isKinematic)
                angularVelocity += torque / mass * Time.fixedDeltaTime;
        }

        /// <summary>A push away from the point, fading to nothing at radius, over one physics step.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = position - explosionPosition;
            if (isKinematic || (explosionRadius > 0f && away.magnitude > explosionRadius))
                return;
            float falloff = explosionRadius > 0f ? 1f - away.magnitude / explosionRadius : 1f;
            velocity += away.normalized * (explosionForce * falloff / mass * Time.fixedDeltaTime);
        }

        /// <summary>
        /// Unlike Unity, this step never turns the body by angularVelocity. Gravity is fixed at
        /// 9.81 straight down, with no Physics.gravity setting. Bodies that overlap are not pushed
        /// apart, so a body falls through the ground unless something else stops it.
        /// </summary>
        internal void Move(float dt)
        {
            if (isKinematic)
                return;
            if (useGravity)
                velocity += new Vector3(0f, -9.81f, 0f) * dt;
            velocity *= 1f / (1f + drag * dt);
            transform.position += velocity * dt;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        internal static readonly Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

        internal static IEnumerable<Collider> Colliders() =>
            Engine.Live().SelectMany(go => go.components.OfType<Collider>()).Where(c => c.Usable);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.Distance(position) <= radius).ToArray();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.Distance(ray.origin) <= 0f)
                    continue;
                c.Bounds(out Vector3 middle, out float r);
                float along = Vector3.Dot(middle - ray.origin, ray.direction);
                if ((ray.GetPoint(along) - middle).magnitude > r + 1e-3f)
                    continue;
                float from = Math.Max(0f, along - r), to = Math.Min(nearest, along + r);
                if (to < from)
                    continue;
                float t = FirstContact(s => c.Distance(ray.GetPoint(s)), from, to);
                if (t >= 0f && t <= nearest)
                {
                    nearest = t;
                    // Only point and collider are filled in, while Unity also sets distance,
                    // normal and the other hit fields. Here those stay at their defaults.
                    hitInfo = new RaycastHit { point = ray.GetPoint(t), collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Smallest s in [from, to] where the convex distance f reaches zero, or -1.</summary>
        private static float FirstContact(Func<float, float> f, float from, float to)
        {
            float lowest = Minimum(f, from, to);
            if (f(lowest) > 0f)
                return -1f;
            float lo = from, hi = lowest;
            for (int i = 0; i < 40; i++)
            {
                float mid = (lo + hi) / 2f;
                if (f(mid) > 0f)
                    lo = mid;
                else
                    hi = mid;
            }
            return hi;
        }

        /// <summary>Where a convex function is lowest on [from, to] (ternary search).</summary>
        private static float Minimum(Func<float, float> f, float from, float to)
        {
            for (int i = 0; i < 50 && to - from > 1e-5f; i++)
            {
                float m1 = from + (to - from) / 3f, m2 = to - (to - from) / 3f;
                if (f(m1) <= f(m2))
                    to = m2;
                else
                    from = m1;
            }
            return (from + to) / 2f;
        }

        internal static bool Overlaps(Collider a, Collider b)
        {
            a.Bounds(out Vector3 ma, out float ra);
            b.Bounds(out Vector3 mb, out float rb);
            if ((ma - mb).magnitude > ra + rb)
                return false;
            if (!a.Core(out _, out _, out _))
                (a, b) = (b, a);
            if (!a.Core(out Vector3 p, out Vector3 q, out float r))
                return false;
            return b.Distance(p + (q - p) * Minimum(s => b.Distance(p + (q - p) * s), 0f, 1f)) <= r;
        }

        /// <summary>One physics step: body motion, particles, then trigger and collision messages.</summary>
        internal static void Simulate(float dt)
        {
            foreach (GameObject go in Engine.Live())
                if (go.started)
                    go.GetComponent<Rigidbody>()?.Move(dt);
            foreach (GameObject go in Engine.Live())
                foreach (ParticleSystem ps in go.components.OfType<ParticleSystem>().ToArray())
                    if (go.started)
                        ps.Simulate(dt);

            Collider[] all = Colliders().Where(c => c.attachedRigidbody == null || c.attachedRigidbody.detectCollisions).ToArray();
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (a.transform.root == b.transform.root || (!trigger && !Dynamic(a) && !Dynamic(b)) || !Overlaps(a, b))
                        continue;
                    var key = (a, b);
                    touching.Add(key);
                    bool known = contacts.TryGetValue(key, out bool wasTrigger) && wasTrigger == trigger;
                    contacts[key] = trigger;
                    // Trigger messages go to any overlapping pair that includes a trigger, even
                    // when neither collider has a Rigidbody. Unity sends them only when one of the
                    // two colliders has a Rigidbody.
                    if (trigger)
                    {
                        string message = known ? "OnTriggerStay" : "OnTriggerEnter";
                        Engine.SendToObject(a.gameObject, message, b);
                        Engine.SendToObject(b.gameObject, message, a);
                    }
                    else if (!known)
                    {
                        Engine.SendToObject(a.gameObject, "OnCollisionEnter", new Collision(b));
                        Engine.SendToObject(b.gameObject, "OnCollisionEnter", new Collision(a));
                    }
                }
            }
            foreach (var pair in contacts.ToArray())
            {
                if (touching.Contains(pair.Key))
                    continue;
                contacts.Remove(pair.Key);
                Collider a = pair.Key.Item1, b = pair.Key.Item2;
                if (pair.Value && a.Usable && b.Usable)
                {
                    Engine.SendToObject(a.gameObject, "OnTriggerExit", b);
                    Engine.SendToObject(b.gameObject, "OnTriggerExit", a);
                }
            }
        }

        private static bool Dynamic(Collider c) => c.attachedRigidbody != null && !c.attachedRigidbody.isKinematic;
    }
}
