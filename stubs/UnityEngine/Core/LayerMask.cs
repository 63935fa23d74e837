// Stand-in for UnityEngine.LayerMask: a bit mask of layers, and the project's layer-name table.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int value) => new LayerMask { m_Mask = value };

        public static int NameToLayer(string layerName) => System.Array.IndexOf(s_names, layerName);
    }
}
