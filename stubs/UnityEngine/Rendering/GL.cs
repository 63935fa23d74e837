// Stand-in for UnityEngine.GL: immediate-mode drawing does nothing; Clear clears RenderTexture.active's pixels.
namespace UnityEngine
{
    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int QUADS = 7;
        public const int LINES = 1;

        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
        public static void MultiTexCoord2(int unit, float x, float y) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null) System.Array.Fill(RenderTexture.active.Pixels, backgroundColor);
        }
    }
}
