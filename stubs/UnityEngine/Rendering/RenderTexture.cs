// Stand-in for UnityEngine.RenderTexture: keeps a Color buffer that Graphics.Blit writes and Texture2D.ReadPixels reads.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        Color[] _pixels;
        bool _created;
        static readonly List<RenderTexture> _pool = new List<RenderTexture>();

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        internal override Color[] Pixels
        {
            get
            {
                if (_pixels == null || _pixels.Length != width * height) _pixels = new Color[width * height];
                return _pixels;
            }
        }

        public bool Create() => _created = true;
        public void Release() { _created = false; _pixels = null; }
        public bool IsCreated() => _created;
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => GetTemporary(width, height, depthBuffer, format, readWrite, 1);

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            int i = _pool.FindIndex(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format && t.antiAliasing == antiAliasing);
            if (i >= 0)
            {
                var found = _pool[i];
                _pool.RemoveAt(i);
                return found;
            }
            return new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !_pool.Contains(temp)) _pool.Add(temp);
        }
    }
}
