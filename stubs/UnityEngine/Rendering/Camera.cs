// Stand-in for UnityEngine.Camera: projection state and real screen/viewport/world conversions; rendering does nothing.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float? _aspect;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public int cullingMask { get; set; } = -1;

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // Width over height of the target, unless set.
        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }

        // The first enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }

        // Half extents of the view at distance 1 (perspective) or in world units (orthographic).
        Vector2 HalfExtents()
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 e = HalfExtents();
            float d = orthographic ? 1f : local.z;
            return new Vector3(local.x / (d * e.x) * 0.5f + 0.5f, local.y / (d * e.y) * 0.5f + 0.5f, local.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector2 e = HalfExtents();
            float x = (position.x * 2f - 1f) * e.x, y = (position.y * 2f - 1f) * e.y;
            Quaternion r = transform.rotation;
            if (orthographic)
                return new Ray(transform.position + r * new Vector3(x, y, nearClipPlane), r * Vector3.forward);
            Vector3 dir = r * new Vector3(x, y, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
            => ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
    }
}
