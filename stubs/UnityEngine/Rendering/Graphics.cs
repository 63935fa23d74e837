// Stand-in for UnityEngine.Graphics: Blit copies and resamples pixels (shaders do not run); drawing calls do nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null, -1);
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, mat, -1);
        public static void Blit(Texture source, Material mat) => Blit(source, RenderTexture.active, mat, -1);

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
            if (dest == null || source == null || source.Pixels == null || source == dest) return;
            var target = dest.Pixels;
            int w = dest.width, h = dest.height;
            bool same = source.width == w && source.height == h;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    target[y * w + x] = same ? source.Pixels[y * w + x] : source.Sample((x + 0.5f) / w, (y + 0.5f) / h);
        }

        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
    }
}
