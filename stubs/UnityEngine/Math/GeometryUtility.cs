// Stand-in for UnityEngine.GeometryUtility: the camera's six frustum planes (left, right, bottom, top, near, far), normals inward.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Quaternion q = camera.transform.rotation;
            Vector3 o = camera.transform.position;
            float n = camera.nearClipPlane, f = camera.farClipPlane;
            Plane P(Vector3 normal, Vector3 point) => new Plane(q * normal, o + q * point);
            if (camera.orthographic)
            {
                float h = camera.orthographicSize, w = h * camera.aspect;
                return new[]
                {
                    P(Vector3.right, new Vector3(-w, 0, 0)), P(Vector3.left, new Vector3(w, 0, 0)),
                    P(Vector3.up, new Vector3(0, -h, 0)), P(Vector3.down, new Vector3(0, h, 0)),
                    P(Vector3.forward, new Vector3(0, 0, n)), P(Vector3.back, new Vector3(0, 0, f)),
                };
            }
            float tv = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), th = tv * camera.aspect;
            return new[]
            {
                P(new Vector3(1, 0, th), Vector3.zero), P(new Vector3(-1, 0, th), Vector3.zero),
                P(new Vector3(0, 1, tv), Vector3.zero), P(new Vector3(0, -1, tv), Vector3.zero),
                P(Vector3.forward, new Vector3(0, 0, n)), P(Vector3.back, new Vector3(0, 0, f)),
            };
        }
    }
}
