// Stand-in for UnityEngine.Mesh: real vertex, index and attribute arrays, normals, bounds and CombineMeshes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = Array.Empty<Vector3>();
        Vector3[] _normals = Array.Empty<Vector3>();
        Vector4[] _tangents = Array.Empty<Vector4>();
        Vector2[] _uv = Array.Empty<Vector2>(), _uv2 = Array.Empty<Vector2>(), _uv3 = Array.Empty<Vector2>(), _uv4 = Array.Empty<Vector2>();
        Color[] _colors = Array.Empty<Color>();
        readonly List<int[]> _subMeshes = new List<int[]> { Array.Empty<int>() };

        internal Vector3[] VertexArray => _vertices;
        internal List<int[]> SubMeshArrays => _subMeshes;

        static T[] Copy<T>(T[] a) => a == null ? Array.Empty<T>() : (T[])a.Clone();

        public Vector3[] vertices { get => Copy(_vertices); set => _vertices = Copy(value); }
        public Vector3[] normals { get => Copy(_normals); set => _normals = Copy(value); }
        public Vector4[] tangents { get => Copy(_tangents); set => _tangents = Copy(value); }
        public Vector2[] uv { get => Copy(_uv); set => _uv = Copy(value); }
        public Vector2[] uv2 { get => Copy(_uv2); set => _uv2 = Copy(value); }
        public Vector2[] uv3 { get => Copy(_uv3); set => _uv3 = Copy(value); }
        public Vector2[] uv4 { get => Copy(_uv4); set => _uv4 = Copy(value); }
        public Color[] colors { get => Copy(_colors); set => _colors = Copy(value); }
        public Color32[] colors32 { get => Array.ConvertAll(_colors, c => (Color32)c); set => _colors = value == null ? Array.Empty<Color>() : Array.ConvertAll(value, c => (Color)c); }
        public int vertexCount => _vertices.Length;
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count < value) _subMeshes.Add(Array.Empty<int>());
                if (value >= 1 && _subMeshes.Count > value) _subMeshes.RemoveRange(value, _subMeshes.Count - value);
            }
        }

        // All submeshes' indices in order; setting it leaves one submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in _subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                _subMeshes.Clear();
                _subMeshes.Add(Copy(value));
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh) => Copy(_subMeshes[submesh]);
        public int[] GetIndices(int submesh) => GetTriangles(submesh);

        public void SetTriangles(int[] triangles, int submesh)
        {
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            _subMeshes[submesh] = Copy(triangles);
        }

        public void Clear() => Clear(false);

        public void Clear(bool keepVertexLayout)
        {
            _vertices = Array.Empty<Vector3>();
            _normals = Array.Empty<Vector3>();
            _tangents = Array.Empty<Vector4>();
            _uv = _uv2 = _uv3 = _uv4 = Array.Empty<Vector2>();
            _colors = Array.Empty<Color>();
            _subMeshes.Clear();
            _subMeshes.Add(Array.Empty<int>());
            bounds = default;
        }

        // Each vertex normal is the normalized sum of the (area-weighted) face normals of its triangles.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (var s in _subMeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 a = _vertices[s[i]], b = _vertices[s[i + 1]], c = _vertices[s[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a);
                    n[s[i]] += face; n[s[i + 1]] += face; n[s[i + 2]] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        internal void CopyFrom(Mesh m)
        {
            _vertices = m._vertices; _normals = m._normals; _tangents = m._tangents; _colors = m._colors;
            _uv = m._uv; _uv2 = m._uv2; _uv3 = m._uv3; _uv4 = m._uv4;
            _subMeshes.Clear();
            _subMeshes.AddRange(m._subMeshes);
            bounds = m.bounds;
        }

        public void Optimize() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) => CombineMeshes(combine, mergeSubMeshes, useMatrices, false);

        // Appends every instance's submesh, its vertices moved by the instance's matrix; attributes that some parts lack are zero-filled.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            var parts = Array.FindAll(combine, c => c.mesh != null);
            bool Any(Func<Mesh, int> len) => Array.Exists(parts, c => len(c.mesh) > 0);
            bool hasN = Any(m => m._normals.Length), hasT = Any(m => m._tangents.Length), hasC = Any(m => m._colors.Length);
            bool h1 = Any(m => m._uv.Length), h2 = Any(m => m._uv2.Length), h3 = Any(m => m._uv3.Length), h4 = Any(m => m._uv4.Length);
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<Vector4>(); var col = new List<Color>();
            var u1 = new List<Vector2>(); var u2 = new List<Vector2>(); var u3 = new List<Vector2>(); var u4 = new List<Vector2>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            foreach (var part in parts)
            {
                Mesh m = part.mesh;
                Matrix4x4 mat = useMatrices ? part.transform : Matrix4x4.identity;
                int offset = v.Count, count = m._vertices.Length;
                for (int i = 0; i < count; i++)
                {
                    v.Add(mat.MultiplyPoint(m._vertices[i]));
                    if (hasN) n.Add(i < m._normals.Length ? mat.MultiplyVector(m._normals[i]).normalized : Vector3.zero);
                    if (hasT)
                    {
                        Vector4 tan = i < m._tangents.Length ? m._tangents[i] : Vector4.zero;
                        Vector3 d = mat.MultiplyVector(new Vector3(tan.x, tan.y, tan.z)).normalized;
                        t.Add(new Vector4(d.x, d.y, d.z, tan.w));
                    }
                    if (hasC) col.Add(i < m._colors.Length ? m._colors[i] : Color.white);
                    if (h1) u1.Add(i < m._uv.Length ? m._uv[i] : Vector2.zero);
                    if (h2)
                    {
                        Vector2 l = i < m._uv2.Length ? m._uv2[i] : Vector2.zero;
                        Vector4 so = part.lightmapScaleOffset;
                        u2.Add(hasLightmapData ? new Vector2(l.x * so.x + so.z, l.y * so.y + so.w) : l);
                    }
                    if (h3) u3.Add(i < m._uv3.Length ? m._uv3[i] : Vector2.zero);
                    if (h4) u4.Add(i < m._uv4.Length ? m._uv4[i] : Vector2.zero);
                }
                int[] src = part.subMeshIndex < m._subMeshes.Count ? m._subMeshes[part.subMeshIndex] : Array.Empty<int>();
                var idx = new int[src.Length];
                for (int i = 0; i < src.Length; i++) idx[i] = src[i] + offset;
                if (mergeSubMeshes) merged.AddRange(idx); else subs.Add(idx);
            }
            if (mergeSubMeshes) subs.Add(merged.ToArray());
            if (subs.Count == 0) subs.Add(Array.Empty<int>());
            _vertices = v.ToArray(); _normals = n.ToArray(); _tangents = t.ToArray(); _colors = col.ToArray();
            _uv = u1.ToArray(); _uv2 = u2.ToArray(); _uv3 = u3.ToArray(); _uv4 = u4.ToArray();
            _subMeshes.Clear();
            _subMeshes.AddRange(subs);
            RecalculateBounds();
        }
    }

    // Stand-in for UnityEngine.CombineInstance: one part of Mesh.CombineMeshes.
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
        public Vector4 lightmapScaleOffset { get; set; }
    }
}
