// Stand-in for the Unity engine: not the engine. Writes and reads PNG images for Texture2D.EncodeToPNG and
// Texture2D.LoadImage. Pixels are 32-bit colours ordered from the bottom row up, as textures hold them.
using System;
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

        /// <summary>
        /// Reads a PNG of any colour type and depth, interlaced or not. Returns false, leaving the
        /// outputs null, when the data is not a PNG this can read.
        /// </summary>
        public static bool TryDecode(byte[] data, out Color32[] pixels, out int width, out int height)
        {
            pixels = null;
            width = 0;
            height = 0;
            try
            {
                return Decode(data, ref pixels, ref width, ref height);
            }
            catch (Exception exception) when (exception is InvalidDataException || exception is IndexOutOfRangeException || exception is ArgumentException)
            {
                pixels = null;
                width = 0;
                height = 0;
                return false;
            }
        }

        private static bool Decode(byte[] data, ref Color32[] pixels, ref int width, ref int height)
        {
            if (data == null || data.Length < signature.Length + 12)
            {
                return false;
            }
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }

            int bitDepth = 0;
            int colourType = 0;
            int interlace = 0;
            byte[] palette = null;
            byte[] transparency = null;
            MemoryStream idat = new MemoryStream();
            int position = signature.Length;
            while (position + 8 <= data.Length)
            {
                int length = (int)ReadBigEndian(data, position);
                string type = Encoding.ASCII.GetString(data, position + 4, 4);
                int body = position + 8;
                if (length < 0 || body + length > data.Length)
                {
                    return false;
                }
                switch (type)
                {
                    case "IHDR":
                        width = (int)ReadBigEndian(data, body);
                        height = (int)ReadBigEndian(data, body + 4);
                        bitDepth = data[body + 8];
                        colourType = data[body + 9];
                        interlace = data[body + 12];
                        break;
                    case "PLTE":
                        palette = new byte[length];
                        Array.Copy(data, body, palette, 0, length);
                        break;
                    case "tRNS":
                        transparency = new byte[length];
                        Array.Copy(data, body, transparency, 0, length);
                        break;
                    case "IDAT":
                        idat.Write(data, body, length);
                        break;
                }
                position = body + length + 4;
                if (type == "IEND")
                {
                    break;
                }
            }

            int channels = ChannelCount(colourType);
            if (width <= 0 || height <= 0 || channels == 0 || (colourType == 3 && palette == null))
            {
                return false;
            }

            byte[] raw;
            idat.Position = 0;
            using (ZLibStream zlib = new ZLibStream(idat, CompressionMode.Decompress))
            using (MemoryStream inflated = new MemoryStream())
            {
                zlib.CopyTo(inflated);
                raw = inflated.ToArray();
            }

            Color32[] result = new Color32[width * height];
            int bitsPerPixel = channels * bitDepth;
            int offset = 0;
            if (interlace == 0)
            {
                offset = DecodePass(raw, offset, result, width, height, 0, 0, 1, 1, bitsPerPixel, bitDepth, colourType, palette, transparency);
            }
            else
            {
                // Adam7: seven passes over sub-grids of the image.
                int[] startX = { 0, 4, 0, 2, 0, 1, 0 };
                int[] startY = { 0, 0, 4, 0, 2, 0, 1 };
                int[] stepX = { 8, 8, 4, 4, 2, 2, 1 };
                int[] stepY = { 8, 8, 8, 4, 4, 2, 2 };
                for (int pass = 0; pass < 7; pass++)
                {
                    offset = DecodePass(raw, offset, result, width, height, startX[pass], startY[pass], stepX[pass], stepY[pass], bitsPerPixel, bitDepth, colourType, palette, transparency);
                }
            }
            pixels = result;
            return true;
        }

        private static int ChannelCount(int colourType)
        {
            switch (colourType)
            {
                case 0: return 1;
                case 2: return 3;
                case 3: return 1;
                case 4: return 2;
                case 6: return 4;
                default: return 0;
            }
        }

        /// <summary>Unfilters the rows of one pass and puts its pixels in place; returns where the next pass starts.</summary>
        private static int DecodePass(byte[] raw, int offset, Color32[] result, int width, int height, int startX, int startY, int stepX, int stepY,
            int bitsPerPixel, int bitDepth, int colourType, byte[] palette, byte[] transparency)
        {
            int passWidth = (width - startX + stepX - 1) / stepX;
            int passHeight = (height - startY + stepY - 1) / stepY;
            if (passWidth <= 0 || passHeight <= 0)
            {
                return offset;
            }
            int stride = (passWidth * bitsPerPixel + 7) / 8;
            int bytesPerPixel = Math.Max(1, bitsPerPixel / 8);
            byte[] previous = new byte[stride];
            byte[] current = new byte[stride];
            for (int row = 0; row < passHeight; row++)
            {
                int filter = raw[offset++];
                Array.Copy(raw, offset, current, 0, stride);
                offset += stride;
                Unfilter(filter, current, previous, bytesPerPixel);
                int y = startY + row * stepY;
                for (int column = 0; column < passWidth; column++)
                {
                    int x = startX + column * stepX;
                    result[(height - 1 - y) * width + x] = ReadPixel(current, column, bitDepth, colourType, palette, transparency);
                }
                byte[] swap = previous;
                previous = current;
                current = swap;
            }
            return offset;
        }

        private static void Unfilter(int filter, byte[] row, byte[] previous, int bytesPerPixel)
        {
            for (int i = 0; i < row.Length; i++)
            {
                int left = i >= bytesPerPixel ? row[i - bytesPerPixel] : 0;
                int up = previous[i];
                int upLeft = i >= bytesPerPixel ? previous[i - bytesPerPixel] : 0;
                int predictor;
                switch (filter)
                {
                    case 1: predictor = left; break;
                    case 2: predictor = up; break;
                    case 3: predictor = (left + up) / 2; break;
                    case 4: predictor = Paeth(left, up, upLeft); break;
                    default: predictor = 0; break;
                }
                row[i] = (byte)(row[i] + predictor);
            }
        }

        private static int Paeth(int left, int up, int upLeft)
        {
            int estimate = left + up - upLeft;
            int toLeft = Math.Abs(estimate - left);
            int toUp = Math.Abs(estimate - up);
            int toUpLeft = Math.Abs(estimate - upLeft);
            if (toLeft <= toUp && toLeft <= toUpLeft)
            {
                return left;
            }
            return toUp <= toUpLeft ? up : upLeft;
        }

        private static Color32 ReadPixel(byte[] row, int column, int bitDepth, int colourType, byte[] palette, byte[] transparency)
        {
            int channels = ChannelCount(colourType);
            if (colourType == 3)
            {
                int index = ReadSample(row, column, 0, 1, bitDepth);
                byte alpha = transparency != null && index < transparency.Length ? transparency[index] : (byte)255;
                if (index * 3 + 2 >= palette.Length)
                {
                    return new Color32(0, 0, 0, alpha);
                }
                return new Color32(palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2], alpha);
            }

            int maximum = (1 << bitDepth) - 1;
            int[] samples = new int[channels];
            for (int channel = 0; channel < channels; channel++)
            {
                samples[channel] = ReadSample(row, column, channel, channels, bitDepth);
            }
            byte Scale(int sample) => (byte)(sample * 255 / maximum);

            switch (colourType)
            {
                case 0:
                {
                    byte grey = Scale(samples[0]);
                    bool keyed = transparency != null && transparency.Length >= 2 && samples[0] == ((transparency[0] << 8) | transparency[1]);
                    return new Color32(grey, grey, grey, keyed ? (byte)0 : (byte)255);
                }
                case 2:
                {
                    bool keyed = transparency != null && transparency.Length >= 6
                        && samples[0] == ((transparency[0] << 8) | transparency[1])
                        && samples[1] == ((transparency[2] << 8) | transparency[3])
                        && samples[2] == ((transparency[4] << 8) | transparency[5]);
                    return new Color32(Scale(samples[0]), Scale(samples[1]), Scale(samples[2]), keyed ? (byte)0 : (byte)255);
                }
                case 4:
                {
                    byte grey = Scale(samples[0]);
                    return new Color32(grey, grey, grey, Scale(samples[1]));
                }
                default:
                    return new Color32(Scale(samples[0]), Scale(samples[1]), Scale(samples[2]), Scale(samples[3]));
            }
        }

        /// <summary>One sample of a pixel, at its full depth (1 to 16 bits).</summary>
        private static int ReadSample(byte[] row, int column, int channel, int channels, int bitDepth)
        {
            if (bitDepth == 8)
            {
                return row[column * channels + channel];
            }
            if (bitDepth == 16)
            {
                int index = (column * channels + channel) * 2;
                return (row[index] << 8) | row[index + 1];
            }
            int bit = (column * channels + channel) * bitDepth;
            int shift = 8 - bitDepth - bit % 8;
            return (row[bit / 8] >> shift) & ((1 << bitDepth) - 1);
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

        private static uint ReadBigEndian(byte[] buffer, int offset)
        {
            return ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }
}
