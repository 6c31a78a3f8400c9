// Stand-in for the Unity engine: not the engine. Where a ray met a collider.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        /// <summary>The point met, in world space.</summary>
        public Vector3 point { get; internal set; }

        /// <summary>Distance from the ray's origin to the point.</summary>
        public float distance { get; internal set; }

        /// <summary>Texture coordinate at the point; only mesh colliders have them, so here it is always zero.</summary>
        public Vector2 textureCoord { get; internal set; }
    }
}
