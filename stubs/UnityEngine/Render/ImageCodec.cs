// Stand-in for the Unity engine's image encoding and decoding (PNG, baseline JPEG), so the game's code runs here.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>Writes and reads the PNG and JPEG files Texture2D.EncodeToPNG/EncodeToJPG/LoadImage deal in.</summary>
    internal static class ImageCodec
    {
        private static readonly byte[] _pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] _crcTable;

        private static readonly int[] _zigzag =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
        };

        private static readonly int[] _lumaQuant =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        private static readonly int[] _chromaQuant =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        };

        private static readonly byte[] _dcLumaBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] _dcChromaBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] _dcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] _acLumaBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        private static readonly byte[] _acChromaBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };

        private static readonly byte[] _acLumaValues =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
            0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
            0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
            0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        };

        private static readonly byte[] _acChromaValues =
        {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
            0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
            0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
            0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        };

        private static readonly double[,] _dctCos = CreateDctTable();

        public static bool Decode(byte[] data, out int width, out int height, out Color[] pixels, out bool hasAlpha)
        {
            width = 0;
            height = 0;
            pixels = null;
            hasAlpha = false;
            if (data == null || data.Length < 8)
            {
                return false;
            }
            try
            {
                if (StartsWith(data, _pngSignature))
                {
                    return DecodePng(data, out width, out height, out pixels, out hasAlpha);
                }
                if (data[0] == 0xFF && data[1] == 0xD8)
                {
                    return new JpegDecoder(data).Decode(out width, out height, out pixels);
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is InvalidDataException || e is EndOfStreamException || e is ArgumentException)
            {
                return false;
            }
            return false;
        }

        // ---- PNG ----

        public static byte[] EncodePng(Texture texture)
        {
            int w = texture.m_Width;
            int h = texture.m_Height;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] line = new byte[1 + w * 4];
                // PNG rows run top to bottom; the texture's row 0 is the bottom one.
                for (int y = h - 1; y >= 0; y--)
                {
                    line[0] = 0;
                    for (int x = 0; x < w; x++)
                    {
                        Color c = texture.m_Pixels[y * w + x];
                        line[1 + x * 4] = ToByte(c.r);
                        line[2 + x * 4] = ToByte(c.g);
                        line[3 + x * 4] = ToByte(c.b);
                        line[4 + x * 4] = ToByte(c.a);
                    }
                    z.Write(line, 0, line.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(_pngSignature, 0, _pngSignature.Length);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)w);
            WriteBigEndian(header, 4, (uint)h);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static bool DecodePng(byte[] data, out int width, out int height, out Color[] pixels, out bool hasAlpha)
        {
            width = 0;
            height = 0;
            pixels = null;
            hasAlpha = false;
            int pos = 8;
            int bitDepth = 0;
            int colorType = 0;
            int interlace = 0;
            byte[] palette = null;
            byte[] transparency = null;
            MemoryStream idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int length = (int)ReadBigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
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
                        colorType = data[body + 9];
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
                pos = body + length + 4;
                if (type == "IEND")
                {
                    break;
                }
            }
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return false;
            }
            if (width <= 0 || height <= 0 || bitDepth != 8 || interlace != 0 || (colorType == 3 && palette == null))
            {
                return false;
            }
            idat.Position = 0;
            int stride = width * channels;
            byte[] image = new byte[height * stride];
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                byte[] previous = new byte[stride];
                byte[] current = new byte[stride];
                for (int row = 0; row < height; row++)
                {
                    int filter = z.ReadByte();
                    z.ReadExactly(current, 0, stride);
                    Unfilter(filter, current, previous, channels);
                    Array.Copy(current, 0, image, row * stride, stride);
                    byte[] swap = previous;
                    previous = current;
                    current = swap;
                }
            }
            hasAlpha = colorType == 4 || colorType == 6 || transparency != null;
            pixels = new Color[width * height];
            for (int row = 0; row < height; row++)
            {
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    int i = row * stride + x * channels;
                    Color c;
                    switch (colorType)
                    {
                        case 0:
                            c = Gray(image[i], 255);
                            break;
                        case 2:
                            c = new Color(image[i] / 255f, image[i + 1] / 255f, image[i + 2] / 255f, 1f);
                            break;
                        case 3:
                            int p = image[i];
                            float alpha = transparency != null && p < transparency.Length ? transparency[p] / 255f : 1f;
                            c = 3 * p + 2 < palette.Length ? new Color(palette[3 * p] / 255f, palette[3 * p + 1] / 255f, palette[3 * p + 2] / 255f, alpha) : Color.clear;
                            break;
                        case 4:
                            c = Gray(image[i], image[i + 1]);
                            break;
                        default:
                            c = new Color(image[i] / 255f, image[i + 1] / 255f, image[i + 2] / 255f, image[i + 3] / 255f);
                            break;
                    }
                    pixels[y * width + x] = c;
                }
            }
            return true;
        }

        private static Color Gray(byte value, byte alpha)
        {
            return new Color(value / 255f, value / 255f, value / 255f, alpha / 255f);
        }

        private static void Unfilter(int filter, byte[] line, byte[] previous, int bpp)
        {
            for (int i = 0; i < line.Length; i++)
            {
                int left = i >= bpp ? line[i - bpp] : 0;
                int up = previous[i];
                int upLeft = i >= bpp ? previous[i - bpp] : 0;
                int add;
                switch (filter)
                {
                    case 0: add = 0; break;
                    case 1: add = left; break;
                    case 2: add = up; break;
                    case 3: add = (left + up) / 2; break;
                    case 4: add = Paeth(left, up, upLeft); break;
                    default: throw new InvalidDataException("Unknown PNG filter " + filter);
                }
                line[i] = (byte)(line[i] + add);
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            return pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream stream, string type, byte[] body)
        {
            byte[] head = new byte[8];
            WriteBigEndian(head, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            stream.Write(head, 0, 8);
            stream.Write(body, 0, body.Length);
            uint crc = Crc32(head, 4, 4, 0xFFFFFFFFu);
            crc = Crc32(body, 0, body.Length, crc) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, crc);
            stream.Write(tail, 0, 4);
        }

        private static uint Crc32(byte[] data, int offset, int count, uint crc)
        {
            if (_crcTable == null)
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
                _crcTable = table;
            }
            for (int i = offset; i < offset + count; i++)
            {
                crc = _crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        // ---- JPEG (baseline, 4:4:4, the standard Huffman tables) ----

        public static byte[] EncodeJpeg(Texture texture, int quality)
        {
            int w = texture.m_Width;
            int h = texture.m_Height;
            quality = Mathf.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            int[] lumaQ = ScaleQuant(_lumaQuant, scale);
            int[] chromaQ = ScaleQuant(_chromaQuant, scale);

            MemoryStream s = new MemoryStream();
            s.WriteByte(0xFF);
            s.WriteByte(0xD8);
            WriteSegment(s, 0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            byte[] dqt = new byte[130];
            dqt[0] = 0;
            dqt[65] = 1;
            for (int k = 0; k < 64; k++)
            {
                dqt[1 + k] = (byte)lumaQ[_zigzag[k]];
                dqt[66 + k] = (byte)chromaQ[_zigzag[k]];
            }
            WriteSegment(s, 0xDB, dqt);
            WriteSegment(s, 0xC0, new byte[]
            {
                8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3,
                1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1
            });
            List<byte> dht = new List<byte>();
            AddHuffmanTable(dht, 0x00, _dcLumaBits, _dcValues);
            AddHuffmanTable(dht, 0x10, _acLumaBits, _acLumaValues);
            AddHuffmanTable(dht, 0x01, _dcChromaBits, _dcValues);
            AddHuffmanTable(dht, 0x11, _acChromaBits, _acChromaValues);
            WriteSegment(s, 0xC4, dht.ToArray());
            WriteSegment(s, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

            HuffmanCode dcLuma = new HuffmanCode(_dcLumaBits, _dcValues);
            HuffmanCode acLuma = new HuffmanCode(_acLumaBits, _acLumaValues);
            HuffmanCode dcChroma = new HuffmanCode(_dcChromaBits, _dcValues);
            HuffmanCode acChroma = new HuffmanCode(_acChromaBits, _acChromaValues);
            BitWriter bits = new BitWriter(s);
            float[] yBlock = new float[64];
            float[] cbBlock = new float[64];
            float[] crBlock = new float[64];
            int yDc = 0;
            int cbDc = 0;
            int crDc = 0;
            for (int by = 0; by < h; by += 8)
            {
                for (int bx = 0; bx < w; bx += 8)
                {
                    for (int i = 0; i < 64; i++)
                    {
                        // JPEG rows run top to bottom; the texture's row 0 is the bottom one.
                        int px = Math.Min(bx + (i & 7), w - 1);
                        int py = Math.Min(by + (i >> 3), h - 1);
                        Color c = texture.m_Pixels[(h - 1 - py) * w + px];
                        float r = ToByte(c.r);
                        float g = ToByte(c.g);
                        float b = ToByte(c.b);
                        yBlock[i] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
                        cbBlock[i] = -0.168736f * r - 0.331264f * g + 0.5f * b;
                        crBlock[i] = 0.5f * r - 0.418688f * g - 0.081312f * b;
                    }
                    yDc = EncodeBlock(bits, yBlock, lumaQ, yDc, dcLuma, acLuma);
                    cbDc = EncodeBlock(bits, cbBlock, chromaQ, cbDc, dcChroma, acChroma);
                    crDc = EncodeBlock(bits, crBlock, chromaQ, crDc, dcChroma, acChroma);
                }
            }
            bits.Flush();
            s.WriteByte(0xFF);
            s.WriteByte(0xD9);
            return s.ToArray();
        }

        private static int[] ScaleQuant(int[] table, int scale)
        {
            int[] result = new int[64];
            for (int i = 0; i < 64; i++)
            {
                result[i] = Mathf.Clamp((table[i] * scale + 50) / 100, 1, 255);
            }
            return result;
        }

        private static int EncodeBlock(BitWriter bits, float[] block, int[] quant, int previousDc, HuffmanCode dc, HuffmanCode ac)
        {
            int[] coefficients = new int[64];
            for (int v = 0; v < 8; v++)
            {
                for (int u = 0; u < 8; u++)
                {
                    double sum = 0;
                    for (int y = 0; y < 8; y++)
                    {
                        for (int x = 0; x < 8; x++)
                        {
                            sum += block[y * 8 + x] * _dctCos[x, u] * _dctCos[y, v];
                        }
                    }
                    double cu = u == 0 ? 1 / Math.Sqrt(2) : 1;
                    double cv = v == 0 ? 1 / Math.Sqrt(2) : 1;
                    coefficients[v * 8 + u] = (int)Math.Round(0.25 * cu * cv * sum / quant[v * 8 + u]);
                }
            }
            int diff = coefficients[0] - previousDc;
            int size = BitSize(diff);
            dc.Write(bits, size);
            bits.Write(Magnitude(diff, size), size);
            int run = 0;
            for (int k = 1; k < 64; k++)
            {
                int value = coefficients[_zigzag[k]];
                if (value == 0)
                {
                    run++;
                    continue;
                }
                while (run > 15)
                {
                    ac.Write(bits, 0xF0);
                    run -= 16;
                }
                size = BitSize(value);
                ac.Write(bits, (run << 4) | size);
                bits.Write(Magnitude(value, size), size);
                run = 0;
            }
            if (run > 0)
            {
                ac.Write(bits, 0x00);
            }
            return coefficients[0];
        }

        private static int BitSize(int value)
        {
            value = Math.Abs(value);
            int size = 0;
            while (value > 0)
            {
                size++;
                value >>= 1;
            }
            return size;
        }

        private static int Magnitude(int value, int size)
        {
            return value >= 0 ? value : value + (1 << size) - 1;
        }

        private static void AddHuffmanTable(List<byte> segment, byte classAndId, byte[] bits, byte[] values)
        {
            segment.Add(classAndId);
            segment.AddRange(bits);
            segment.AddRange(values);
        }

        private static void WriteSegment(Stream stream, int marker, byte[] body)
        {
            stream.WriteByte(0xFF);
            stream.WriteByte((byte)marker);
            int length = body.Length + 2;
            stream.WriteByte((byte)(length >> 8));
            stream.WriteByte((byte)length);
            stream.Write(body, 0, body.Length);
        }

        private static double[,] CreateDctTable()
        {
            double[,] table = new double[8, 8];
            for (int x = 0; x < 8; x++)
            {
                for (int u = 0; u < 8; u++)
                {
                    table[x, u] = Math.Cos((2 * x + 1) * u * Math.PI / 16);
                }
            }
            return table;
        }

        // ---- shared helpers ----

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Mathf.Clamp01(value) * 255f);
        }

        private static bool StartsWith(byte[] data, byte[] prefix)
        {
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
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
            return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
        }

        /// <summary>Canonical Huffman codes built from a table's code counts per length, as JPEG defines them.</summary>
        private sealed class HuffmanCode
        {
            public readonly int[] Codes = new int[256];
            public readonly int[] Lengths = new int[256];
            public readonly int[] MaxCode = new int[18];
            public readonly int[] ValueOffset = new int[18];
            public readonly byte[] Values;

            public HuffmanCode(byte[] bits, byte[] values)
            {
                Values = values;
                int code = 0;
                int k = 0;
                for (int length = 1; length <= 16; length++)
                {
                    ValueOffset[length] = k - code;
                    for (int i = 0; i < bits[length - 1]; i++)
                    {
                        Codes[values[k]] = code;
                        Lengths[values[k]] = length;
                        code++;
                        k++;
                    }
                    MaxCode[length] = bits[length - 1] > 0 ? code - 1 : -1;
                    code <<= 1;
                }
                MaxCode[17] = int.MaxValue;
            }

            public void Write(BitWriter writer, int symbol)
            {
                writer.Write(Codes[symbol], Lengths[symbol]);
            }
        }

        private sealed class BitWriter
        {
            private readonly Stream _stream;
            private int _buffer;
            private int _count;

            public BitWriter(Stream stream)
            {
                _stream = stream;
            }

            public void Write(int value, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    _buffer = (_buffer << 1) | ((value >> i) & 1);
                    _count++;
                    if (_count == 8)
                    {
                        Emit();
                    }
                }
            }

            public void Flush()
            {
                while (_count != 0)
                {
                    Write(1, 1);
                }
            }

            private void Emit()
            {
                _stream.WriteByte((byte)_buffer);
                if (_buffer == 0xFF)
                {
                    _stream.WriteByte(0);
                }
                _buffer = 0;
                _count = 0;
            }
        }

        /// <summary>Reads baseline (sequential, Huffman) JPEG files with one or three components and any sampling.</summary>
        private sealed class JpegDecoder
        {
            private readonly byte[] _data;
            private readonly int[][] _quant = new int[4][];
            private readonly HuffmanCode[] _dcTables = new HuffmanCode[4];
            private readonly HuffmanCode[] _acTables = new HuffmanCode[4];
            private JpegComponent[] _components;
            private int _width;
            private int _height;
            private int _restartInterval;
            private int _pos;
            private int _bitBuffer;
            private int _bitCount;

            public JpegDecoder(byte[] data)
            {
                _data = data;
            }

            private sealed class JpegComponent
            {
                public int Id;
                public int H;
                public int V;
                public int QuantId;
                public int DcTable;
                public int AcTable;
                public int Predictor;
                public int BlocksPerLine;
                public int BlocksPerColumn;
                public byte[] Samples;
            }

            public bool Decode(out int width, out int height, out Color[] pixels)
            {
                width = 0;
                height = 0;
                pixels = null;
                _pos = 2;
                bool scanned = false;
                while (_pos + 4 <= _data.Length)
                {
                    if (_data[_pos] != 0xFF)
                    {
                        return false;
                    }
                    int marker = _data[_pos + 1];
                    if (marker == 0xFF)
                    {
                        _pos++;
                        continue;
                    }
                    if (marker == 0xD9)
                    {
                        break;
                    }
                    int length = _data[_pos + 2] << 8 | _data[_pos + 3];
                    int body = _pos + 4;
                    int end = _pos + 2 + length;
                    switch (marker)
                    {
                        case 0xDB:
                            for (int p = body; p < end;)
                            {
                                int precision = _data[p] >> 4;
                                int id = _data[p] & 15;
                                int[] table = new int[64];
                                for (int k = 0; k < 64; k++)
                                {
                                    table[_zigzag[k]] = precision == 0 ? _data[p + 1 + k] : _data[p + 1 + 2 * k] << 8 | _data[p + 2 + 2 * k];
                                }
                                _quant[id] = table;
                                p += 1 + (precision == 0 ? 64 : 128);
                            }
                            break;
                        case 0xC4:
                            for (int p = body; p < end;)
                            {
                                int tableClass = _data[p] >> 4;
                                int id = _data[p] & 15;
                                byte[] bits = new byte[16];
                                Array.Copy(_data, p + 1, bits, 0, 16);
                                int count = 0;
                                foreach (byte b in bits)
                                {
                                    count += b;
                                }
                                byte[] values = new byte[count];
                                Array.Copy(_data, p + 17, values, 0, count);
                                if (tableClass == 0)
                                {
                                    _dcTables[id] = new HuffmanCode(bits, values);
                                }
                                else
                                {
                                    _acTables[id] = new HuffmanCode(bits, values);
                                }
                                p += 17 + count;
                            }
                            break;
                        case 0xC0:
                        case 0xC1:
                            _height = _data[body + 1] << 8 | _data[body + 2];
                            _width = _data[body + 3] << 8 | _data[body + 4];
                            int componentCount = _data[body + 5];
                            _components = new JpegComponent[componentCount];
                            for (int i = 0; i < componentCount; i++)
                            {
                                int c = body + 6 + i * 3;
                                _components[i] = new JpegComponent { Id = _data[c], H = _data[c + 1] >> 4, V = _data[c + 1] & 15, QuantId = _data[c + 2] };
                            }
                            break;
                        case 0xC2:
                        case 0xC3:
                        case 0xC5:
                        case 0xC6:
                        case 0xC7:
                        case 0xC9:
                        case 0xCA:
                        case 0xCB:
                        case 0xCD:
                        case 0xCE:
                        case 0xCF:
                            // Progressive, lossless and arithmetic-coded files are not read.
                            return false;
                        case 0xDD:
                            _restartInterval = _data[body] << 8 | _data[body + 1];
                            break;
                        case 0xDA:
                            if (_components == null || scanned)
                            {
                                return false;
                            }
                            int scanCount = _data[body];
                            for (int i = 0; i < scanCount; i++)
                            {
                                int id = _data[body + 1 + i * 2];
                                int tables = _data[body + 2 + i * 2];
                                foreach (JpegComponent c in _components)
                                {
                                    if (c.Id == id)
                                    {
                                        c.DcTable = tables >> 4;
                                        c.AcTable = tables & 15;
                                    }
                                }
                            }
                            _pos = end;
                            DecodeScan();
                            scanned = true;
                            continue;
                    }
                    _pos = end;
                }
                if (!scanned || (_components.Length != 1 && _components.Length != 3))
                {
                    return false;
                }
                width = _width;
                height = _height;
                pixels = ToPixels();
                return true;
            }

            private void DecodeScan()
            {
                int maxH = 1;
                int maxV = 1;
                foreach (JpegComponent c in _components)
                {
                    maxH = Math.Max(maxH, c.H);
                    maxV = Math.Max(maxV, c.V);
                }
                int mcusX = (_width + 8 * maxH - 1) / (8 * maxH);
                int mcusY = (_height + 8 * maxV - 1) / (8 * maxV);
                foreach (JpegComponent c in _components)
                {
                    c.BlocksPerLine = mcusX * c.H;
                    c.BlocksPerColumn = mcusY * c.V;
                    c.Samples = new byte[c.BlocksPerLine * 8 * c.BlocksPerColumn * 8];
                }
                int[] block = new int[64];
                int mcuCount = 0;
                for (int my = 0; my < mcusY; my++)
                {
                    for (int mx = 0; mx < mcusX; mx++)
                    {
                        if (_restartInterval > 0 && mcuCount > 0 && mcuCount % _restartInterval == 0)
                        {
                            Restart();
                        }
                        foreach (JpegComponent c in _components)
                        {
                            for (int v = 0; v < c.V; v++)
                            {
                                for (int h = 0; h < c.H; h++)
                                {
                                    DecodeBlock(c, block);
                                    StoreBlock(c, block, (mx * c.H + h) * 8, (my * c.V + v) * 8);
                                }
                            }
                        }
                        mcuCount++;
                    }
                }
                while (_pos + 1 < _data.Length && !(_data[_pos] == 0xFF && _data[_pos + 1] != 0 && (_data[_pos + 1] < 0xD0 || _data[_pos + 1] > 0xD7)))
                {
                    _pos++;
                }
            }

            private void Restart()
            {
                _bitCount = 0;
                _bitBuffer = 0;
                while (_pos + 1 < _data.Length && !(_data[_pos] == 0xFF && _data[_pos + 1] >= 0xD0 && _data[_pos + 1] <= 0xD7))
                {
                    _pos++;
                }
                _pos += 2;
                foreach (JpegComponent c in _components)
                {
                    c.Predictor = 0;
                }
            }

            private void DecodeBlock(JpegComponent c, int[] block)
            {
                Array.Clear(block, 0, 64);
                int[] quant = _quant[c.QuantId];
                int size = ReadSymbol(_dcTables[c.DcTable]);
                int diff = size == 0 ? 0 : Extend(ReadBits(size), size);
                c.Predictor += diff;
                block[0] = c.Predictor * quant[0];
                for (int k = 1; k < 64;)
                {
                    int rs = ReadSymbol(_acTables[c.AcTable]);
                    int run = rs >> 4;
                    int s = rs & 15;
                    if (s == 0)
                    {
                        if (run != 15)
                        {
                            break;
                        }
                        k += 16;
                        continue;
                    }
                    k += run;
                    if (k > 63)
                    {
                        break;
                    }
                    block[_zigzag[k]] = Extend(ReadBits(s), s) * quant[_zigzag[k]];
                    k++;
                }
            }

            private void StoreBlock(JpegComponent c, int[] block, int x0, int y0)
            {
                int stride = c.BlocksPerLine * 8;
                for (int y = 0; y < 8; y++)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        double sum = 0;
                        for (int v = 0; v < 8; v++)
                        {
                            for (int u = 0; u < 8; u++)
                            {
                                int coefficient = block[v * 8 + u];
                                if (coefficient != 0)
                                {
                                    double cu = u == 0 ? 1 / Math.Sqrt(2) : 1;
                                    double cv = v == 0 ? 1 / Math.Sqrt(2) : 1;
                                    sum += cu * cv * coefficient * _dctCos[x, u] * _dctCos[y, v];
                                }
                            }
                        }
                        int value = (int)Math.Round(sum / 4 + 128);
                        c.Samples[(y0 + y) * stride + x0 + x] = (byte)Mathf.Clamp(value, 0, 255);
                    }
                }
            }

            private Color[] ToPixels()
            {
                int maxH = 1;
                int maxV = 1;
                foreach (JpegComponent c in _components)
                {
                    maxH = Math.Max(maxH, c.H);
                    maxV = Math.Max(maxV, c.V);
                }
                Color[] pixels = new Color[_width * _height];
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        float yy = Sample(_components[0], x, y, maxH, maxV);
                        Color color;
                        if (_components.Length == 1)
                        {
                            color = new Color(yy / 255f, yy / 255f, yy / 255f, 1f);
                        }
                        else
                        {
                            float cb = Sample(_components[1], x, y, maxH, maxV) - 128f;
                            float cr = Sample(_components[2], x, y, maxH, maxV) - 128f;
                            color = new Color(
                                Mathf.Clamp01((yy + 1.402f * cr) / 255f),
                                Mathf.Clamp01((yy - 0.344136f * cb - 0.714136f * cr) / 255f),
                                Mathf.Clamp01((yy + 1.772f * cb) / 255f),
                                1f);
                        }
                        // JPEG rows run top to bottom; the texture's row 0 is the bottom one.
                        pixels[(_height - 1 - y) * _width + x] = color;
                    }
                }
                return pixels;
            }

            private static float Sample(JpegComponent c, int x, int y, int maxH, int maxV)
            {
                int sx = x * c.H / maxH;
                int sy = y * c.V / maxV;
                return c.Samples[sy * c.BlocksPerLine * 8 + sx];
            }

            private int ReadSymbol(HuffmanCode table)
            {
                int code = 0;
                for (int length = 1; length <= 16; length++)
                {
                    code = (code << 1) | ReadBit();
                    if (code <= table.MaxCode[length])
                    {
                        return table.Values[table.ValueOffset[length] + code];
                    }
                }
                throw new InvalidDataException("Bad Huffman code in JPEG data");
            }

            private int ReadBits(int count)
            {
                int value = 0;
                for (int i = 0; i < count; i++)
                {
                    value = (value << 1) | ReadBit();
                }
                return value;
            }

            private int ReadBit()
            {
                if (_bitCount == 0)
                {
                    if (_pos >= _data.Length)
                    {
                        throw new EndOfStreamException();
                    }
                    _bitBuffer = _data[_pos++];
                    if (_bitBuffer == 0xFF)
                    {
                        int next = _pos < _data.Length ? _data[_pos] : 0;
                        if (next == 0)
                        {
                            _pos++;
                        }
                        else
                        {
                            // A marker inside the entropy data: pad with ones as decoders do.
                            _pos--;
                            _bitBuffer = 0xFF;
                        }
                    }
                    _bitCount = 8;
                }
                _bitCount--;
                return (_bitBuffer >> _bitCount) & 1;
            }

            private static int Extend(int value, int size)
            {
                return value < (1 << (size - 1)) ? value - (1 << size) + 1 : value;
            }
        }
    }
}
