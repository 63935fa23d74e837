// What a designer does in Unity's Inspector (the `inspector` input line): sets or reads a serialized field of a component on a named
// object (or of a data asset of the start), or runs the component's [ContextMenu] item (or a field's [ContextMenuItem]) by the item's text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Example
{
    public static class Inspector
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>words: object (or data asset) name, component (or asset type), field (its name or its label; "_target._root" for a field of a field) or menu item
        /// (or public method), and the field's new value or the method's arguments. A field without a value is read.</summary>
        public static void Run(List<string> words)
        {
            List<GameObject> named = InputLines.Objects(false).FindAll(go => go.name == words[0]); // "<name> <n>": the n-th of a repeated name
            if (int.TryParse(words[1], out int n))
                words.RemoveAt(1);
            else
                n = 1;
            GameObject target = n >= 1 && n <= named.Count ? named[n - 1] : null;
            UnityEngine.Object component = (target == null ? null
                : Array.Find(target.GetComponents<Component>(), c => c.GetType().Name == words[1])) ?? Asset(words[0], words[1]);
            if (component == null)
            {
                System.Console.WriteLine("inspector: no " + words[1] + " on an object named " + words[0]);
                return;
            }
            object owner = component;
            string[] names = words[2].Split('.');
            FieldInfo field = Field(component.GetType(), names[0]);
            List<KeyValuePair<object, FieldInfo>> chain = new List<KeyValuePair<object, FieldInfo>>(); // the outer fields, to store a struct back
            for (int i = 1; field != null && i < names.Length; i++)
            {
                chain.Add(new KeyValuePair<object, FieldInfo>(owner, field));
                field = Field((owner = field.GetValue(owner)).GetType(), names[i]);
            }
            PropertyInfo property = component is Transform ? typeof(Transform).GetProperty(words[2]) : null; // the Transform's "position"
            if (field != null || property != null)
            {
                if (words.Count > 3)
                {
                    if (field != null)
                    {
                        field.SetValue(owner, Value(field.FieldType, words[3]));
                        for (int i = chain.Count - 1; i >= 0; i--)
                            chain[i].Value.SetValue(chain[i].Key, i == chain.Count - 1 ? owner : chain[i + 1].Key);
                    }
                    else
                        property.SetValue(component, Value(property.PropertyType, words[3]));
                    Validate(component);
                }
                System.Console.WriteLine("inspector: " + words[0] + " " + words[1] + "." + words[2] + " = " + Show(field != null ? field.GetValue(owner) : property.GetValue(component)));
                return;
            }
            MethodInfo item = MenuItem(component.GetType(), words[2], words.Count - 3);
            if (item == null)
                System.Console.WriteLine("inspector: " + words[1] + " has no field or menu item " + words[2]);
            else
                Invoke(component, item, words.GetRange(3, words.Count - 3));
        }

        /// <summary>What the Editor calls when a value changes in the Inspector, when a component is added and when a scene opens.</summary>
        public static void Validate(UnityEngine.Object component)
        {
            Invoke(component, component.GetType().GetMethod("OnValidate", Members, null, Type.EmptyTypes, null), null);
        }

        /// <summary>A data asset of the start (CampaignAssets) by its name and type, as the Project window holds it.</summary>
        static UnityEngine.Object Asset(string name, string type)
        {
            foreach (FieldInfo field in typeof(CampaignAssets).GetFields(BindingFlags.Public | BindingFlags.Static))
                foreach (object value in field.GetValue(null) as Array ?? new[] { field.GetValue(null) })
                    if (value is UnityEngine.Object asset && asset.name == name && asset.GetType().Name == type)
                        return asset;
            return null;
        }

        /// <summary>A serialized field by its name or by the label the Inspector shows ("God Mode" for _godMode).</summary>
        static FieldInfo Field(Type type, string name)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(Members | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && Plain(field.Name) == Plain(name))
                        return field;
            return null;
        }

        /// <summary>The method of a [ContextMenu] item or of a field's [ContextMenuItem] with that text, else a public method of that name with that many parameters (an editor button's part).</summary>
        static MethodInfo MenuItem(Type type, string text, int parameters)
        {
            foreach (MethodInfo method in type.GetMethods(Members))
                foreach (ContextMenu menu in method.GetCustomAttributes(typeof(ContextMenu), true))
                    if (menu.menuItem == text)
                        return method;
            for (Type t = type; t != null; t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(Members | BindingFlags.DeclaredOnly))
                    foreach (ContextMenuItemAttribute menu in field.GetCustomAttributes(typeof(ContextMenuItemAttribute), true))
                        if (menu.name == text)
                            return type.GetMethod(menu.function, Members, null, Type.EmptyTypes, null);
            return Array.Find(type.GetMethods(BindingFlags.Instance | BindingFlags.Public), m => m.Name == text && m.GetParameters().Length == parameters);
        }

        static void Invoke(UnityEngine.Object component, MethodInfo method, List<string> arguments)
        {
            try
            {
                method?.Invoke(component, Array.ConvertAll(method.GetParameters(), p => Value(p.ParameterType, arguments[p.Position])));
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static object Value(Type type, string text)
        {
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(string))
                return text;
            string[] xyz = text.Split(',');
            if (type == typeof(Vector3))
                return new Vector3(InputLines.Number(xyz[0]), InputLines.Number(xyz[1]), InputLines.Number(xyz[2]));
            if (typeof(UnityEngine.Object).IsAssignableFrom(type)) // an object dragged onto the field, by its name
            {
                GameObject go = InputLines.Objects(false).Find(g => g.name == text);
                return go == null || type == typeof(GameObject) ? (object)go : go.GetComponent(type);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>A field's value as the Inspector shows it: an object by its name, a list element by element, a serialized class or struct as its JSON.</summary>
        static string Show(object value)
        {
            if (value is UnityEngine.Object asset)
                return asset ? asset.name : "None";
            if (value is IEnumerable list && !(value is string))
                return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
            return value != null && Type.GetTypeCode(value.GetType()) == TypeCode.Object && value.GetType().Assembly != typeof(Vector3).Assembly ? JsonUtility.ToJson(value) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static string Plain(string name)
        {
            return name.Replace("_", "").Replace(" ", "").ToLowerInvariant();
        }
    }
}
