// Stand-in for the Unity engine: not the engine. Writes PNG images for Texture2D.EncodeToPNG. Pixels are
// 32-bit colours ordered from the bottom row up, as textures hold them.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class PngCodec
    {
        private static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly uint[] crcTable = MakeCrcTable();

        /// <summary>Writes an 8-bit RGBA PNG.</summary>
        public static byte[] Encode(Color32[] pixels, int width, int height)
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            int offset = 0;
            for (int row = 0; row < height; row++)
            {
                // PNG rows run from the top down, the texture's from the bottom up.
                int source = (height - 1 - row) * width;
                raw[offset++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 pixel = pixels[source + x];
                    raw[offset++] = pixel.r;
                    raw[offset++] = pixel.g;
                    raw[offset++] = pixel.b;
                    raw[offset++] = pixel.a;
                }
            }

            byte[] compressed;
            using (MemoryStream buffer = new MemoryStream())
            {
                using (ZLibStream zlib = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw, 0, raw.Length);
                }
                compressed = buffer.ToArray();
            }

            using (MemoryStream png = new MemoryStream())
            {
                png.Write(signature, 0, signature.Length);
                byte[] header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                header[8] = 8;  // bits per sample
                header[9] = 6;  // colour with alpha
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] body)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, (uint)body.Length);
            stream.Write(length, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFFu;
            crc = UpdateCrc(crc, typeBytes);
            crc = UpdateCrc(crc, body);
            byte[] crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            stream.Write(crcBytes, 0, 4);
        }

        private static uint UpdateCrc(uint crc, byte[] bytes)
        {
            foreach (byte value in bytes)
            {
                crc = crcTable[(crc ^ value) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
