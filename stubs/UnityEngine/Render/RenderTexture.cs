// Stand-in for the Unity engine's RenderTexture, so the game's code runs here.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A texture cameras and blits draw into; it holds real pixels that ReadPixels can copy out.</summary>
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> _temporaryPool = new List<RenderTexture>();

        private int _depth;

        public RenderTexture(int width, int height, int depth)
        {
            ResizeBuffer(width, height);
            _depth = depth;
        }

        public static RenderTexture active { get; set; }

        public int depth { get { return _depth; } set { _depth = value; } }

        public void DiscardContents()
        {
            DiscardContents(true, true);
        }

        public void DiscardContents(bool discardColor, bool discardDepth)
        {
            if (discardColor)
            {
                m_Pixels = new Color[m_Width * m_Height];
            }
        }

        /// <summary>A render texture of the size from the pool of released ones, or a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            for (int i = 0; i < _temporaryPool.Count; i++)
            {
                RenderTexture candidate = _temporaryPool[i];
                if (candidate != null && candidate.m_Width == width && candidate.m_Height == height && candidate._depth == depthBuffer)
                {
                    _temporaryPool.RemoveAt(i);
                    return candidate;
                }
            }
            _temporaryPool.RemoveAll(t => t == null);
            RenderTexture created = new RenderTexture(width, height, depthBuffer);
            created.name = "TempBuffer";
            return created;
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !_temporaryPool.Contains(temp))
            {
                _temporaryPool.Add(temp);
            }
        }
    }
}
