// Stand-in for the Unity engine: not the engine. No physics runs; rays are tested against the box and sphere
// colliders of active objects, and IgnoreCollision has nothing to change.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        /// <summary>Every layer but "Ignore Raycast" (layer 2), as in the engine.</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>The nearest collider the ray meets within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit hit in RaycastAll(ray, maxDistance, layerMask))
            {
                if (!found || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>Every collider on the layers of the mask that the ray meets within maxDistance, in no set order.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Collider.Live())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (collider.Raycast(ray, out RaycastHit hit, maxDistance))
                {
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        /// <summary>Stops two colliders from colliding; nothing collides here.</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
        }
    }
}
