// Stand-in for UnityEngine.MaterialPropertyBlock: per-renderer property values kept in a store.
namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore Properties = new PropertyStore();

        public void Clear() => Properties.Clear();
        public void SetFloat(string name, float value) => Properties.Set(name, value);
        public float GetFloat(string name) => Properties.Get<float>(name);
        public void SetColor(string name, Color value) => Properties.Set(name, value);
        public Color GetColor(string name) => Properties.Get<Color>(name);
        public void SetVector(string name, Vector4 value) => Properties.Set(name, value);
        public Vector4 GetVector(string name) => Properties.Get<Vector4>(name);
        public void SetTexture(string name, Texture value) => Properties.Set(name, value);
        public void SetTexture(int nameID, Texture value) => Properties.Set(nameID, value);
        public Texture GetTexture(string name) => Properties.Get<Texture>(name);
        public void SetMatrix(string name, Matrix4x4 value) => Properties.Set(name, value);
    }
}
