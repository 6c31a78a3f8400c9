// Stand-in for the Unity engine: not the engine. The immediate-mode GUI: the colour is kept, textures are not drawn.
namespace UnityEngine
{
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
        }
    }
}
