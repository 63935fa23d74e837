using UnityEngine;

namespace TerrainDesigner
{
    /// <summary>
    /// Blurs a map in place: the map is downsampled, filtered by separable three-tap passes, and sampled back up.
    /// </summary>
    public static class TerrainBlur
    {
        public enum BlurMode
        {
            Gaussian,
            Box,
            Min,
            Max
        }

        private static Material _blurMaterial;

        public static Material BlurMaterial
        {
            get
            {
                if (_blurMaterial == null)
                {
                    _blurMaterial = new Material(Shader.Find("Hidden/TerrainBlur"));
                }

                return _blurMaterial;
            }
        }

        /// <param name="blurAmount">distance of the outer taps, in texels of the downsampled map</param>
        /// <param name="downsample">the map is halved this many times before blurring</param>
        public static void BlurMap(RenderTexture target, int iterations, float blurAmount, int downsample, BlurMode mode)
        {
            int width = Mathf.Max(1, target.width >> downsample);
            int height = Mathf.Max(1, target.height >> downsample);
            Texture2D map = new Texture2D(width, height, TextureFormat.RGBAFloat, false);

            using (var small = new RenderTextureScope(width, height, 0, RenderTextureFormat.ARGBFloat))
            {
                Graphics.Blit(target, small);
                var active = RenderTexture.active;
                RenderTexture.active = small;
                map.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                RenderTexture.active = active;
            }

            Color[] pixels = map.GetPixels();
            Color[] buffer = new Color[pixels.Length];
            int offset = Mathf.Max(1, Mathf.RoundToInt(blurAmount));
            for (int i = 0; i < iterations; i++)
            {
                Pass(pixels, buffer, width, height, offset, 0, mode);
                Pass(buffer, pixels, width, height, 0, offset, mode);
            }

            map.SetPixels(pixels);
            map.Apply();
            Graphics.Blit(map, target);
            TerrainBuilderModifier.SmartDestroy(map);
        }

        private static void Pass(Color[] source, Color[] result, int width, int height, int offsetX, int offsetY, BlurMode mode)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color a = source[Mathf.Clamp(y - offsetY, 0, height - 1) * width + Mathf.Clamp(x - offsetX, 0, width - 1)];
                    Color b = source[y * width + x];
                    Color c = source[Mathf.Clamp(y + offsetY, 0, height - 1) * width + Mathf.Clamp(x + offsetX, 0, width - 1)];

                    switch (mode)
                    {
                        case BlurMode.Box:
                            result[y * width + x] = (a + b + c) / 3f;
                            break;
                        case BlurMode.Min:
                            result[y * width + x] = new Color(Mathf.Min(a.r, Mathf.Min(b.r, c.r)), Mathf.Min(a.g, Mathf.Min(b.g, c.g)), Mathf.Min(a.b, Mathf.Min(b.b, c.b)), Mathf.Min(a.a, Mathf.Min(b.a, c.a)));
                            break;
                        case BlurMode.Max:
                            result[y * width + x] = new Color(Mathf.Max(a.r, Mathf.Max(b.r, c.r)), Mathf.Max(a.g, Mathf.Max(b.g, c.g)), Mathf.Max(a.b, Mathf.Max(b.b, c.b)), Mathf.Max(a.a, Mathf.Max(b.a, c.a)));
                            break;
                        default:
                            result[y * width + x] = a * 0.25f + b * 0.5f + c * 0.25f;
                            break;
                    }
                }
            }
        }
    }
}
