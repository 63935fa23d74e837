// Stand-in for UnityEngine.Texture: size, sampling state, and a pixel buffer its subclasses fill (bottom row first).
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public float mipMapBias { get; set; }

        // The pixels that Graphics.Blit and ReadPixels read; null when the texture holds none.
        internal virtual Color[] Pixels => null;

        internal Color Texel(int x, int y)
        {
            var p = Pixels;
            if (p == null || width <= 0 || height <= 0) return new Color(0, 0, 0, 0);
            x = Wrap(x, width); y = Wrap(y, height);
            return p[y * width + x];
        }

        int Wrap(int i, int n)
        {
            if (wrapMode == TextureWrapMode.Clamp) return i < 0 ? 0 : i >= n ? n - 1 : i;
            i %= n;
            return i < 0 ? i + n : i;
        }

        // Bilinear sample at normalized (u, v), texel centres at (i + 0.5) / size.
        internal Color Sample(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)System.MathF.Floor(x), y0 = (int)System.MathF.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(Texel(x0, y0), Texel(x0 + 1, y0), fx);
            Color b = Color.Lerp(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }
    }
}
