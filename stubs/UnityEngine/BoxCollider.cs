// Stand-in for the Unity engine: not the engine. A box, given in the space of its transform.
namespace UnityEngine
{
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        /// <summary>World box around the corners of the box as its transform places them.</summary>
        public override Bounds bounds
        {
            get
            {
                return transform.WorldBounds(center, size * 0.5f);
            }
        }

        /// <summary>
        /// Slab test in the box's own space. The ray is carried into that space whole, so the
        /// distance along it is the same in both spaces.
        /// </summary>
        internal override bool Intersect(Ray ray, out float distance)
        {
            distance = 0f;
            Vector3 origin = transform.InverseTransformPoint(ray.origin);
            Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            Vector3 half = size * 0.5f;
            float[] start = { origin.x - center.x, origin.y - center.y, origin.z - center.z };
            float[] step = { direction.x, direction.y, direction.z };
            float[] extent = { half.x, half.y, half.z };
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (step[axis] == 0f)
                {
                    if (start[axis] < -extent[axis] || start[axis] > extent[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float near = (-extent[axis] - start[axis]) / step[axis];
                float far = (extent[axis] - start[axis]) / step[axis];
                if (near > far)
                {
                    float swap = near;
                    near = far;
                    far = swap;
                }
                if (near > enter) enter = near;
                if (far < exit) exit = far;
            }
            // Entering behind the origin means the ray starts inside the box (or the box is behind it).
            if (enter > exit || enter < 0f)
            {
                return false;
            }
            distance = enter;
            return true;
        }
    }
}
