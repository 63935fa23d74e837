// Sets serialized fields as a scene or prefab file would (the Inspector's part), by reflection.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Example
{
    public static class Wiring
    {
        public static T Set<T>(this T target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Sets a field to a new value of its own type (for the game's private nested types), or to the enum value named.</summary>
        public static T SetNew<T>(this T target, string field, string enumName = null)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                    return target.Set(field, enumName != null ? Enum.Parse(info.FieldType, enumName) : Activator.CreateInstance(info.FieldType));
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static object Get(this object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                    return info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static SceneReference Scene(string name)
        {
            return new SceneReference().Set("_sceneName", name);
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        /// <summary>A UI display: T on a child, each of its unset serialized references pointing at a child made for it (as a display's prefab holds them).</summary>
        public static T Ui<T>(GameObject parent, string name, int depth = 5) where T : Component
        {
            return Fill(Add<T>(parent, name), depth);
        }

        public static T Fill<T>(T component, int depth = 5) where T : Component
        {
            for (Type type = component.GetType(); type != null && type.Assembly != typeof(Component).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (info.GetCustomAttribute<NonSerializedAttribute>() != null || (!info.IsPublic && info.GetCustomAttribute<SerializeField>() == null))
                        continue;
                    object value = info.GetValue(component);
                    if ((value is UnityEngine.Object o ? o != null : value != null) && !(value is IList { Count: 0 } && info.GetCustomAttribute<EnumIndexedAttribute>() != null))
                        continue;
                    object made = Make(component.gameObject, info.Name, info.FieldType, depth, info.GetCustomAttribute<EnumIndexedAttribute>()?.enumType);
                    if (made != null)
                        info.SetValue(component, made);
                }
            }
            return component;
        }

        /// <summary>The component that the game's code expects on a prefab held in a GameObject field of that name.</summary>
        static readonly System.Collections.Generic.Dictionary<string, Type[]> s_prefabComponents = new System.Collections.Generic.Dictionary<string, Type[]>
        {
            { "_iconPrefab", new[] { typeof(IconWithTooltip) } },
            { "_statPrefab", new[] { typeof(UnitInfoPanelStatDisplay) } },
            { "_optionButtonPrefab", new[] { typeof(GarrisonedUnitOptionButton) } },
            { "_statusIconPrefab", new[] { typeof(UnityEngine.UI.Image), typeof(Tooltip), typeof(UnitStatusIcon) } },
            { "_unitActionButtonPrefab", new[] { typeof(UnityEngine.UI.Button), typeof(HudButtonHotkey), typeof(UnitActionButton) } },
            { "_unitDisplayPrefab", new[] { typeof(UnitDisplay) } },
        };

        static object Make(GameObject parent, string name, Type type, int depth, Type enumType = null)
        {
            bool prefab = name.EndsWith("Prefab");
            if (type == typeof(GameObject) && prefab && s_prefabComponents.TryGetValue(name, out Type[] held))
            {
                GameObject go = PlayerLoop.CreatePrefab(name);
                foreach (Type component in held)
                    Fill(go.GetComponent(component) ?? go.AddComponent(component), depth - 1);
                return ButtonParts(go);
            }
            if (enumType != null && (type.IsArray || typeof(IList).IsAssignableFrom(type)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                Array values = Array.CreateInstance(element, Enum.GetNames(enumType).Length);
                for (int i = 0; i < values.Length; i++)
                    values.SetValue(element == typeof(Color) ? Color.white : element == typeof(Sprite) ? Sprite() : element.IsValueType ? Activator.CreateInstance(element) : null, i);
                return type.IsArray ? values : Activator.CreateInstance(type, values);
            }
            if (type == typeof(GameObject))
                return prefab ? PlayerLoop.CreatePrefab(name) : Child(parent, name);
            if (type == typeof(Transform) || type == typeof(RectTransform))
                return type == typeof(Transform) ? Child(parent, name).transform : Child(parent, name).AddComponent<RectTransform>();
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && depth > 0)
            {
                Component made = (prefab ? PlayerLoop.CreatePrefab(name) : Child(parent, name)).AddComponent(type);
                ButtonParts(EditorReset(made.gameObject));
                return type.Assembly == typeof(Component).Assembly ? made : Fill(made, depth - 1);
            }
            if (type == typeof(string))
                return string.Empty;
            if (type == typeof(Sprite))
                return Sprite();
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
                return ScriptableObject.CreateInstance(type);
            if (type == typeof(Material))
                return Material();
            if (type == typeof(Texture2D) || type == typeof(Texture))
                return new Texture2D(1, 1);
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (typeof(IList).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>A game button (ButtonBehaviour) finds its label and tooltip among its children.</summary>
        static GameObject ButtonParts(GameObject go)
        {
            if (go.GetComponent<ButtonBehaviour>() != null)
            {
                Add<UnityEngine.UI.Text>(go, "Label");
                Add<Tooltip>(go, "Tooltip");
            }
            if (go.GetComponent<GarrisonedUnitOptionButton>() != null)
                Add<UnityEngine.UI.Image>(go, "Icon");
            return go;
        }

        /// <summary>Calls Reset on each component of the object, as the Editor does when components are added (their authored defaults).</summary>
        public static GameObject EditorReset(GameObject go)
        {
            foreach (Component component in go.GetComponents<Component>())
                for (Type type = component.GetType(); type != null; type = type.BaseType)
                {
                    MethodInfo reset = type.GetMethod("Reset", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (reset != null)
                    {
                        reset.Invoke(component, null);
                        break;
                    }
                }
            return go;
        }

        /// <summary>Blank art.</summary>
        public static Sprite Sprite()
        {
            return UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        }

        public static Material Material()
        {
            return new Material(Shader.Find("Standard"));
        }

        /// <summary>An array with one value per name of an enum (fields marked EnumIndexed).</summary>
        public static T[] PerEnum<T>(Type enumType, T value)
        {
            T[] values = new T[Enum.GetNames(enumType).Length];
            for (int i = 0; i < values.Length; i++)
                values[i] = value;
            return values;
        }
    }
}
