// What a designer does in Unity's Inspector (the `inspector` input line): sets a serialized field of a component on a named
// object, or runs the component's [ContextMenu] item (or a field's [ContextMenuItem]) by the item's text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Example
{
    public static class Inspector
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>words: object name, component, field (its name or its label) or menu item, and the field's new value.</summary>
        public static void Run(List<string> words)
        {
            GameObject target = InputLines.Objects(false).Find(go => go.name == words[0]);
            Component component = target == null ? null
                : Array.Find(target.GetComponents<Component>(), c => c.GetType().Name == words[1]);
            if (component == null)
            {
                System.Console.WriteLine("inspector: no " + words[1] + " on an object named " + words[0]);
                return;
            }
            FieldInfo field = Field(component.GetType(), words[2]);
            if (field != null && words.Count > 3)
            {
                field.SetValue(component, Value(field.FieldType, words[3]));
                Invoke(component, component.GetType().GetMethod("OnValidate", Members, null, Type.EmptyTypes, null));
                System.Console.WriteLine("inspector: " + words[0] + " " + words[1] + "." + field.Name + " = " + field.GetValue(component));
                return;
            }
            MethodInfo item = MenuItem(component.GetType(), words[2]);
            if (item == null)
                System.Console.WriteLine("inspector: " + words[1] + " has no field or menu item " + words[2]);
            else
                Invoke(component, item);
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

        /// <summary>The method of a [ContextMenu] item or of a field's [ContextMenuItem] with that text, else a public method of that name without parameters (an editor button's part).</summary>
        static MethodInfo MenuItem(Type type, string text)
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
            return type.GetMethod(text, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
        }

        static void Invoke(Component component, MethodInfo method)
        {
            try
            {
                method?.Invoke(component, null);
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
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static string Plain(string name)
        {
            return name.Replace("_", "").Replace(" ", "").ToLowerInvariant();
        }
    }
}
