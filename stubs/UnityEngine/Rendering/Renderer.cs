// Stand-in for UnityEngine.Renderer: materials, property block and lighting state kept; bounds from the mesh and transform.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        Material[] _instances;
        readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        internal override bool IsEnabled => enabled;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
        public bool isVisible => false;

        public Material[] sharedMaterials
        {
            get => (Material[])_shared.Clone();
            set { _shared = (Material[])value.Clone(); _instances = null; }
        }

        public Material sharedMaterial
        {
            get => _shared.Length > 0 ? _shared[0] : null;
            set
            {
                if (_shared.Length == 0) _shared = new Material[1];
                _shared[0] = value;
                _instances = null;
            }
        }

        // Like Unity, the first access gives this renderer its own copies of the shared materials.
        public Material[] materials
        {
            get
            {
                if (_instances == null)
                {
                    _instances = new Material[_shared.Length];
                    for (int i = 0; i < _shared.Length; i++)
                        if (_shared[i] != null) _instances[i] = new Material(_shared[i]) { name = _shared[i].name + " (Instance)" };
                    _shared = (Material[])_instances.Clone();
                }
                return (Material[])_instances.Clone();
            }
            set { sharedMaterials = value; _instances = (Material[])value.Clone(); }
        }

        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; _instances = (Material[])_shared.Clone(); }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            properties.Properties.CopyFrom(_block.Properties);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block.Clear();
            if (properties != null) _block.Properties.CopyFrom(properties.Properties);
        }

        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;

        // The world-space box around the mesh's local bounds.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return TransformBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(m.MultiplyPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(m.MultiplyPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return result;
        }
    }

    // Stand-in for UnityEngine.MeshRenderer.
    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    // Stand-in for UnityEngine.SkinnedMeshRenderer: bounds and BakeMesh from its shared mesh (no bones move here).
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        internal override Mesh BoundsMesh => sharedMesh;

        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh == null) mesh.Clear(); else mesh.CopyFrom(sharedMesh);
        }
    }

    // Stand-in for UnityEngine.MeshFilter: holds the mesh; `mesh` gives the filter its own copy first, as Unity does.
    public sealed class MeshFilter : Component
    {
        bool _owned;
        Mesh _mesh;

        public Mesh sharedMesh { get => _mesh; set { _mesh = value; _owned = false; } }

        public Mesh mesh
        {
            get
            {
                if (_mesh != null && !_owned)
                {
                    var copy = new Mesh { name = _mesh.name + " Instance" };
                    copy.CopyFrom(_mesh);
                    _mesh = copy;
                    _owned = true;
                }
                return _mesh;
            }
            set { _mesh = value; _owned = true; }
        }
    }
}
