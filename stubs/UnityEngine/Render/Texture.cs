// Stand-in for the Unity engine's Texture, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>Base of the textures: a size and a buffer of pixels, row 0 at the bottom as in the engine.</summary>
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        internal Color[] m_Pixels = new Color[0];

        public Texture()
        {
        }

        public virtual int width
        {
            get { return m_Width; }
            set { ResizeBuffer(value, m_Height); }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { ResizeBuffer(m_Width, value); }
        }

        internal void ResizeBuffer(int newWidth, int newHeight)
        {
            if (newWidth < 0 || newHeight < 0)
            {
                throw new ArgumentException("Texture size must not be negative.");
            }
            m_Width = newWidth;
            m_Height = newHeight;
            m_Pixels = new Color[newWidth * newHeight];
        }

        /// <summary>Pixel at (x, y), coordinates clamped to the edge.</summary>
        internal Color ReadTexel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return Color.clear;
            }
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        /// <summary>Pixel at normalized (u, v) of the whole texture, nearest texel.</summary>
        internal Color Sample(float u, float v)
        {
            return ReadTexel(Mathf.FloorToInt(u * m_Width), Mathf.FloorToInt(v * m_Height));
        }

        internal virtual void WriteTexel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                return;
            }
            m_Pixels[y * m_Width + x] = color;
        }

        internal protected override Object CloneObject()
        {
            Texture copy = (Texture)base.CloneObject();
            copy.m_Pixels = (Color[])m_Pixels.Clone();
            return copy;
        }
    }
}
