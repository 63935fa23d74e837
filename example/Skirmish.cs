// Plays a skirmish as a player would: the menu's own buttons start it, input lines drive the human's turns, the end-turn button ends them.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Skirmish
    {
        const int MaxFrames = 20000;

        /// <summary>Loads the menu, starts the skirmish with the given map code or seed, plays the rounds; input lines: key K, mouse X Y, click [left|right|middle], wait N.</summary>
        public static int Play(string mapCodeOrSeed, int rounds, TextReader input)
        {
            Summary.Listen();
            var lines = new Queue<string>();
            if (System.Console.IsInputRedirected)
                for (string line; (line = input.ReadLine()) != null;)
                    if (line.Trim().Length > 0)
                        lines.Enqueue(line.Trim());

            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);
            Click("SkirmishButton");
            PlayerLoop.RunFrames(2);
            var menu = DialogManager.Instance.GetDialog<SkirmishMenu>();
            if (int.TryParse(mapCodeOrSeed, out _))
                Field(menu, "_mapSeed").text = mapCodeOrSeed;
            else if (mapCodeOrSeed.Length > 0)
            {
                InputField code = Field(menu, "_mapCodeInput");
                code.text = mapCodeOrSeed.ToUpper();
                code.onEndEdit.Invoke(code.text);
            }
            Click("StartButton");

            if (!PlayerLoop.RunUntil(() => HumanTurn(1), MaxFrames))
            {
                System.Console.WriteLine("The skirmish did not reach the first turn.");
                Summary.PrintLog();
                return 1;
            }
            System.Console.WriteLine("Skirmish \"" + GameManager.Instance.SkirmishData.ToKeyCode().ToUpper() + "\" seed " + GameManager.Instance.SkirmishData.mapSeed);
            Summary.Print("start");

            for (int round = 1; round <= rounds; round++)
            {
                HumanPlayer human = PlayerManager.Instance.HumanPlayer;
                RunUntil(() => !UIManager.Instance.IsShowingDialog);
                while (lines.Count > 0 && human.IsActive)
                {
                    SelectableObject selected = SelectionManager.Instance.SelectedObject;
                    Perform(lines.Dequeue());
                    if (SelectionManager.Instance.SelectedObject != selected)
                        System.Console.WriteLine("  selected: " + (SelectionManager.Instance.SelectedObject != null ? SelectionManager.Instance.SelectedObject.name : "nothing"));
                }
                for (int click = 0; click < 3 && human.IsActive && human.CurrentTurn == round; click++)
                {
                    PlayerLoop.RunUntil(() => !CommandManager.Instance.IsCurrentlyExecuting, MaxFrames);
                    Click("EndTurnButton");
                    PlayerLoop.RunFrames(2);
                }
                bool next = RunUntil(() => HumanTurn(round + 1) || GameManager.Instance.GameOver);
                Summary.Print("after round " + round + (SaveController.HasAutoSave ? " (autosaved)" : ""));
                if (!next || GameManager.Instance.GameOver)
                    break;
            }
            return 0;
        }

        /// <summary>Runs frames until done; a popup that opens meanwhile (newspaper, election, intel map) is read and closed with Escape, as a player would.</summary>
        public static bool RunUntil(Func<bool> done)
        {
            for (int frame = 0; frame < MaxFrames; frame++)
            {
                if (done())
                    return true;
                if (UIManager.HasInstance && UIManager.Instance.IsShowingDialog)
                {
                    System.Console.WriteLine("  popup: " + ((Component)UIManager.Instance.Get("_openDialog"))?.GetType().Name + " (closed with Escape)");
                    Input.SetKey(KeyCode.Escape, true);
                    PlayerLoop.RunFrame();
                    Input.SetKey(KeyCode.Escape, false);
                }
                PlayerLoop.RunFrame();
            }
            return done();
        }

        public static bool HumanTurn(int turn)
        {
            return PlayerManager.HasInstance && PlayerManager.Instance.HasCurrentPlayer && PlayerManager.Instance.HumanPlayer.IsActive
                && PlayerManager.Instance.HumanPlayer.CurrentTurn == turn;
        }

        /// <summary>One input line, given to Input as frames pass.</summary>
        public static void Perform(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                    Input.SetKey(key, true);
                    PlayerLoop.RunFrame();
                    Input.SetKey(key, false);
                    PlayerLoop.RunFrame();
                    break;
                case "mouse":
                    Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f);
                    PlayerLoop.RunFrame();
                    break;
                case "click":
                    int button = words.Length < 2 || words[1] == "left" ? 0 : words[1] == "right" ? 1 : 2;
                    Input.SetMouseButton(button, true);
                    PlayerLoop.RunFrame();
                    Input.SetMouseButton(button, false);
                    PlayerLoop.RunFrame();
                    break;
                case "wait":
                    PlayerLoop.RunFrames(int.Parse(words[1]));
                    break;
                default:
                    System.Console.WriteLine("unknown input: " + line);
                    break;
            }
        }

        /// <summary>Clicks the active button of that name, as a player would.</summary>
        public static void Click(string name)
        {
            foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
            {
                if (button.name == name && button.gameObject.activeInHierarchy)
                {
                    button.onClick.Invoke();
                    return;
                }
            }
            System.Console.WriteLine("no button " + name);
        }

        static InputField Field(SkirmishMenu menu, string name)
        {
            return (InputField)menu.Get(name);
        }
    }
}
