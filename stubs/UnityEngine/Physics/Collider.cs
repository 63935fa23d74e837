// Stand-in for UnityEngine.Collider: a shape that rays can hit; the base class has none.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal override bool IsEnabled => enabled;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!RaycastShape(ray, maxDistance, ref hitInfo)) return false;
            hitInfo.collider = this;
            return true;
        }

        internal virtual bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit) => false;
    }

    // Stand-in for UnityEngine.MeshCollider: rays hit the front faces of its mesh's triangles (Möller–Trumbore).
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds => sharedMesh == null ? base.bounds : Renderer.TransformBounds(sharedMesh.bounds, transform.localToWorldMatrix);

        internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit)
        {
            if (sharedMesh == null) return false;
            Matrix4x4 toLocal = transform.worldToLocalMatrix, toWorld = transform.localToWorldMatrix;
            // A local-space ray whose parameter is still the world distance.
            Vector3 o = toLocal.MultiplyPoint(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            Vector3[] v = sharedMesh.VertexArray;
            float best = maxDistance;
            bool found = false;
            int triBase = 0;
            foreach (int[] tris in sharedMesh.SubMeshArrays)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                    Vector3 p = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, p);
                    if (det <= 1e-12f) continue; // parallel or back face
                    Vector3 s = o - a;
                    float u = Vector3.Dot(s, p) / det;
                    if (u < 0f || u > 1f) continue;
                    Vector3 q = Vector3.Cross(s, e1);
                    float w = Vector3.Dot(d, q) / det;
                    if (w < 0f || u + w > 1f) continue;
                    float t = Vector3.Dot(e2, q) / det;
                    if (t < 0f || t > best) continue;
                    best = t;
                    found = true;
                    hit.distance = t;
                    hit.point = ray.GetPoint(t);
                    hit.normal = Vector3.Cross(toWorld.MultiplyVector(e1), toWorld.MultiplyVector(e2)).normalized;
                    hit.barycentricCoordinate = new Vector3(1f - u - w, u, w);
                    hit.triangleIndex = triBase + i / 3;
                }
                triBase += tris.Length / 3;
            }
            return found;
        }
    }

    // Stand-in for UnityEngine.TerrainCollider: rays hit the height field of its terrain data, placed at its transform.
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }

        public override Bounds bounds => terrainData == null ? base.bounds : new Bounds(transform.position + terrainData.size * 0.5f, terrainData.size);

        internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit)
        {
            if (terrainData == null || terrainData.heightmapResolution < 2) return false;
            Vector3 pos = transform.position, size = terrainData.size;
            // Clip the ray to the terrain's box.
            float t0 = 0f, t1 = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis], d = ray.direction[axis], lo = pos[axis], hi = pos[axis] + size[axis];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float a = (lo - o) / d, b = (hi - o) / d;
                if (a > b) (a, b) = (b, a);
                t0 = Mathf.Max(t0, a);
                t1 = Mathf.Min(t1, b);
                if (t0 > t1) return false;
            }
            float Above(float t)
            {
                Vector3 p = ray.GetPoint(t);
                return p.y - pos.y - terrainData.GetInterpolatedHeight((p.x - pos.x) / size.x, (p.z - pos.z) / size.z);
            }
            if (Above(t0) < 0f) return false; // starts under the ground
            // Steps of half a height sample across the ground; a vertical ray needs one step.
            Vector3 scale = terrainData.heightmapScale;
            float across = new Vector2(ray.direction.x, ray.direction.z).magnitude;
            float step = across < 1e-6f ? t1 - t0 : Mathf.Max(0.5f * Mathf.Min(scale.x, scale.z) / across, 1e-4f);
            float prev = t0;
            for (float t = t0; t < t1;)
            {
                t = Mathf.Min(t + step, t1);
                float above = Above(t);
                if (above <= 0f)
                {
                    float lo = prev, hi = t;
                    for (int i = 0; i < 24; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (Above(mid) > 0f) lo = mid; else hi = mid;
                    }
                    Vector3 p = ray.GetPoint(hi);
                    hit.distance = hi;
                    hit.point = p;
                    hit.normal = terrainData.GetInterpolatedNormal((p.x - pos.x) / size.x, (p.z - pos.z) / size.z);
                    return true;
                }
                prev = t;
            }
            return false;
        }
    }
}
