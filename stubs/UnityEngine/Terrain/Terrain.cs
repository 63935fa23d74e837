// Stand-in for UnityEngine.Terrain: draw settings kept; heights are sampled for real from its TerrainData.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public enum MaterialType { BuiltInStandard = 0, BuiltInLegacyDiffuse = 1, BuiltInLegacySpecular = 2, Custom = 3 }

        MaterialPropertyBlock _splatBlock;

        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
        public MaterialType materialType { get; set; }
        public float heightmapPixelError { get; set; } = 5f;
        public float detailObjectDistance { get; set; } = 80f;
        public float treeDistance { get; set; } = 5000f;
        public float treeBillboardDistance { get; set; } = 50f;
        public float treeLODBiasMultiplier { get; set; } = 1f;
        public int treeMaximumFullLODCount { get; set; } = 50;

        // The last enabled terrain.
        public static Terrain activeTerrain
        {
            get
            {
                Terrain last = null;
                foreach (var t in FindObjectsOfType<Terrain>())
                    if (t.isActiveAndEnabled) last = t;
                return last;
            }
        }

        // Height of the ground under a world position, relative to the terrain's own height.
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 local = worldPosition - transform.position, size = terrainData.size;
            return terrainData.GetInterpolatedHeight(Mathf.Clamp01(local.x / size.x), Mathf.Clamp01(local.z / size.z));
        }

        public void SetSplatMaterialPropertyBlock(MaterialPropertyBlock properties)
        {
            _splatBlock = new MaterialPropertyBlock();
            _splatBlock.Properties.CopyFrom(properties.Properties);
        }
    }
}
