// Stand-in for Unity's physics: colliders (sphere, box, capsule, mesh), Rigidbody, LayerMask and
// the Physics queries. Queries hit only colliders that a caller placed: enabled colliders on live,
// active objects whose layer is in the mask, worked out geometrically from each shape's closest point.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore }
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    [Serializable]
    public struct LayerMask
    {
        // Unity's built-in layers, then the game's layers the plug-in names.
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "World", "EntityPrecise" };
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        /// <summary>
        /// Only names in this table are found, and any other name gives -1, while Unity looks the
        /// name up in the project's layer settings.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        // The point of the shape nearest to p (p itself when inside); null for a shape with no geometry.
        internal virtual Vector3? Closest(Vector3 p) => null;
        internal static Vector3 BoxClosest(Vector3 p, Vector3 center, Quaternion rotation, Vector3 half)
        {
            var local = Quaternion.Inverse(rotation) * (p - center);
            return center + rotation * new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
        }
        internal Vector3 Scale() { var s = transform.lossyScale; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3? Closest(Vector3 p)
        {
            var s = Scale();
            Vector3 c = transform.TransformPoint(center), d = p - c;
            float r = radius * Mathf.Max(s.x, s.y, s.z);
            return d.magnitude <= r ? p : c + d.normalized * r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Vector3? Closest(Vector3 p) => BoxClosest(p, transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, Scale()) * 0.5f);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        internal override Vector3? Closest(Vector3 p)
        {
            var s = Scale();
            var axis = Vector3.zero;
            axis[direction] = 1;
            float r = radius * Mathf.Max(direction == 0 ? 0 : s.x, direction == 1 ? 0 : s.y, direction == 2 ? 0 : s.z);
            float half = Mathf.Max(0, height * s[direction] / 2 - r);
            Vector3 c = transform.TransformPoint(center), dir = transform.rotation * axis;
            var onAxis = c + dir * Mathf.Clamp(Vector3.Dot(p - c, dir), -half, half);
            var d = p - onAxis;
            return d.magnitude <= r ? p : onAxis + d.normalized * r;
        }
    }

    /// <summary>
    /// With no Closest override, Closest gives null, so Candidates drops every mesh collider from
    /// all casts and overlaps, while Unity tests them against the mesh.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public sealed class Rigidbody : Component
    {
        public float mass = 1;
        public Vector3 velocity;
        public bool useGravity = true, isKinematic;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            // The velocity changes at once here, while Unity stores the force and applies it
            // during the next physics step.
            velocity += mode switch
            {
                ForceMode.Force => force / mass * Time.fixedDeltaTime,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / mass,
                _ => force,
            };
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            SphereCast(origin, 0, direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray.origin, 0, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        // Every shape along the ray, as SphereCast finds each one.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) =>
            Candidates(layerMask, QueryTriggerInteraction.UseGlobal).Select(c => Trace(c, origin, radius, direction.normalized, maxDistance, out var hit) ? hit : (RaycastHit?)null)
                .Where(h => h.HasValue).Select(h => h.Value).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Candidates(layerMask, QueryTriggerInteraction.UseGlobal).Where(c => (c.Closest(position).Value - position).magnitude <= radius).ToArray();
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Candidates(layerMask, queryTriggerInteraction).Where(c => Overlaps(c, p => Collider.BoxClosest(p, center, orientation, halfExtents), center)).ToArray();

        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query) =>
            GameLoop.LiveComponents().OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & 1 << c.gameObject.layer) != 0
                && !(c.isTrigger && query == QueryTriggerInteraction.Ignore) && c.Closest(Vector3.zero).HasValue);

        // The nearest hit along the ray; shapes the swept sphere overlaps at the start are not hit, as in Unity.
        internal static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            direction = direction.normalized;
            hitInfo = default;
            bool found = false;
            foreach (var c in Candidates(layerMask, query))
                if (Trace(c, origin, radius, direction, maxDistance, out var hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            return found;
        }

        // Sphere tracing: steps along the ray by the gap to the shape until the gap closes.
        static bool Trace(Collider c, Vector3 origin, float radius, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            float t = 0;
            // At most 256 steps are taken, so a ray that runs close along a shape can use them up
            // before maxDistance and report no hit. The hit distance is also only as exact as the
            // 1e-4 gap, while Unity's casts solve the shape exactly.
            for (int i = 0; i < 256 && t <= maxDistance; i++)
            {
                var p = origin + direction * t;
                var q = c.Closest(p).Value;
                float gap = (p - q).magnitude - radius;
                if (gap > 1e-4f)
                {
                    t += gap;
                    continue;
                }
                if (i == 0) return false;
                var back = radius > 0.01f ? p : p - direction * Mathf.Min(t, 0.01f);
                hit = new RaycastHit { point = q, normal = (back - c.Closest(back).Value).normalized, distance = t, collider = c };
                return true;
            }
            return false;
        }

        // Alternating projection between two convex shapes meets in a shared point when they overlap.
        static bool Overlaps(Collider c, Func<Vector3, Vector3> shapeClosest, Vector3 start)
        {
            var p = start;
            for (int i = 0; i < 64; i++)
            {
                var q = c.Closest(p).Value;
                var next = shapeClosest(q);
                if ((next - q).sqrMagnitude < 1e-8f) return true;
                if ((next - p).sqrMagnitude < 1e-12f) return false;
                p = next;
            }
            return false;
        }
    }
}
