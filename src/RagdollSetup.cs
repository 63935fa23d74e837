/*
 * Mirrors this object's hierarchy onto a target hierarchy, pairing each child with the object at
 * the same relative path under the target. Process runs in Awake and copies every non-Transform
 * component across by reflection, adding the component when the destination lacks it. Clear takes
 * the same path-matched objects on the target and destroys all their non-Transform components. It
 * orders them with ComponentMap so that a component declaring RequireComponent on another is
 * removed before the one it depends on.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using Retro.Collections;

public class RagdollSetup : MonoBehaviour
{
    /// <summary>
    /// Property skipped when copying; setting a component's name renames its whole GameObject.
    /// </summary>
    protected const string NAME = "name";

    [SerializeField]
    private TransformSocket _target = null;

    [SerializeField]
    private bool _debug = false;

    /// <summary>
    /// Counters used only for the debug log messages.
    /// </summary>
    private int _debugCounter = 0;
    private int _debugCounter2 = 0;

    private void Awake()
    {
        Process();
    }

    [ContextMenu("Clear")]
    private void Clear()
    {
        if (_target.HasSocket())
        {
            _debugCounter = 0;
            Transform target = _target.GetTransform();
            List<Transform> children = new List<Transform>();
            // The list includes this object itself as well as all children, inactive ones too.
            GetComponentsInChildren(true, children);
            Transform parent = transform;
            for (int i = 0; i < children.Count; i++)
            {
                Transform child = target.Find(children[i].GetPath(parent));
                if (child != null)
                {
                    // Removes all non-Transform components from the matched object, not just the
                    // ones Process copied.
                    ClearComponents(child.gameObject);
                }
            }

            if (_debug)
            {
                Debug.LogFormat("<color=red>Removed</color> {0} components from {1} to {2}", _debugCounter, this, _target.GetTransform());
            }
        }
    }

    /// <summary>
    /// Wraps a component with the components on the same GameObject that its RequireComponent
    /// attributes name, so a sort can put dependents first.
    /// </summary>
    public class ComponentMap : IComparable
    {
        private Component _component;
        private List<Component> _requirements;

        public ComponentMap(Component component, List<Component> components)
        {
            _component = component;
            // The true argument also asks for attributes inherited from base classes.
            RequireComponent[] require = _component.GetType().GetCustomAttributes(typeof(RequireComponent), true) as RequireComponent[];
            if(require != null)
            {
                _requirements = new List<Component>();
                for (int i = 0; i < require.Length; i++)
                {
                    if(require[i].m_Type0 != null)
                    {
                        // The match is on exact type, so a component that only derives from a
                        // required type is not counted.
                        _requirements.AddRange(components.FindAll(c => c.GetType() == require[i].m_Type0 && !_requirements.Contains(c)));
                    }
                    if (require[i].m_Type1 != null)
                    {
                        _requirements.AddRange(components.FindAll(c => c.GetType() == require[i].m_Type1 && !_requirements.Contains(c)));
                    }
                    if (require[i].m_Type2 != null)
                    {
                        _requirements.AddRange(components.FindAll(c => c.GetType() == require[i].m_Type2 && !_requirements.Contains(c)));
                    }
                }
            }
        }

        public Component Component
        {
            get { return _component; }
        }

        public bool Requires(ComponentMap map)
        {
            return _requirements.Contains(map.Component);
        }

        /// <summary>
        /// Returns -1 when this component requires the other, so it sorts earlier and is destroyed
        /// first. For example, a component requiring Rigidbody is removed before the Rigidbody.
        /// Pairs with no direct requirement compare equal, so only direct dependencies affect the
        /// order.
        /// </summary>
        public int CompareTo(object obj)
        {
            if(!(obj is ComponentMap))
            {
                throw new UnityException(string.Format("Can only compare ComponentMaps with other ComponentMaps, got: {0}", obj.GetType().Name));
            }
            ComponentMap other = obj as ComponentMap;
            bool reqOther = Requires(other);
            bool selfOther = other.Requires(this);
            // Two components that require each other cannot be ordered, so comparing them throws.
            if(reqOther && selfOther)
            {
                throw new UnityException(string.Format("{0} and {1} are in a cyclic requirement goatrope. Fix it.", GetType().Name, other.Component.GetType().Name));
            }
            if(reqOther)
                return -1;
            if(selfOther)
                return 1;
            return 0;
        }
    }

    private void ClearComponents(GameObject gameObject)
    {
        // Both lists are borrowed from a pool and handed back at the end of the method.
        List<ComponentMap> maps = ListPool<ComponentMap>.Get();
        List<Component> components = ListPool<Component>.Get();
        gameObject.GetComponents(components);
        Type transformType = typeof(Transform);
        for (int i = 0; i < components.Count; i++)
        {
            // The Transform is left out because a GameObject's Transform cannot be destroyed.
            if (components[i].GetType() != transformType)
            {
                maps.Add(new ComponentMap(components[i], components));
            }
        }

        maps.Sort();

        for (int i = 0; i < maps.Count; i++)
        {
            if (maps[i].GetType() != transformType)
            {
                maps[i].Component.SmartDestroy();
                _debugCounter++;
            }
        }

        ListPool<ComponentMap>.Release(maps);
        ListPool<Component>.Release(components);
    }

    [ContextMenu("Process")]
    private void Process()
    {
        // Does nothing unless the target socket resolves.
        if (_target.HasSocket())
        {
            _debugCounter = 0;
            Process(_target.GetTransform());
            if (_debug)
            {
                Debug.LogFormat("<color=green>Copied</color> {0} components from {1} to {2}", _debugCounter, this, _target.GetTransform());
                Debug.LogFormat("<color=green>Overwritten</color> {0} components from {1} to {2}", _debugCounter2, this, _target.GetTransform());
            }
        }
    }

    private void Process(Transform target)
    {
        List<Transform> children = new List<Transform>();
        GetComponentsInChildren(true, children);
        Transform parent = transform;
        for (int i = 0; i < children.Count; i++)
        {
            // Uses the same relative-path match as Clear; children without a counterpart under the
            // target are skipped.
            Transform child = target.Find(children[i].GetPath(parent));
            if (child != null)
            {
                CopyComponents(children[i].gameObject, child.gameObject);
            }
        }
    }

    private void CopyComponents(GameObject source, GameObject destination)
    {
        List<Component> components = ListPool<Component>.Get();
        source.GetComponents(components);
        Type transformType = typeof(Transform);
        for (int i = 0; i < components.Count; i++)
        {
            if (components[i].GetType() != transformType)
            {
                CopyComponent(components[i], destination);
            }
        }
        ListPool<Component>.Release(components);
    }

    private T CopyComponent<T>(T source, GameObject destination) where T : Component
    {
        Type type = source.GetType();
        // Reuses an existing component of that type on the destination and only adds one when none
        // is found.
        T copy = destination.GetComponent(type) as T;
        if (copy == null)
        {
            copy = destination.AddComponent(type) as T;
            _debugCounter2++;
        }
        else
        {
            _debugCounter++;
        }
        // GetFields and GetProperties without flags return only public members, so private
        // serialized fields are not copied. Static fields are filtered out, leaving instance
        // values only.
        FieldInfo[] fields = type.GetFields();
        for (int i = 0; i < fields.Length; i++)
        {
            if (!fields[i].IsStatic)
            {
                fields[i].SetValue(copy, fields[i].GetValue(source));
            }
        }

        PropertyInfo[] props = type.GetProperties();
        for (int i = 0; i < props.Length; i++)
        {
            // Properties must be readable and writable to be copied, and "name" is excluded so the
            // destination object keeps its own name.
            if (props[i].CanWrite && props[i].CanRead && props[i].Name != NAME)
            {
                props[i].SetValue(copy, props[i].GetValue(source, null), null);
            }
        }

        return copy;
    }
}
