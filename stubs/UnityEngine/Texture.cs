// Stand-in for the Unity engine: not the engine. A texture keeps its size and settings. Those that hold pixels
// (Texture2D, RenderTexture) keep them here as 32-bit colours, row by row from the bottom row up, as the engine orders them.
namespace UnityEngine
{
    public class Texture : Object
    {
        /// <summary>The pixels, width times height, or null for a texture that holds none.</summary>
        internal Color32[] pixelData;

        public int width { get; internal set; }

        public int height { get; internal set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public int anisoLevel { get; set; } = 1;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        /// <summary>Copies pixels from one texture onto another, stretched to fit, nearest pixel first.</summary>
        internal static void CopyScaled(Texture source, Texture destination)
        {
            if (source == null || destination == null || source.pixelData == null || destination.pixelData == null)
            {
                return;
            }
            int sourceWidth = source.width;
            int sourceHeight = source.height;
            int destinationWidth = destination.width;
            int destinationHeight = destination.height;
            if (sourceWidth <= 0 || sourceHeight <= 0)
            {
                return;
            }
            for (int y = 0; y < destinationHeight; y++)
            {
                int sourceY = (int)((y + 0.5f) * sourceHeight / destinationHeight);
                for (int x = 0; x < destinationWidth; x++)
                {
                    int sourceX = (int)((x + 0.5f) * sourceWidth / destinationWidth);
                    destination.pixelData[y * destinationWidth + x] = source.pixelData[sourceY * sourceWidth + sourceX];
                }
            }
        }
    }
}
