// Plays a skirmish as a player would: the menu's own buttons start it, then the play every command shares (Mission).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Skirmish
    {
        /// <summary>Loads the menu, starts the skirmish with the given map code or seed, plays the rounds, with the input lines (InputLines).</summary>
        public static int Play(string mapCodeOrSeed, int rounds)
        {
            Queue<string> lines = Mission.TitleMenu();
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
            return Mission.Begin(rounds, lines);
        }

        /// <summary>Runs frames until done; a popup that opens meanwhile (newspaper, election, intel map) is answered as a player would.</summary>
        public static bool RunUntil(Func<bool> done)
        {
            return Mission.Wait(done, new Queue<string>());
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
