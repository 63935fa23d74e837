// Stand-in helper for UnityEngine.Object.Instantiate: clones a GameObject hierarchy (or a ScriptableObject) with
// each component's serialized fields, remapping references that point inside the original into the clone.
#pragma warning disable SYSLIB0050 // IsNotSerialized/IsSerializable read Unity's serialization rules
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            if (original is GameObject || original is Component)
            {
                GameObject src = original as GameObject ?? ((Component)original).gameObject;
                GameObject root;
                PlayerLoop.s_suspend++;
                try
                {
                    root = CloneTree(src, map);
                    root.name = src.name + "(Clone)";
                    foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                        if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                    Transform t = root.transform;
                    if (parent == null || worldPositionStays)
                    {
                        t.localPosition = src.transform.position;
                        t.localRotation = src.transform.rotation;
                        t.localScale = src.transform.lossyScale;
                    }
                    if (parent != null) t.SetParent(parent, worldPositionStays);
                    else PlayerLoop.MoveToScene(root, PlayerLoop.SceneForNewObject());
                    if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
                }
                finally { PlayerLoop.s_suspend--; }
                PlayerLoop.RefreshTree(root);
                return map[original];
            }
            Object copy = (Object)NewInstance(original.GetType());
            CopyFields(original, copy, map);
            copy.m_name = original.m_name + "(Clone)";
            if (copy is ScriptableObject so) PlayerLoop.WakeAsset(so);
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, (SceneManagement.SceneData)null, src.transform is RectTransform)
            {
                layer = src.layer, tag = src.tag, m_active = src.m_active, hideFlags = src.hideFlags
            };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocal(src.transform);
            foreach (Component c in src.m_components)
            {
                if (c is Transform) continue;
                var copy = (Component)NewInstance(c.GetType());
                go.Attach(copy);
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
            }
            foreach (Transform child in src.transform.m_children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        static object NewInstance(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly;

        // Serialized fields along the base chain; engine-declared types keep all their state (as Unity's native copy does).
        static FieldInfo[] SerializedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (IsEngine(t) || (!f.IsInitOnly && f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                }
            return s_fields[type] = list.ToArray();
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                if (Copyable(f.FieldType, IsEngine(f.DeclaringType))) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        static bool Copyable(Type t, bool engine)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType(), engine);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0], engine);
            if (engine && t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) || t.GetGenericTypeDefinition() == typeof(HashSet<>))) return true;
            if (t.IsAbstract || t.IsInterface || t.Assembly == typeof(object).Assembly) return false;
            return t.IsSerializable || engine || IsEngine(t);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in l) list.Add(CopyValue(item, map, depth));
                    return list;
                case IDictionary _:
                    return Activator.CreateInstance(value.GetType(), value);
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>)) return Activator.CreateInstance(type, value);
            if (type.IsValueType || depth > 10) return value;
            object copy = NewInstance(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
