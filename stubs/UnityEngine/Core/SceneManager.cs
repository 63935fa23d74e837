// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes loaded singly or additively, sync or async, from
// builders the start registers by scene name (stand-in-only hook RegisterBuilder).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public string name;
        public bool loaded = true;
        public bool building;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        static readonly List<SceneData> s_scenes = new List<SceneData>();
        static readonly List<(AsyncOperation op, Action run)> s_pending = new List<(AsyncOperation, Action)>();
        static SceneData s_active, s_dontDestroy, s_building;

        /// <summary>Stand-in only: the builder creates the scene's GameObjects when a scene of that name loads.</summary>
        public static void RegisterBuilder(string sceneName, Action builder) => s_builders[sceneName] = builder;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Enqueue(() => Load(sceneName, mode));

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Enqueue(() => Unload(s_scenes.Find(s => s.name == sceneName)));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Enqueue(() => Unload(scene.m_data));

        public static Scene GetActiveScene() => new Scene(s_active);
        public static Scene GetSceneByName(string name) => new Scene(s_scenes.Find(s => s.name == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            s_active = scene.m_data;
            return true;
        }

        static AsyncOperation Enqueue(Action run)
        {
            var op = new AsyncOperation();
            s_pending.Add((op, run));
            return op;
        }

        // Runs the loads and unloads requested before this frame (called at the start of each frame).
        internal static void ProcessPending()
        {
            var ops = s_pending.ToArray();
            s_pending.Clear();
            foreach (var (op, run) in ops)
            {
                run();
                op.isDone = true;
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in PlayerLoop.SnapshotObjects())
                    if (go && go.transform.parent == null && go.m_scene != null && go.m_scene != s_dontDestroy) PlayerLoop.DestroyNow(go);
                foreach (SceneData s in s_scenes) if (s != s_dontDestroy) s.loaded = false;
                s_scenes.RemoveAll(s => !s.loaded);
                s_active = null;
                Time.s_levelLoadTime = Time.time;
            }
            var scene = new SceneData { name = name, building = true };
            s_scenes.Add(scene);
            if (s_active == null) s_active = scene;
            if (!s_builders.TryGetValue(name, out Action builder))
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            else
            {
                s_building = scene;
                try { builder(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { s_building = null; }
            }
            scene.building = false;
            PlayerLoop.RefreshScene(scene);
        }

        static void Unload(SceneData scene)
        {
            if (scene == null || !scene.loaded) return;
            foreach (GameObject go in PlayerLoop.SnapshotObjects())
                if (go && go.m_scene == scene && go.transform.parent == null) PlayerLoop.DestroyNow(go);
            scene.loaded = false;
            s_scenes.Remove(scene);
            if (s_active == scene) s_active = s_scenes.Find(s => s != s_dontDestroy);
        }

        internal static SceneData SceneForNewObject()
        {
            if (s_building != null) return s_building;
            if (s_active == null) s_scenes.Add(s_active = new SceneData { name = "Untitled" });
            return s_active;
        }

        internal static void MoveToDontDestroy(GameObject root)
        {
            if (s_dontDestroy == null) s_scenes.Add(s_dontDestroy = new SceneData { name = "DontDestroyOnLoad" });
            PlayerLoop.MoveToScene(root, s_dontDestroy);
        }

        internal static void ResetScenes()
        {
            s_scenes.Clear();
            s_pending.Clear();
            s_active = s_dontDestroy = s_building = null;
        }
    }

    // Stand-in for UnityEngine.SceneManagement.Scene: a handle on a loaded (or unloaded) scene.
    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }

        public string name => m_data?.name;
        public bool isLoaded => m_data != null && m_data.loaded;
        public bool IsValid() => m_data != null;

        public bool Equals(Scene other) => m_data == other.m_data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_data?.GetHashCode() ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.m_data == b.m_data;
        public static bool operator !=(Scene a, Scene b) => a.m_data != b.m_data;
    }
}
