// Stand-ins for UnityEngine's terrain vegetation types: TreeInstance, TreePrototype, DetailPrototype, DetailRenderMode.
namespace UnityEngine
{
    public enum DetailRenderMode { GrassBillboard = 0, VertexLit = 1, Grass = 2 }

    public struct TreeInstance
    {
        public Vector3 position;
        public float widthScale;
        public float heightScale;
        public float rotation;
        public Color32 color;
        public Color32 lightmapColor;
        public int prototypeIndex;
    }

    public sealed class TreePrototype
    {
        public GameObject prefab { get; set; }
        public float bendFactor { get; set; }
    }

    public sealed class DetailPrototype
    {
        public GameObject prototype { get; set; }
        public Texture2D prototypeTexture { get; set; }
        public float minWidth { get; set; } = 1f;
        public float maxWidth { get; set; } = 2f;
        public float minHeight { get; set; } = 1f;
        public float maxHeight { get; set; } = 2f;
        public float noiseSpread { get; set; } = 0.1f;
        public float bendFactor { get; set; } = 0.1f;
        public Color healthyColor { get; set; } = new Color(0.2627f, 0.9764f, 0.1647f, 1f);
        public Color dryColor { get; set; } = new Color(0.8039f, 0.7372f, 0.1019f, 1f);
        public DetailRenderMode renderMode { get; set; } = DetailRenderMode.Grass;
        public bool usePrototypeMesh { get; set; }
    }
}
