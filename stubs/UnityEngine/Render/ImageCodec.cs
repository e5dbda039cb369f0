// Stand-in for the Unity engine's image encoding and decoding (PNG, JPEG), so the game's code runs here.
// Hands on to the served packages StbImageSharp (reading) and StbImageWriteSharp (writing).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>Writes and reads the PNG and JPEG files Texture2D.EncodeToPNG/EncodeToJPG/LoadImage deal in.</summary>
    internal static class ImageCodec
    {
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
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            hasAlpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            pixels = new Color[width * height];
            // Image rows run top to bottom; the texture's row 0 is the bottom one.
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }
            return true;
        }

        public static byte[] EncodePng(Texture texture)
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(ToRgba(texture), texture.m_Width, texture.m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeJpeg(Texture texture, int quality)
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(ToRgba(texture), texture.m_Width, texture.m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, Mathf.Clamp(quality, 1, 100));
            return stream.ToArray();
        }

        private static byte[] ToRgba(Texture texture)
        {
            int w = texture.m_Width;
            int h = texture.m_Height;
            byte[] rgba = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Color c = texture.m_Pixels[y * w + x];
                    int i = ((h - 1 - y) * w + x) * 4;
                    rgba[i] = ToByte(c.r);
                    rgba[i + 1] = ToByte(c.g);
                    rgba[i + 2] = ToByte(c.b);
                    rgba[i + 3] = ToByte(c.a);
                }
            }
            return rgba;
        }

        private static byte ToByte(float value)
        {
            return (byte)Mathf.Clamp(Mathf.RoundToInt(value * 255f), 0, 255);
        }
    }
}
