// Stand-in for the Unity engine: not the engine. A collider is a plain shape: rays can be tested against it
// (Collider.Raycast, Physics.Raycast), but nothing moves or collides. Every collider made is known to Physics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        private static readonly List<WeakReference<Collider>> all = new List<WeakReference<Collider>>();

        public Collider()
        {
            lock (all)
            {
                all.Add(new WeakReference<Collider>(this));
            }
        }

        public bool enabled { get; set; } = true;

        /// <summary>Box around the collider in world space.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        /// <summary>
        /// Tests a ray against this collider only. A ray that starts inside the collider does not
        /// meet it, as in the engine; nor does a disabled collider or one on an inactive object.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!IsLive(this) || ray.direction == Vector3.zero)
            {
                return false;
            }
            if (!Intersect(ray, out float distance) || distance > maxDistance)
            {
                return false;
            }
            hitInfo.collider = this;
            hitInfo.distance = distance;
            hitInfo.point = ray.origin + ray.direction * distance;
            return true;
        }

        /// <summary>Distance along the ray to where it enters the shape; false when it misses or starts inside.</summary>
        internal virtual bool Intersect(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }

        /// <summary>Every collider that is still there, enabled and on an active object.</summary>
        internal static List<Collider> Live()
        {
            List<Collider> live = new List<Collider>();
            lock (all)
            {
                for (int i = all.Count - 1; i >= 0; i--)
                {
                    if (!all[i].TryGetTarget(out Collider collider) || collider == null)
                    {
                        // Gone or destroyed: forgotten.
                        all.RemoveAt(i);
                        continue;
                    }
                    if (IsLive(collider))
                    {
                        live.Add(collider);
                    }
                }
            }
            return live;
        }

        private static bool IsLive(Collider collider)
        {
            return collider.enabled && collider.gameObject != null && collider.gameObject.activeInHierarchy;
        }
    }
}
