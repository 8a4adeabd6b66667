// Stand-in for the Unity engine's physics (UnityEngine): axis-aligned box colliders, raycasts and box casts against
// them by layer mask, and rigidbodies that take forces without a simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        /// <summary>
        /// Velocity changes at once by force / mass times the fixed step, whereas Unity applies a
        /// force only during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force) => velocity += force / mass * Time.fixedDeltaTime;
        /// <summary>
        /// The position is ignored, so no torque is added, unlike Unity, which also spins the body
        /// about its centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position) => AddForce(force);
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.GetComponentInParent<Rigidbody>();
    }

    public static class Physics
    {
        private static readonly Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hitInfo = hits.OrderBy(hit => hit.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
            => Cast(origin, direction, Vector3.zero, maxDistance, layerMask);

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = Cast(center, direction, halfExtents, maxDistance, layerMask);
            int count = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, count);
            return count;
        }

        // A box cast is the ray against each box grown by the half extents; a box it starts in is hit at distance 0,
        // where a ray starting inside a box does not hit it.
        private static RaycastHit[] Cast(Vector3 origin, Vector3 direction, Vector3 grow, float maxDistance, int layerMask)
        {
            direction.Normalize();
            var hits = new List<RaycastHit>();
            foreach (BoxCollider box in Host.Live().OfType<BoxCollider>())
            {
                if (!box.enabled || (layerMask & 1 << box.gameObject.layer) == 0) continue;
                // The box ignores the transform's rotation and scale, and BoxCastNonAlloc ignores
                // its orientation, unlike Unity, whose box colliders and box casts turn and scale.
                Vector3 min = box.transform.position + box.center - box.size / 2f, max = min + box.size;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                Vector3 normal = -direction;
                for (int i = 0; i < 3; i++)
                {
                    float low = min[i] - grow[i], high = max[i] + grow[i];
                    if (MathF.Abs(direction[i]) < 1E-09f)
                    {
                        if (origin[i] < low || origin[i] > high) far = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (low - origin[i]) / direction[i], t2 = (high - origin[i]) / direction[i];
                    float enter = MathF.Min(t1, t2), exit = MathF.Max(t1, t2);
                    if (enter > near)
                    {
                        near = enter;
                        normal = axes[i] * -MathF.Sign(direction[i]);
                    }
                    far = MathF.Min(far, exit);
                }
                if (far < MathF.Max(near, 0f) || near > maxDistance || (near < 0f && grow.magnitude == 0f)) continue;
                if (near < 0f) normal = -direction;
                Vector3 p = origin + direction * MathF.Max(near, 0f);
                hits.Add(new RaycastHit
                {
                    point = new Vector3(Math.Clamp(p.x, min.x, max.x), Math.Clamp(p.y, min.y, max.y), Math.Clamp(p.z, min.z, max.z)),
                    normal = normal,
                    distance = MathF.Max(near, 0f),
                    collider = box,
                });
            }
            return hits.ToArray();
        }
    }
}
