// Stand-in for the Unity engine: not the engine. Bounds: an axis-aligned box from its centre and half-size.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 boundsCenter;
        private Vector3 boundsExtents;

        public Bounds(Vector3 center, Vector3 size)
        {
            boundsCenter = center;
            boundsExtents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return boundsCenter; }
            set { boundsCenter = value; }
        }

        public Vector3 extents
        {
            get { return boundsExtents; }
            set { boundsExtents = value; }
        }

        public Vector3 size
        {
            get { return boundsExtents * 2f; }
            set { boundsExtents = value * 0.5f; }
        }

        /// <summary>
        /// Unlike Unity, where min and max are public and can be set, here they are internal and
        /// read-only.
        /// </summary>
        internal Vector3 min
        {
            get { return boundsCenter - boundsExtents; }
        }

        internal Vector3 max
        {
            get { return boundsCenter + boundsExtents; }
        }

        /// <summary>
        /// SetMinMax is private here; Unity makes it public.
        /// </summary>
        private void SetMinMax(Vector3 newMin, Vector3 newMax)
        {
            boundsExtents = (newMax - newMin) * 0.5f;
            boundsCenter = newMin + boundsExtents;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 low = min;
            Vector3 high = max;
            return point.x >= low.x && point.x <= high.x
                && point.y >= low.y && point.y <= high.y
                && point.z >= low.z && point.z <= high.z;
        }

        // Grows the box to take in the point.
        public void Encapsulate(Vector3 point)
        {
            Vector3 low = min;
            Vector3 high = max;
            SetMinMax(
                new Vector3(Math.Min(low.x, point.x), Math.Min(low.y, point.y), Math.Min(low.z, point.z)),
                new Vector3(Math.Max(high.x, point.x), Math.Max(high.y, point.y), Math.Max(high.z, point.z)));
        }

        // Grows the box to take in the other box.
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        // Adds amount to the size along each axis.
        public void Expand(Vector3 amount)
        {
            // Only this Vector3 form exists in this stub; Unity also has Expand(float), which adds
            // the same amount on every axis.
            boundsExtents += amount * 0.5f;
        }

        // Whether the ray meets the box, and how far along it the box begins (0 when the
        // ray starts inside it, and 0 when it misses).
        public bool IntersectRay(Ray ray, out float distance)
        {
            // Unity also offers IntersectRay(Ray) without the distance output, which this stub
            // lacks.
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            Vector3 low = min;
            Vector3 high = max;
            float near = 0f;
            float far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                float d = axis == 0 ? direction.x : axis == 1 ? direction.y : direction.z;
                float lo = axis == 0 ? low.x : axis == 1 ? low.y : low.z;
                float hi = axis == 0 ? high.x : axis == 1 ? high.y : high.z;
                if (Math.Abs(d) < 1E-12f)
                {
                    if (o < lo || o > hi)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                near = Math.Max(near, t1);
                far = Math.Min(far, t2);
                if (near > far)
                {
                    distance = 0f;
                    return false;
                }
            }
            distance = near;
            return true;
        }

        public override bool Equals(object other)
        {
            return other is Bounds b && boundsCenter.Equals(b.boundsCenter) && boundsExtents.Equals(b.boundsExtents);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(boundsCenter, boundsExtents);
        }

        public override string ToString()
        {
            return "Center: " + boundsCenter + ", Extents: " + boundsExtents;
        }
    }
}
