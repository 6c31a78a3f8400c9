// Stand-in for the Unity engine: not the engine. Stands for the mesh of the MeshFilter on the same object; draws nothing.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        /// <summary>World box around the mesh of the MeshFilter beside this renderer.</summary>
        public override Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return WorldBounds(filter != null ? filter.sharedMesh : null);
            }
        }
    }
}
