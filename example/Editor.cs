// `editor <scene name>`: plays the Unity Editor's part for the authoring tools. It opens the scene as the Editor does (Application.isPlaying
// false: only [ExecuteInEditMode] components get OnEnable, Update and LateUpdate; OnValidate runs on opening), then runs the input lines with
// an edit-mode update after each: `add <object name> <component>` (the Inspector's Add Component; "Parent/Child" names a child), `inspector`
// and `wait`. After each line it prints what the tools changed: terrain heights and trees, the level builder's cells, objects, clipboard
// (what the tools log shows as they log it).
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralLevelBuilder;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Editor
    {
        static readonly Dictionary<object, string> s_shown = new Dictionary<object, string>();

        public static int Open(string scene)
        {
            Queue<string> lines = InputLines.Read();
            Application.isPlaying = false;
            SceneManager.LoadScene(scene);
            PlayerLoop.RunFrame();
            foreach (MonoBehaviour component in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                Inspector.Validate(component);
            PlayerLoop.RunFrame();
            System.Console.WriteLine("Opened scene " + scene + " in edit mode: " + InputLines.Objects(false).Count + " objects");
            PrintChanges(Snapshot(), GUIUtility.systemCopyBuffer);
            foreach (string line in lines)
            {
                var before = Snapshot();
                string clipboard = GUIUtility.systemCopyBuffer;
                System.Console.WriteLine("> " + line);
                List<string> words = InputLines.Split(line);
                if (words[0] == "add" && words.Count == 3)
                    Add(words[1], words[2]);
                else if (words[0] == "inspector" || words[0] == "wait")
                    InputLines.Perform(line);
                else
                    System.Console.WriteLine("unknown input: " + line);
                PlayerLoop.RunFrame();
                PrintChanges(before, clipboard);
            }
            return 0;
        }

        /// <summary>Add Component: the component on the object of that name or path, made when none has it; Reset and OnValidate run as the Editor calls them.</summary>
        static void Add(string name, string componentName)
        {
            Type type = typeof(LevelBuilder).Assembly.GetTypes().Concat(typeof(Component).Assembly.GetTypes())
                .FirstOrDefault(t => t.Name == componentName && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
                System.Console.WriteLine("add: no component named " + componentName);
            else if (type == typeof(Transform)) // every object has one: the object alone
                Find(name);
            else
            {
                Component added = Find(name).AddComponent(type).Defaults();
                Wiring.EditorReset(added.gameObject);
                Inspector.Validate(added);
            }
        }

        static GameObject Find(string path)
        {
            GameObject found = InputLines.Objects(false).Find(go => go.name == path || Path(go.transform) == path);
            if (found != null)
                return found;
            int slash = path.LastIndexOf('/');
            var made = new GameObject(path.Substring(slash + 1));
            if (slash > 0)
                made.transform.SetParent(Find(path.Substring(0, slash)).transform, false);
            return made;
        }

        static Dictionary<GameObject, (string path, Vector3 position, List<string> components)> Snapshot()
        {
            return InputLines.Objects(false).ToDictionary(go => go, go => (Path(go.transform), go.transform.position,
                go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToList()));
        }

        static void PrintChanges(Dictionary<GameObject, (string path, Vector3 position, List<string> components)> before, string clipboard)
        {
            foreach (Terrain terrain in UnityEngine.Object.FindObjectsOfType<Terrain>())
            {
                TerrainData data = terrain.terrainData;
                float[] heights = data.GetHeights(0, 0, data.heightmapResolution, data.heightmapResolution).Cast<float>().ToArray();
                State(terrain, string.Format("terrain {0}: heights {1:0.0} to {2:0.0} (mean {3:0.00}), {4} trees", terrain.name, heights.Min() * data.size.y, heights.Max() * data.size.y, heights.Average() * data.size.y, data.treeInstanceCount));
            }
            foreach (LevelBuilder level in UnityEngine.Object.FindObjectsOfType<LevelBuilder>())
            {
                var cells = new List<ProceduralCell>();
                level.GetCells(cells);
                State(level, "cells of " + level.name + ": " + (cells.Count == 0 ? "none" : string.Join(", ", cells.GroupBy(c => c.type).Select(g => g.Count() + " " + g.Key))));
            }
            var after = Snapshot();
            foreach (var entry in after)
            {
                string where = " cell " + HexCoordinate.FromCartesian(entry.Value.position) + " position " + entry.Value.position;
                if (!before.TryGetValue(entry.Key, out var old))
                    Write("created " + entry.Value.path + (entry.Value.components.Count > 0 ? " [" + string.Join(" ", entry.Value.components) + "]" : "") + where);
                else
                {
                    if (old.position != entry.Value.position)
                        Write("moved " + entry.Value.path + where);
                    foreach (string component in Minus(entry.Value.components, old.components))
                        Write("added " + component + " to " + entry.Value.path);
                    foreach (string component in Minus(old.components, entry.Value.components))
                        Write("removed " + component + " from " + entry.Value.path);
                }
            }
            foreach (var entry in before.Where(e => !after.ContainsKey(e.Key)))
                Write("removed " + entry.Value.path);
            if (GUIUtility.systemCopyBuffer != clipboard)
                foreach (string line in GUIUtility.systemCopyBuffer.TrimEnd('\n').Split('\n'))
                    Write("clipboard: " + line);
        }

        /// <summary>The items of a that b does not hold (counting repeats).</summary>
        static IEnumerable<string> Minus(List<string> a, List<string> b)
        {
            var rest = new List<string>(b);
            return a.Where(item => !rest.Remove(item)).ToList();
        }

        static void State(object key, string text)
        {
            if (!s_shown.TryGetValue(key, out string shown) || shown != text)
                Write(text);
            s_shown[key] = text;
        }

        static string Path(Transform transform)
        {
            return transform.parent == null ? transform.name : Path(transform.parent) + "/" + transform.name;
        }

        static void Write(string line)
        {
            System.Console.WriteLine("  " + line);
        }
    }
}
