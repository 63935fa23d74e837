// Plays a skirmish as a player would: the menu's own buttons start it, input lines drive the human's turns, the end-turn button ends them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Skirmish
    {
        const int MaxFrames = 20000;

        /// <summary>Loads the menu, starts the skirmish with the given map code or seed, plays the rounds, with the input lines (InputLines).</summary>
        public static int Play(string mapCodeOrSeed, int rounds)
        {
            Summary.Listen();
            Queue<string> lines = InputLines.Read();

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
                    InputLines.Perform(lines.Dequeue());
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
