// Stand-in for the Unity engine: not the engine. A skinned renderer keeps its mesh and bones; nothing is
// deformed or drawn, so its bounds are those of the mesh at rest.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public Transform[] bones { get; set; } = new Transform[0];

        public bool updateWhenOffscreen { get; set; }

        public override Bounds bounds
        {
            get { return WorldBounds(sharedMesh); }
        }
    }
}
