// Stand-in for the Unity engine: not the engine. Draws nothing; Blit copies a texture's pixels onto a render
// texture (the material's shader is not run), so what is read back afterwards is the source picture.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            Texture.CopyScaled(source, dest);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            Texture.CopyScaled(source, dest);
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera = null,
            int submeshIndex = 0, MaterialPropertyBlock properties = null)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation, int materialIndex)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat = null)
        {
        }
    }
}
