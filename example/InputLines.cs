// The player's input lines, read by every command of the start: what a player does with the keyboard, the mouse and the
// screen's buttons, and what a designer does in the Inspector. A name with spaces stands in quotes.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    public static class InputLines
    {
        /// <summary>The input lines on standard input, when it is redirected.</summary>
        public static Queue<string> Read()
        {
            var lines = new Queue<string>();
            if (System.Console.IsInputRedirected)
                for (string line; (line = System.Console.In.ReadLine()) != null;)
                    if (line.Trim().Length > 0)
                        lines.Enqueue(line.Trim());
            return lines;
        }

        /// <summary>The words of a line; a quoted part is one word.</summary>
        public static List<string> Split(string line)
        {
            var words = new List<string>();
            for (int i = 0; i < line.Length; i++)
            {
                if (char.IsWhiteSpace(line[i]))
                    continue;
                int end = line[i] == '"' ? line.IndexOf('"', i + 1) : line.IndexOfAny(new[] { ' ', '\t' }, i);
                if (end < 0)
                    end = line.Length;
                words.Add(line[i] == '"' ? line.Substring(i + 1, end - i - 1) : line.Substring(i, end - i));
                i = end;
            }
            return words;
        }

        /// <summary>One input line, given to the game as frames pass.</summary>
        public static void Perform(string line)
        {
            List<string> words = Split(line);
            switch (words[0])
            {
                case "key":
                case "click": // a key, or a mouse button (left when none is named), pressed and let go
                    KeyCode key = Key(words.Count < 2 ? "left" : words[1]);
                    Input.SetKey(key, true);
                    PlayerLoop.RunFrame();
                    Input.SetKey(key, false);
                    PlayerLoop.RunFrame();
                    break;
                case "hold":
                case "release":
                    Input.SetKey(Key(words[1]), words[0] == "hold");
                    PlayerLoop.RunFrame();
                    break;
                case "mouse":
                    Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f);
                    PlayerLoop.RunFrame();
                    break;
                case "scroll":
                    Input.SetAxis("Mouse ScrollWheel", Number(words[1]));
                    PlayerLoop.RunFrame();
                    Input.SetAxis("Mouse ScrollWheel", 0f);
                    break;
                case "wait":
                    PlayerLoop.RunFrames(int.Parse(words[1]));
                    break;
                case "press":
                    Press(words[1], words.Count > 2 ? int.Parse(words[2]) : 1);
                    break;
                case "type":
                    Type(words[1], string.Join(" ", words.GetRange(2, words.Count - 2)));
                    break;
                case "show":
                    Summary.Print("show");
                    break;
                case "inspector":
                    Inspector.Run(words.GetRange(1, words.Count - 1));
                    PlayerLoop.RunFrame();
                    break;
                default:
                    System.Console.WriteLine("unknown input: " + line);
                    break;
            }
        }

        /// <summary>A left click on the n-th active UI object of that name, delivered as the EventSystem delivers it to the object's click handlers.</summary>
        public static void Press(string name, int n = 1)
        {
            GameObject target = Nth(name, n, Pressable);
            if (target != null)
                Tap(target);
        }

        /// <summary>A left click on a UI object, as the EventSystem delivers it to the object's click handlers.</summary>
        public static void Tap(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute<IPointerClickHandler>(target, data, (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData));
            PlayerLoop.RunFrame();
        }

        /// <summary>Typing into an input field and Return (its text, then onEndEdit), or dragging a slider to a value.</summary>
        static void Type(string name, string text)
        {
            GameObject target = Nth(name, 1, Typeable);
            if (target == null)
                return;
            InputField field = target.GetComponent<InputField>();
            if (field != null)
            {
                field.text = text;
                Input.SetKey(KeyCode.Return, true);
                field.onEndEdit.Invoke(field.text);
                Input.SetKey(KeyCode.Return, false);
            }
            else
                target.GetComponent<Slider>().value = Number(text);
            PlayerLoop.RunFrame();
        }

        /// <summary>What `press` reaches: an object with a click handler.</summary>
        public static bool Pressable(GameObject go)
        {
            return go.GetComponent<IPointerClickHandler>() != null;
        }

        /// <summary>What `type` reaches: an input field or a slider.</summary>
        public static bool Typeable(GameObject go)
        {
            return go.GetComponent<InputField>() != null || go.GetComponent<Slider>() != null;
        }

        /// <summary>The name that `press` and `type` take (quoted when it has spaces), and for `press` the number when the name repeats among the active objects it reaches.</summary>
        public static string Reach(GameObject target, List<GameObject> active)
        {
            List<GameObject> found = active.FindAll(go => go.name == target.name && Pressable(go));
            string name = target.name.Contains(" ") ? "\"" + target.name + "\"" : target.name;
            return found.Count > 1 && Pressable(target) ? name + " " + (found.IndexOf(target) + 1) : name;
        }

        static GameObject Nth(string name, int n, Func<GameObject, bool> kind)
        {
            List<GameObject> found = Objects(true).FindAll(go => go.name == name && kind(go));
            if (n >= 1 && n <= found.Count)
                return found[n - 1];
            System.Console.WriteLine("nothing to reach: " + name + (n > 1 ? " " + n : ""));
            return null;
        }

        /// <summary>The objects of the loaded scenes (the active ones, or all under an active root and the players' units), in the hierarchy's order: the numbers that repeated names take.</summary>
        public static List<GameObject> Objects(bool activeOnly)
        {
            var all = new List<GameObject>();
            var units = new List<GameObject>(); // the players' units in their order, stored ones too (inactive roots, still in the Hierarchy)
            if (!activeOnly && Application.isPlaying && PlayerManager.HasInstance) // in the editor no game has started
                foreach (Player player in PlayerManager.Instance.AllPlayers)
                    foreach (Unit unit in player.AllUnits)
                        if (unit.transform.parent == null)
                            units.Add(unit.gameObject);
            foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>())
                if (root.parent == null && !units.Contains(root.gameObject))
                    AddTree(root, activeOnly, all);
            units.ForEach(unit => AddTree(unit.transform, false, all));
            return all;
        }

        static void AddTree(Transform transform, bool activeOnly, List<GameObject> into)
        {
            if (activeOnly && !transform.gameObject.activeInHierarchy)
                return;
            into.Add(transform.gameObject);
            for (int i = 0; i < transform.childCount; i++)
                AddTree(transform.GetChild(i), activeOnly, into);
        }

        /// <summary>A key by its KeyCode name, or a mouse button: left, right, middle.</summary>
        static KeyCode Key(string name)
        {
            int button = Array.IndexOf(new[] { "left", "right", "middle" }, name);
            return button >= 0 ? KeyCode.Mouse0 + button : (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        public static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
