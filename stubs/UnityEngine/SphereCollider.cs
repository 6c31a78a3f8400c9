// Stand-in for the Unity engine: not the engine. A sphere, given in the space of its transform; its world
// radius grows with the largest scale of the transform, as in the engine.
using System;

namespace UnityEngine
{
    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get
            {
                float worldRadius = WorldRadius(out Vector3 worldCenter);
                return new Bounds(worldCenter, new Vector3(worldRadius, worldRadius, worldRadius) * 2f);
            }
        }

        internal override bool Intersect(Ray ray, out float distance)
        {
            distance = 0f;
            float worldRadius = WorldRadius(out Vector3 worldCenter);
            Vector3 toOrigin = ray.origin - worldCenter;
            Vector3 direction = ray.direction.normalized;
            float along = toOrigin.x * direction.x + toOrigin.y * direction.y + toOrigin.z * direction.z;
            float outside = toOrigin.x * toOrigin.x + toOrigin.y * toOrigin.y + toOrigin.z * toOrigin.z - worldRadius * worldRadius;
            // An origin inside the sphere does not meet it; nor does one that points away.
            if (outside < 0f || along > 0f)
            {
                return false;
            }
            float discriminant = along * along - outside;
            if (discriminant < 0f)
            {
                return false;
            }
            distance = -along - (float)Math.Sqrt(discriminant);
            return true;
        }

        private float WorldRadius(out Vector3 worldCenter)
        {
            worldCenter = transform.TransformPoint(center);
            float x = (transform.TransformPoint(center + new Vector3(radius, 0f, 0f)) - worldCenter).magnitude;
            float y = (transform.TransformPoint(center + new Vector3(0f, radius, 0f)) - worldCenter).magnitude;
            float z = (transform.TransformPoint(center + new Vector3(0f, 0f, radius)) - worldCenter).magnitude;
            return Math.Max(x, Math.Max(y, z));
        }
    }
}
