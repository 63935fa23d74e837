// Stand-in for UnityEngine.Material: shader, keywords and property values kept in a store; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        internal readonly PropertyStore Properties = new PropertyStore();
        readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            Properties.CopyFrom(source.Properties);
            _keywords.UnionWith(source._keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetFloat(string name, float value) => Properties.Set(name, value);
        public float GetFloat(string name) => Properties.Get<float>(name);
        public void SetInt(string name, int value) => Properties.Set(name, (float)value);
        public void SetColor(string name, Color value) => Properties.Set(name, value);
        public Color GetColor(string name) => Properties.Get<Color>(name);
        public void SetVector(string name, Vector4 value) => Properties.Set(name, value);
        public Vector4 GetVector(string name) => Properties.Get<Vector4>(name);
        public void SetTexture(string name, Texture value) => Properties.Set(name, value);
        public void SetTexture(int nameID, Texture value) => Properties.Set(nameID, value);
        public Texture GetTexture(string name) => Properties.Get<Texture>(name);
        public void SetMatrix(string name, Matrix4x4 value) => Properties.Set(name, value);
        public Matrix4x4 GetMatrix(string name) => Properties.Get<Matrix4x4>(name);
        public bool HasProperty(string name) => Properties.Has(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);

        public bool SetPass(int pass) => true;
    }
}
