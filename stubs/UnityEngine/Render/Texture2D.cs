// Stand-in for the Unity engine's Texture2D, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>A texture with a real pixel buffer: pixels can be set, read, copied from the active render texture and written as PNG or JPEG.</summary>
    public class Texture2D : Texture
    {
        private TextureFormat _format;

        /// <summary>A blank 1x1 texture, the placeholder for missing art.</summary>
        public Texture2D()
            : this(1, 1)
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            ResizeBuffer(width, height);
            _format = format;
        }

        public TextureFormat format { get { return _format; } }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return Color.clear;
            }
            // Coordinates outside wrap around, as with the engine's default repeat mode.
            x = ((x % m_Width) + m_Width) % m_Width;
            y = ((y % m_Height) + m_Height) % m_Height;
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            WriteTexel(x, y, color);
        }

        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            Color[] result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(m_Pixels, (y + row) * m_Width + x, result, row * blockWidth, blockWidth);
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, m_Width, m_Height, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int row = 0; row < blockHeight; row++)
            {
                for (int col = 0; col < blockWidth; col++)
                {
                    WriteTexel(x + col, y + row, colors[row * blockWidth + col]);
                }
            }
        }

        /// <summary>Uploads the pixels to the graphics card in the engine; here the buffer is already what is drawn.</summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>Copies a block of the active render texture (black when none is active) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture from = RenderTexture.active;
            int x0 = Mathf.RoundToInt(source.x);
            int y0 = Mathf.RoundToInt(source.y);
            int w = Mathf.RoundToInt(source.width);
            int h = Mathf.RoundToInt(source.height);
            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    Color c = from != null ? from.ReadTexel(x0 + col, y0 + row) : Color.black;
                    WriteTexel(destX + col, destY + row, c);
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            return ImageCodec.EncodePng(this);
        }

        public byte[] EncodeToJPG()
        {
            return EncodeToJPG(75);
        }

        public byte[] EncodeToJPG(int quality)
        {
            return ImageCodec.EncodeJpeg(this, quality);
        }

        /// <summary>Reads a PNG or JPEG file's bytes into this texture, taking its size; false when the data is no such image.</summary>
        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w;
            int h;
            Color[] pixels;
            bool hasAlpha;
            if (!ImageCodec.Decode(data, out w, out h, out pixels, out hasAlpha))
            {
                return false;
            }
            ResizeBuffer(w, h);
            _format = hasAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            m_Pixels = pixels;
            return true;
        }

        /// <summary>Stores as the format does: 8 bits a channel, alpha 1 where the format has none.</summary>
        internal override void WriteTexel(int x, int y, Color color)
        {
            Color stored = new Color(Quantize(color.r), Quantize(color.g), Quantize(color.b), Quantize(color.a));
            if (_format == TextureFormat.RGB24 || _format == TextureFormat.RGB565)
            {
                stored.a = 1f;
            }
            base.WriteTexel(x, y, stored);
        }

        private static float Quantize(float value)
        {
            return (float)Math.Round(Mathf.Clamp01(value) * 255f) / 255f;
        }

        private void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
            {
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + ", " + y + ", " + blockWidth + ", " + blockHeight + ")");
            }
        }
    }
}
