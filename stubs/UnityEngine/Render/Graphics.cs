// Stand-in for the Unity engine's Graphics, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>Copies between textures' pixel buffers; a material's shader is not run, BlitMultiTap averages its taps.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            BlitMultiTap(source, dest, null, Vector2.zero);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            BlitMultiTap(source, dest, mat, Vector2.zero);
        }

        /// <summary>Each destination pixel is the mean of the source at the offsets (in source texels) around it; a null destination is the screen.</summary>
        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets)
        {
            if (source == null || dest == null || offsets == null || offsets.Length == 0)
            {
                return;
            }
            int w = dest.width;
            int h = dest.height;
            Color[] result = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float u = (x + 0.5f) / w;
                    float v = (y + 0.5f) / h;
                    Color sum = Color.clear;
                    foreach (Vector2 offset in offsets)
                    {
                        sum += source.Sample(u + offset.x / source.width, v + offset.y / source.height);
                    }
                    result[y * w + x] = sum / offsets.Length;
                }
            }
            dest.m_Pixels = result;
        }
    }
}
