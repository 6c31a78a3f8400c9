// Stand-in for the Unity engine: not the engine. A render texture keeps its size and pixels; nothing renders into
// it, but Graphics.Blit copies pixels onto it and Texture2D.ReadPixels reads them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            pixelData = new Color32[width * height];
        }

        /// <summary>The render texture drawing goes to and ReadPixels reads from; null stands for the screen.</summary>
        public static RenderTexture active { get; set; }

        public int depth { get; private set; }

        public RenderTextureFormat format { get; private set; }

        public int antiAliasing { get; private set; } = 1;

        /// <summary>
        /// Hands out a render texture of the size and kind asked for, reusing one given back with
        /// ReleaseTemporary where one fits.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            lock (temporaryPool)
            {
                for (int i = 0; i < temporaryPool.Count; i++)
                {
                    RenderTexture pooled = temporaryPool[i];
                    if (pooled.width == width && pooled.height == height && pooled.depth == depthBuffer && pooled.format == format && pooled.antiAliasing == antiAliasing)
                    {
                        temporaryPool.RemoveAt(i);
                        return pooled;
                    }
                }
            }
            RenderTexture texture = new RenderTexture(width, height, depthBuffer, format);
            texture.antiAliasing = antiAliasing;
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null)
            {
                return;
            }
            lock (temporaryPool)
            {
                if (!temporaryPool.Contains(temp))
                {
                    temporaryPool.Add(temp);
                }
            }
        }
    }
}
