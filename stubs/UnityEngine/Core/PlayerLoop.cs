// Stand-in only (no Unity counterpart by this name): the player loop that plays Unity's part - object registry,
// Awake/OnEnable/Start/Update/LateUpdate/FixedUpdate/OnDisable/OnDestroy/OnTransformChildrenChanged, coroutines, deferred Destroy, frame clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Component> s_tracked = new List<Component>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> s_pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
        internal static int s_suspend;

        /// <summary>Seconds of game time one frame lasts (default 1/30).</summary>
        public static float Step { get; set; } = 1f / 30f;

        public static void RunFrame()
        {
            SceneManager.ProcessPending();
            RunStarts();
            RunPhase(m => m.FixedUpdate);
            ResumeCoroutines(typeof(WaitForFixedUpdate));
            RunStarts();
            RunPhase(m => m.Update);
            ResumeCoroutines(null);
            RunPhase(m => m.LateUpdate);
            ResumeCoroutines(typeof(WaitForEndOfFrame));
            ProcessDestroys();
            Time.Advance();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                RunFrame();
            }
            return done();
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy run), unloads all scenes, resets Time; registered scene builders stay.</summary>
        public static void Reset()
        {
            s_pendingDestroy.Clear();
            foreach (GameObject go in SnapshotObjects())
                if (go && go.transform.parent == null) DestroyNow(go);
            s_objects.Clear();
            s_tracked.Clear();
            s_coroutines.Clear();
            SceneManager.ResetScenes();
            Time.Reset();
            Input.Reset();
        }

        /// <summary>A GameObject outside every scene (an asset): it and what is added under it get no messages until instantiated.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, (SceneData)null);

        #region registry
        internal static void Register(GameObject go) => s_objects.Add(go);
        internal static GameObject[] SnapshotObjects() => s_objects.FindAll(g => !g.m_destroyed).ToArray();
        internal static SceneData SceneForNewObject() => SceneManager.SceneForNewObject();

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            go.m_scene = scene;
            foreach (Transform c in go.transform.m_children) MoveToScene(c.gameObject, scene);
        }

        static void Subtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform c in go.transform.m_children) Subtree(c.gameObject, into);
        }
        #endregion

        #region messages
        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnTransformChildrenChanged;
            public bool EditMode, Ticks;
        }

        static Messages For(Type type)
        {
            if (s_messages.TryGetValue(type, out Messages m)) return m;
            m = new Messages
            {
                Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
                Update = Find(type, "Update"), LateUpdate = Find(type, "LateUpdate"), FixedUpdate = Find(type, "FixedUpdate"),
                OnDisable = Find(type, "OnDisable"), OnDestroy = Find(type, "OnDestroy"), OnTransformChildrenChanged = Find(type, "OnTransformChildrenChanged"),
                EditMode = type.IsDefined(typeof(ExecuteInEditMode), true)
            };
            m.Ticks = m.Start != null || m.Update != null || m.LateUpdate != null || m.FixedUpdate != null;
            return s_messages[type] = m;
        }

        static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        static object Send(Object target, Func<Messages, MethodInfo> pick)
        {
            Messages m = For(target.GetType());
            MethodInfo method = pick(m);
            if (method == null || (!Application.isPlaying && !m.EditMode)) return null;
            try { return method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        // Tells the enabled behaviours of a live object that its children changed (a child was added or removed).
        internal static void ChildrenChanged(Transform parent)
        {
            if (parent == null || !Live(parent.gameObject)) return;
            foreach (Component c in parent.gameObject.GetComponents<Component>())
                if (!(c is Behaviour b) || b.enabled) Send(c, m => m.OnTransformChildrenChanged);
        }

        static bool Live(GameObject go) => go.activeInHierarchy && go.m_scene.loaded && !go.m_scene.building;

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object and its enabled flag.
        internal static void Refresh(Component c)
        {
            if (c.m_destroyed || s_suspend > 0) return;
            GameObject go = c.m_gameObject;
            if (!c.m_awoken && Live(go))
            {
                c.m_awoken = true;
                Send(c, m => m.Awake);
                if (c.m_destroyed) return;
            }
            bool want = c.m_awoken && c.IsEnabled && Live(go);
            if (want && !c.m_enabledState)
            {
                c.m_enabledState = true;
                if (For(c.GetType()).Ticks && !s_tracked.Contains(c)) s_tracked.Add(c);
                Send(c, m => m.OnEnable);
            }
            else if (!want && c.m_enabledState)
            {
                c.m_enabledState = false;
                Send(c, m => m.OnDisable);
                if (!Live(go) && c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
            }
        }

        internal static void RefreshTree(GameObject root)
        {
            var all = new List<GameObject>();
            Subtree(root, all);
            foreach (GameObject go in all)
                foreach (Component c in go.m_components.ToArray()) Refresh(c);
        }

        internal static void RefreshScene(SceneData scene)
        {
            foreach (GameObject go in SnapshotObjects())
                if (go.m_scene == scene)
                    foreach (Component c in go.m_components.ToArray()) Refresh(c);
        }

        internal static void WakeAsset(ScriptableObject so)
        {
            Send(so, m => m.Awake);
            Send(so, m => m.OnEnable);
        }

        static void RunStarts()
        {
            foreach (Component c in s_tracked.ToArray())
            {
                if (!c.m_enabledState || c.m_started || c.m_destroyed) continue;
                c.m_started = true;
                if (Send(c, m => m.Start) is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
        }

        static void RunPhase(Func<Messages, MethodInfo> pick)
        {
            foreach (Component c in s_tracked.ToArray())
                if (c.m_enabledState && c.m_started && !c.m_destroyed) Send(c, pick);
        }
        #endregion

        #region destroy
        internal static void ScheduleDestroy(Object obj, float t) => s_pendingDestroy.Add((obj, Time.time + t));

        static void ProcessDestroys()
        {
            var due = s_pendingDestroy.FindAll(p => p.due <= Time.time);
            s_pendingDestroy.RemoveAll(p => p.due <= Time.time);
            foreach (var p in due) DestroyNow(p.obj);
            s_objects.RemoveAll(g => g.m_destroyed);
            s_tracked.RemoveAll(c => c.m_destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj || obj is Transform) return;
            var comps = new List<Component>();
            var gos = new List<GameObject>();
            if (obj is GameObject root)
            {
                Subtree(root, gos);
                foreach (GameObject go in gos) comps.AddRange(go.m_components);
            }
            else if (obj is Component comp) comps.Add(comp);
            else if (obj is ScriptableObject so)
            {
                Send(so, m => m.OnDisable);
                Send(so, m => m.OnDestroy);
            }
            foreach (Component c in comps)
                if (c.m_enabledState) { c.m_enabledState = false; Send(c, m => m.OnDisable); }
            foreach (Component c in comps)
            {
                if (c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                if (c.m_awoken) Send(c, m => m.OnDestroy);
            }
            foreach (Component c in comps)
            {
                c.m_destroyed = true;
                if (!(obj is GameObject)) c.m_gameObject.m_components.Remove(c);
            }
            foreach (GameObject go in gos) go.m_destroyed = true;
            if (obj is GameObject r && r.transform.parent is Transform p) p.m_children.Remove(r.transform);
            obj.m_destroyed = true;
        }
        #endregion

        #region coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_owner != owner || !match(c)) continue;
                c.m_done = true;
                s_coroutines.Remove(c);
            }
        }

        static void Advance(Coroutine co)
        {
            object current;
            try
            {
                if (!co.m_routine.MoveNext()) { Finish(co); return; }
                current = co.m_routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(co);
                return;
            }
            if (co.m_done) return;
            co.m_yieldFrame = Time.frameCount;
            co.m_wait = current;
            if (current is WaitForSeconds w) co.m_resumeTime = Time.time + w.m_Seconds;
            else if (current is IEnumerator nested) co.m_wait = StartCoroutine(co.m_owner, nested);
            if (co.m_wait is Coroutine child && child.m_done) co.m_wait = null;
        }

        // A finished coroutine resumes at once whatever waits on it (as Unity does).
        static void Finish(Coroutine co)
        {
            co.m_done = true;
            s_coroutines.Remove(co);
            foreach (Coroutine waiting in s_coroutines.ToArray())
                if (waiting.m_wait == co && !waiting.m_done && waiting.m_owner && waiting.m_owner.gameObject.activeInHierarchy) Advance(waiting);
        }

        // phase: WaitForFixedUpdate, WaitForEndOfFrame, or null for the resume after Update.
        static void ResumeCoroutines(Type phase)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (!co.m_owner || !co.m_owner.gameObject.activeInHierarchy)
                {
                    co.m_done = true;
                    s_coroutines.Remove(co);
                    continue;
                }
                object w = co.m_wait;
                bool ready;
                if (phase != null) ready = phase.IsInstanceOfType(w) && (phase == typeof(WaitForEndOfFrame) || co.m_yieldFrame < Time.frameCount);
                else if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) ready = false;
                else if (w is Coroutine c) ready = c.m_done;
                else if (w is AsyncOperation op) ready = op.isDone;
                else ready = co.m_yieldFrame < Time.frameCount && (!(w is WaitForSeconds) || Time.time >= co.m_resumeTime);
                if (ready) Advance(co);
            }
        }
        #endregion
    }
}
