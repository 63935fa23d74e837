// Stand-in for UnityEngine.JsonUtility: Unity's serializer rules (public or [SerializeField] fields of [Serializable]
// types, List<T> and T[]; no properties, no dictionaries; enums as numbers; UnityEngine.Object as {"instanceID":n}),
// with its own small JSON writer and reader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Objects written by reference, so that reading the id back finds them.
        static readonly Dictionary<int, WeakReference<Object>> _objects = new Dictionary<int, WeakReference<Object>>();

        #region rules

        static bool IsEngineObject(Type t) => typeof(Object).IsAssignableFrom(t);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializableValueType(Type t, bool allowCollections = true)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal)) return true;
            if (IsEngineObject(t)) return true;
            if (allowCollections && t.IsArray && t.GetArrayRank() == 1) return IsSerializableValueType(t.GetElementType(), false);
            if (allowCollections && IsList(t)) return IsSerializableValueType(t.GetGenericArguments()[0], false);
            return IsCustom(t);
        }

        // [Serializable] class or struct of the game or the engine (not the BCL's, such as Dictionary).
        static bool IsCustom(Type t)
        {
            if (t.IsAbstract || t.IsInterface || t.IsArray || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal))) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        // Serialized fields, base types first; the engine's own Object classes contribute none.
        static FieldInfo[] Fields(Type t)
        {
            lock (_fields)
            {
                if (_fields.TryGetValue(t, out FieldInfo[] cached)) return cached;
                var chain = new List<Type>();
                for (Type b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType)
                {
                    if (IsEngineObject(b) && b.Assembly == typeof(Object).Assembly) break;
                    chain.Insert(0, b);
                }
                var list = new List<FieldInfo>();
                foreach (Type b in chain)
                {
                    foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        if (!IsSerializableValueType(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                return _fields[t] = list.ToArray();
            }
        }

        static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        #endregion

        #region writing

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            var sb = new StringBuilder();
            Type t = obj.GetType();
            // the object passed in need not be [Serializable] itself (as in Unity); the custom types of its fields must
            if (IsEngineObject(t) || IsCustom(t) || (!t.IsPrimitive && !t.IsEnum && t != typeof(string) && !(t.Namespace ?? "").StartsWith("System"))) WriteObject(sb, obj, prettyPrint, 0);
            else sb.Append("{}");
            return sb.ToString();
        }

        static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (!pretty) return;
            sb.Append('\n').Append(' ', depth * 4);
        }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                object v = f.GetValue(obj);
                if (depth >= MaxDepth && (IsCustom(f.FieldType) && !f.FieldType.IsValueType)) continue;
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, v, f.FieldType, pretty, depth + 1);
            }
            if (!first) NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            if (t == typeof(string)) { WriteString(sb, (string)v ?? string.Empty); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t == typeof(float)) { WriteFloat(sb, (float)v, ((float)v).ToString("R", Inv)); return; }
            if (t == typeof(double)) { WriteFloat(sb, (double)v, ((double)v).ToString("R", Inv)); return; }
            if (t == typeof(char)) { sb.Append(((int)(char)v).ToString(Inv)); return; }
            if (t.IsEnum) { sb.Append(Convert.ToString(Convert.ChangeType(v, Enum.GetUnderlyingType(t)), Inv)); return; }
            if (t.IsPrimitive || t == typeof(decimal)) { sb.Append(Convert.ToString(v, Inv)); return; }
            if (IsEngineObject(t))
            {
                var o = v as Object;
                int id = 0;
                if (o != null)
                {
                    id = o.GetInstanceID();
                    lock (_objects) _objects[id] = new WeakReference<Object>(o);
                }
                sb.Append(pretty ? "{\"instanceID\": " : "{\"instanceID\":").Append(id.ToString(Inv)).Append('}');
                return;
            }
            if (t.IsArray || IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (v != null)
                {
                    foreach (object item in (IList)v)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        NewLine(sb, pretty, depth + 1);
                        WriteValue(sb, item, e, pretty, depth + 1);
                    }
                }
                if (!first) NewLine(sb, pretty, depth);
                sb.Append(']');
                return;
            }
            WriteObject(sb, v ?? NewInstance(t), pretty, depth);
        }

        static void WriteFloat(StringBuilder sb, double v, string text)
        {
            if (double.IsNaN(v)) sb.Append("NaN");
            else if (double.IsPositiveInfinity(v)) sb.Append("Infinity");
            else if (double.IsNegativeInfinity(v)) sb.Append("-Infinity");
            else sb.Append(text);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", Inv));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        #endregion

        #region reading

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (IsEngineObject(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return Fill(NewInstance(type), ParseRoot(json));
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            Fill(objectToOverwrite, ParseRoot(json));
        }

        static Dictionary<string, object> ParseRoot(string json)
        {
            var r = new Reader(json);
            object v = r.Value();
            r.End();
            if (!(v is Dictionary<string, object> d)) throw new ArgumentException("JSON must represent an object type.");
            return d;
        }

        // Sets the fields named in the JSON; the others keep their values. Returns obj (boxed structs included).
        static object Fill(object obj, Dictionary<string, object> data)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (!data.TryGetValue(f.Name, out object raw))
                {
                    bool found = false;
                    foreach (Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
                        if (data.TryGetValue(a.oldName, out raw)) { found = true; break; }
                    if (!found) continue;
                }
                f.SetValue(obj, Read(raw, f.FieldType, f.GetValue(obj)));
            }
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return obj;
        }

        static object Read(object raw, Type t, object current)
        {
            if (t == typeof(string)) return raw as string ?? (raw is Number n0 ? n0.Text : current);
            if (t == typeof(bool)) return raw is bool b ? b : raw is Number nb ? nb.Text != "0" : current;
            if (t.IsEnum || t.IsPrimitive || t == typeof(decimal))
            {
                if (!(raw is Number n)) return current;
                Type u = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                object value;
                if (u == typeof(float)) value = (float)n.AsDouble();
                else if (u == typeof(double)) value = n.AsDouble();
                else if (u == typeof(char)) value = (char)(long)n.AsDouble();
                else if (u == typeof(ulong)) value = ulong.TryParse(n.Text, NumberStyles.Integer, Inv, out ulong ul) ? ul : (ulong)n.AsDouble();
                else if (u == typeof(decimal)) value = (decimal)n.AsDouble();
                else value = System.Convert.ChangeType(long.TryParse(n.Text, NumberStyles.Integer, Inv, out long l) ? l : (long)n.AsDouble(), u, Inv);
                return t.IsEnum ? Enum.ToObject(t, value) : value;
            }
            if (IsEngineObject(t))
            {
                if (raw is Dictionary<string, object> r && r.TryGetValue("instanceID", out object idRaw) && idRaw is Number idn)
                {
                    int id = (int)idn.AsDouble();
                    Object o = null;
                    lock (_objects) if (_objects.TryGetValue(id, out WeakReference<Object> w)) w.TryGetTarget(out o);
                    return o != null && t.IsInstanceOfType(o) ? o : null;
                }
                return current;
            }
            if (t.IsArray || IsList(t))
            {
                if (!(raw is List<object> items)) return current;
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList result = t.IsArray ? Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    object v = Read(items[i], e, e.IsValueType ? Activator.CreateInstance(e) : null);
                    if (t.IsArray) result[i] = v; else result.Add(v);
                }
                return result;
            }
            if (!(raw is Dictionary<string, object> d)) return current;
            return Fill(current ?? NewInstance(t), d);
        }

        sealed class Number
        {
            public readonly string Text;
            public Number(string text) { Text = text; }
            public double AsDouble()
            {
                switch (Text)
                {
                    case "NaN": return double.NaN;
                    case "Infinity": return double.PositiveInfinity;
                    case "-Infinity": return double.NegativeInfinity;
                    default: return double.Parse(Text, NumberStyles.Float, Inv);
                }
            }
        }

        // JSON to Dictionary<string, object>, List<object>, string, Number, bool or null.
        sealed class Reader
        {
            readonly string _s;
            int _i;

            public Reader(string s) { _s = s; }

            void Skip() { while (_i < _s.Length && char.IsWhiteSpace(_s[_i])) _i++; }

            Exception Error(string what) => new ArgumentException($"JSON parse error: {what} at {_i}.");

            public void End()
            {
                Skip();
                if (_i < _s.Length) throw Error("unexpected text");
            }

            public object Value()
            {
                Skip();
                if (_i >= _s.Length) throw Error("unexpected end");
                char c = _s[_i];
                if (c == '{') return ObjectValue();
                if (c == '[') return ArrayValue();
                if (c == '"') return StringValue();
                if (Word("true")) return true;
                if (Word("false")) return false;
                if (Word("null")) return null;
                int start = _i;
                while (_i < _s.Length && (char.IsLetterOrDigit(_s[_i]) || _s[_i] == '-' || _s[_i] == '+' || _s[_i] == '.')) _i++;
                if (start == _i) throw Error("unexpected character '" + c + "'");
                return new Number(_s.Substring(start, _i - start));
            }

            bool Word(string w)
            {
                if (string.CompareOrdinal(_s, _i, w, 0, w.Length) != 0) return false;
                _i += w.Length;
                return true;
            }

            void Expect(char c)
            {
                Skip();
                if (_i >= _s.Length || _s[_i] != c) throw Error("expected '" + c + "'");
                _i++;
            }

            Dictionary<string, object> ObjectValue()
            {
                var d = new Dictionary<string, object>();
                Expect('{');
                Skip();
                if (_i < _s.Length && _s[_i] == '}') { _i++; return d; }
                while (true)
                {
                    Skip();
                    string key = StringValue();
                    Expect(':');
                    d[key] = Value();
                    Skip();
                    if (_i < _s.Length && _s[_i] == ',') { _i++; continue; }
                    Expect('}');
                    return d;
                }
            }

            List<object> ArrayValue()
            {
                var l = new List<object>();
                Expect('[');
                Skip();
                if (_i < _s.Length && _s[_i] == ']') { _i++; return l; }
                while (true)
                {
                    l.Add(Value());
                    Skip();
                    if (_i < _s.Length && _s[_i] == ',') { _i++; continue; }
                    Expect(']');
                    return l;
                }
            }

            string StringValue()
            {
                Expect('"');
                var sb = new StringBuilder();
                while (true)
                {
                    if (_i >= _s.Length) throw Error("unterminated string");
                    char c = _s[_i++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (_i >= _s.Length) throw Error("unterminated string");
                    char e = _s[_i++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (_i + 4 > _s.Length) throw Error("bad escape");
                            sb.Append((char)int.Parse(_s.Substring(_i, 4), NumberStyles.HexNumber, Inv));
                            _i += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
            }
        }

        #endregion
    }
}
