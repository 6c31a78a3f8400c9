// Stand-in for the Unity engine: not the engine. Holds the mesh a MeshRenderer on the same object stands for.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
