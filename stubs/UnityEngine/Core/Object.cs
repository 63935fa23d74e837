// Stand-in for UnityEngine.Object: identity, Unity's null rules, Destroy, Instantiate, FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        int m_id;
        internal bool m_destroyed;
        internal string m_name = "";

        public virtual string name { get => m_name; set => m_name = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_id != 0 ? m_id : (m_id = --s_nextId);
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => GetInstanceID();
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;

        static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool la = IsAlive(a), lb = IsAlive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => IsAlive(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj)) PlayerLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj)) PlayerLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) SceneManagement.SceneManager.MoveToDontDestroy(go.transform.root.gameObject);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Live(type)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => new List<T>(LiveOf<T>()).ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> list = new List<Object>(Live(type));
            Array result = Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++) result.SetValue(list[i], i);
            return (Object[])result;
        }

        static IEnumerable<T> LiveOf<T>() where T : Object
        {
            foreach (Object o in Live(typeof(T))) yield return (T)o;
        }

        // Objects of the type on active GameObjects in loaded scenes, in creation order.
        static IEnumerable<Object> Live(Type type)
        {
            foreach (GameObject go in PlayerLoop.SnapshotObjects())
            {
                if (!go.IsInLoadedScene || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}
