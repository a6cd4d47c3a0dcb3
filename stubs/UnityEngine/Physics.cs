// Stand-in for the Unity engine: a plain physics world of bodies, axis-aligned boxes and spheres,
// contacts, triggers and casts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool freezeRotation;   // bodies here never spin, so this only holds the value

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
    }

    /// <summary>A shape scaled by its transform's scale and never rotated.</summary>
    public abstract class Collider : Component
    {
        public bool isTrigger;
        public Vector3 center;

        internal Rigidbody body => GetComponentInParent<Rigidbody>();
        internal Vector3 worldCenter => transform.position + Vector3.Scale(transform.lossyScale, center);

        /// <summary>Signed distance from p to this shape grown by r (negative inside), with the outward normal.</summary>
        internal abstract float Distance(Vector3 p, float r, out Vector3 normal);

        /// <summary>Where a ray from outside first meets this shape grown by r.</summary>
        internal abstract bool Cast(Vector3 origin, Vector3 direction, float r, out float distance, out Vector3 normal);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        Vector3 half
        {
            get
            {
                Vector3 s = Vector3.Scale(transform.lossyScale, size) / 2f;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        internal override float Distance(Vector3 p, float r, out Vector3 normal)
        {
            Vector3 q = p - worldCenter, h = half, outside = Vector3.zero;
            float inside = float.MaxValue;
            normal = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                float d = Mathf.Abs(q[i]) - h[i], side = q[i] < 0f ? -1f : 1f;
                if (d > 0f) outside[i] = side * d;
                else if (-d < inside) { inside = -d; normal = Vector3.zero; normal[i] = side; }
            }
            if (outside.sqrMagnitude == 0f) return -inside - r;
            normal = outside.normalized;
            return outside.magnitude - r;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float r, out float distance, out Vector3 normal)
        {
            Vector3 c = worldCenter, h = half + Vector3.one * r;
            float far = float.MaxValue;
            distance = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(direction[i]) < 1e-7f)
                {
                    if (Mathf.Abs(origin[i] - c[i]) > h[i]) return false;
                    continue;
                }
                float t1 = (c[i] - h[i] - origin[i]) / direction[i], t2 = (c[i] + h[i] - origin[i]) / direction[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > distance) { distance = t1; normal = Vector3.zero; normal[i] = direction[i] > 0f ? -1f : 1f; }
                far = MathF.Min(far, t2);
            }
            // No entry face means the origin is already inside.
            return distance <= far && normal.sqrMagnitude > 0f;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal float worldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * MathF.Max(Mathf.Abs(s.x), MathF.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override float Distance(Vector3 p, float r, out Vector3 normal)
        {
            Vector3 d = p - worldCenter;
            normal = d.sqrMagnitude > 0f ? d.normalized : Vector3.up;
            return d.magnitude - worldRadius - r;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float r, out float distance, out Vector3 normal)
        {
            Vector3 l = origin - worldCenter;
            float reach = worldRadius + r, b = Vector3.Dot(l, direction), disc = b * b - (l.sqrMagnitude - reach * reach);
            distance = -b - MathF.Sqrt(MathF.Max(disc, 0f));
            normal = (l + direction * distance) / reach;
            return disc >= 0f && distance >= 0f && l.sqrMagnitude > reach * reach;
        }
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        readonly ContactPoint contact;

        internal Collision(Collider other, Vector3 normal, Vector3 relativeVelocity)
        {
            collider = other;
            contact.normal = normal;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        /// <summary>
        /// The index is ignored and the one stored contact is always returned; a Unity Collision
        /// holds a list of contact points.
        /// </summary>
        public ContactPoint GetContact(int index) => contact;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point, normal;
        public float distance;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        /// <summary>
        /// Gravity is fixed here; in Unity Physics.gravity is a settable property that starts at
        /// this value.
        /// </summary>
        static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        // Shapes nearer than this still touch, so a body resting on the ground stays in one contact.
        const float Skin = 0.001f;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b)
        {
            ignored.Add((a, b));
            ignored.Add((b, a));
        }

        /// <summary>Bodies and casts read the transforms directly, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            SphereCastAll(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = SphereCastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction)
                .OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }

        /// <summary>Every collider the moving sphere meets, in no order; those it starts inside are left out.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Engine.Live<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                if (c.Distance(origin, radius, out _) <= 0f) continue;
                if (!c.Cast(origin, direction, radius, out float d, out Vector3 n) || d > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, distance = d, normal = n, point = origin + direction * d - n * radius });
            }
            return hits.ToArray();
        }

        /// <summary>One fixed step: gravity and velocity move the bodies, then each touching pair is settled.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody b in Engine.Live<Rigidbody>().Where(b => !b.isKinematic))
            {
                if (b.useGravity) b.linearVelocity += gravity * dt;
                b.position += b.linearVelocity * dt;
            }
            Collider[] all = Engine.Live<Collider>().ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                    Touch(all[i], all[j], now);
            touching = now;
        }

        static void Touch(Collider a, Collider b, HashSet<(Collider, Collider)> now)
        {
            var pair = (a, b);
            Rigidbody ra = a.body, rb = b.body;
            if (ra == rb || ignored.Contains(pair)) return;
            // a becomes the side whose body moves.
            if (ra == null || (ra.isKinematic && rb != null && !rb.isKinematic)) (a, b, ra, rb) = (b, a, rb, ra);
            bool trigger = a.isTrigger || b.isTrigger;
            if (!trigger && ra.isKinematic) return;

            float gap = Gap(a, b, out Vector3 normal);
            if (gap > Skin) return;
            now.Add(pair);
            bool begins = !touching.Contains(pair);
            if (trigger)
            {
                if (!begins) return;
                // Only enter messages are sent; Unity also sends OnTriggerStay/OnTriggerExit and
                // OnCollisionStay/OnCollisionExit while a pair stays in contact and when it parts.
                a.gameObject.Send("OnTriggerEnter", b);
                b.gameObject.Send("OnTriggerEnter", a);
                return;
            }

            Vector3 va = ra.linearVelocity, vb = rb != null ? rb.linearVelocity : Vector3.zero;
            bool bothMove = rb != null && !rb.isKinematic;
            // The overlap is split evenly whatever the masses, and no velocity passes from one
            // body to the other; Unity's solver weighs both by mass.
            Separate(ra, normal, bothMove ? gap / 2f : gap);
            if (bothMove) Separate(rb, -normal, gap / 2f);
            if (!begins) return;
            a.gameObject.Send("OnCollisionEnter", new Collision(b, normal, va - vb));
            b.gameObject.Send("OnCollisionEnter", new Collision(a, -normal, vb - va));
        }

        /// <summary>The gap between two shapes, and the normal pointing from b toward a. Boxes only meet spheres.</summary>
        static float Gap(Collider a, Collider b, out Vector3 normal)
        {
            if (a is SphereCollider s) return b.Distance(s.worldCenter, s.worldRadius, out normal);
            normal = Vector3.zero;
            if (!(b is SphereCollider t)) return float.MaxValue;
            float gap = a.Distance(t.worldCenter, t.worldRadius, out normal);
            normal = -normal;
            return gap;
        }

        /// <summary>Pushes the body out along normal and takes away the part of its velocity that points into the contact.</summary>
        static void Separate(Rigidbody body, Vector3 normal, float gap)
        {
            if (gap < 0f) body.position -= normal * gap;
            float into = Vector3.Dot(body.linearVelocity, normal);
            // Only the inward part of the velocity is removed: no friction and no bounce, whereas
            // Unity applies physics material friction.
            if (into < 0f) body.linearVelocity -= normal * into;
        }

        internal static void Clear()
        {
            ignored.Clear();
            touching.Clear();
        }
    }
}
