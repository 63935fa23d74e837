// Stand-in for UnityEngine.Shader: a named handle, stable property ids, and global properties kept in a store.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        internal static readonly PropertyStore Globals = new PropertyStore();

        public static Shader Find(string name)
        {
            if (!_shaders.TryGetValue(name, out var shader)) _shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }

        public static void SetGlobalFloat(string name, float value) => Globals.Set(name, value);
        public static void SetGlobalInt(string name, int value) => Globals.Set(name, (float)value);
        public static void SetGlobalColor(string name, Color value) => Globals.Set(name, value);
        public static void SetGlobalVector(string name, Vector4 value) => Globals.Set(name, value);
        public static void SetGlobalTexture(string name, Texture value) => Globals.Set(name, value);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => Globals.Set(name, value);
        public static float GetGlobalFloat(string name) => Globals.Get<float>(name);
        public static Color GetGlobalColor(string name) => Globals.Get<Color>(name);
        public static Vector4 GetGlobalVector(string name) => Globals.Get<Vector4>(name);
        public static Texture GetGlobalTexture(string name) => Globals.Get<Texture>(name);
    }

    // Shader property values by id, shared by Material, MaterialPropertyBlock and Shader globals.
    internal sealed class PropertyStore
    {
        readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public void Set(string name, object value) => _values[Shader.PropertyToID(name)] = value;
        public void Set(int id, object value) => _values[id] = value;
        public T Get<T>(string name) => Get<T>(Shader.PropertyToID(name));
        public T Get<T>(int id) => _values.TryGetValue(id, out var v) && v is T t ? t : default;
        public bool Has(int id) => _values.ContainsKey(id);
        public void Clear() => _values.Clear();
        public void CopyFrom(PropertyStore other)
        {
            foreach (var pair in other._values) _values[pair.Key] = pair.Value;
        }
    }
}
