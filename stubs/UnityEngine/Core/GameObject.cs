// Stand-in for UnityEngine.GameObject: components, activation, layer/tag, scene membership, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;
        internal SceneData m_scene;
        Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, PlayerLoop.SceneForNewObject()) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, SceneData scene, bool rect = false)
        {
            m_name = name ?? "";
            m_scene = scene;
            Attach(m_transform = rect ? new RectTransform() : new Transform());
            PlayerLoop.Register(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && !m_destroyed && m_scene != null && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(m_scene);
        internal bool IsInLoadedScene => m_scene != null && m_scene.loaded && !m_destroyed;

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            PlayerLoop.RefreshTree(this);
        }

        public static GameObject Find(string name)
        {
            int slash = name.TrimStart('/').IndexOf('/');
            string first = slash < 0 ? name.TrimStart('/') : name.TrimStart('/').Substring(0, slash);
            foreach (GameObject go in PlayerLoop.SnapshotObjects())
            {
                if (!go.IsInLoadedScene || !go.activeInHierarchy || go.name != first) continue;
                if (slash < 0 && (!name.StartsWith("/") || go.transform.parent == null)) return go;
                if (slash < 0 || go.transform.parent != null) continue;
                Transform t = go.transform.Find(name.TrimStart('/').Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        #region components
        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent a in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { a.m_Type0, a.m_Type1, a.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            if (typeof(RectTransform).IsAssignableFrom(type) && !(m_transform is RectTransform))
            {
                var rt = new RectTransform();
                rt.TakeOver(m_transform);
                m_components[m_components.IndexOf(m_transform)] = rt;
                rt.m_gameObject = this;
                m_transform.m_destroyed = true;
                m_transform = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            PlayerLoop.Refresh(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            Collect(this, results);
        }
        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (Component c in m_components) if (type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> results)
        {
            foreach (Component c in go.m_components)
                if (c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in m_transform.m_children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            // As Unity does: the object's own components count even when it is inactive; only inactive children are skipped.
            results.Clear();
            Collect(this, results);
            foreach (Transform child in m_transform.m_children) CollectChildren(child.gameObject, includeInactive, results);
        }

        static void CollectChildren<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            Collect(go, results);
            foreach (Transform child in go.m_transform.m_children) CollectChildren(child.gameObject, includeInactive, results);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInParent(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (Transform t = m_transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) Collect(t.gameObject, results);
        }
        #endregion
    }
}
