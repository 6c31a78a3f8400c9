// Stand-in for the Unity engine: not the engine. A 2D texture keeps its pixels, so what is set, read from a
// render texture, written as PNG or loaded from PNG bytes comes back the same (JPEG bytes load too); nothing is
// uploaded or drawn.
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixelData = new Color32[width * height];
        }

        public TextureFormat format { get; private set; }

        /// <summary>Sets every pixel, from the bottom row up; the array holds width times height colours.</summary>
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixelData.Length)
            {
                throw new ArgumentException("SetPixels32 needs width * height colours.", nameof(colors));
            }
            Array.Copy(colors, pixelData, colors.Length);
        }

        /// <summary>
        /// Copies a rectangle of the active render texture into this texture, with its lower left
        /// corner at (destX, destY). With no render texture active nothing is copied, since there
        /// is no screen to read.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            if (active == null || active.pixelData == null)
            {
                return;
            }
            int sourceX = (int)source.x;
            int sourceY = (int)source.y;
            int copyWidth = (int)source.width;
            int copyHeight = (int)source.height;
            for (int y = 0; y < copyHeight; y++)
            {
                int fromY = sourceY + y;
                int toY = destY + y;
                if (fromY < 0 || fromY >= active.height || toY < 0 || toY >= height)
                {
                    continue;
                }
                for (int x = 0; x < copyWidth; x++)
                {
                    int fromX = sourceX + x;
                    int toX = destX + x;
                    if (fromX < 0 || fromX >= active.width || toX < 0 || toX >= width)
                    {
                        continue;
                    }
                    pixelData[toY * width + toX] = active.pixelData[fromY * active.width + fromX];
                }
            }
        }

        /// <summary>Sends the pixels to the graphics card in the engine; here the pixels are already where they are read from.</summary>
        public void Apply()
        {
        }

        /// <summary>Compresses the texture in the engine; here the pixels stay as they are.</summary>
        public void Compress(bool highQuality)
        {
        }

        /// <summary>The pixels as an 8-bit RGBA PNG, written by StbImageWriteSharp.</summary>
        public byte[] EncodeToPNG()
        {
            byte[] rgba = new byte[width * height * 4];
            for (int i = 0; i < pixelData.Length; i++)
            {
                // The image's rows run from the top down, the texture's from the bottom up.
                int target = ((height - 1 - i / width) * width + i % width) * 4;
                rgba[target] = pixelData[i].r;
                rgba[target + 1] = pixelData[i].g;
                rgba[target + 2] = pixelData[i].b;
                rgba[target + 3] = pixelData[i].a;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Replaces size and pixels with those of a PNG or JPEG image, read by StbImageSharp. Returns
        /// false, keeping the texture as it was, when the bytes are no image it reads.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixelData = new Color32[width * height];
            for (int i = 0; i < pixelData.Length; i++)
            {
                // The image's rows run from the top down, the texture's from the bottom up.
                int source = ((height - 1 - i / width) * width + i % width) * 4;
                pixelData[i] = new Color32(image.Data[source], image.Data[source + 1], image.Data[source + 2], image.Data[source + 3]);
            }
            return true;
        }
    }
}
