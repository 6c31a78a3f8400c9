// Stand-in for the Unity engine: not the engine. Low-level drawing: clearing fills the active render texture,
// the matrix calls change nothing since nothing is drawn.
namespace UnityEngine
{
    public static class GL
    {
        /// <summary>Fills the active render texture with a colour when clearColor is set; the screen has no pixels here.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture target = RenderTexture.active;
            if (!clearColor || target == null || target.pixelData == null)
            {
                return;
            }
            Color32 fill = backgroundColor;
            for (int i = 0; i < target.pixelData.Length; i++)
            {
                target.pixelData[i] = fill;
            }
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix()
        {
        }
    }
}
