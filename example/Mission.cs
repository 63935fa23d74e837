// The play every command shares: from the title menu (behind the licence check) to a mission, then rounds of the human's turns: the input
// lines first (a popup that opens while lines remain is theirs), then the end-turn button as a player presses it, the popups answered,
// and a summary after each round (Summary). `menu <rounds>` leaves the title menu's pages to the input lines as well.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Mission
    {
        const int MaxFrames = 20000;

        /// <summary>Reads the input lines and loads the title menu.</summary>
        public static Queue<string> TitleMenu()
        {
            Queue<string> lines = InputLines.Read();
            Summary.Listen();
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);
            return lines;
        }

        /// <summary>`menu &lt;rounds&gt;`: the input lines drive the title menu's pages; once one starts a mission, it is played with the remaining lines.</summary>
        public static int Menu(string[] args)
        {
            Queue<string> lines = TitleMenu();
            Summary.PrintChanges();
            while (lines.Count > 0 && !Starting())
                Perform(lines);
            return Starting() ? Begin(args.Length > 1 ? int.Parse(args[1]) : 1, lines) : 0;
        }

        static bool Starting()
        {
            return GameManager.Instance.HasLoadingUi || SceneManager.GetActiveScene().name != Scenes.Menu;
        }

        /// <summary>Waits for the mission the menu started (the human's turn on, a save loaded, the setup's spawns on the map), prints it and its summary, and plays the rounds.</summary>
        public static int Begin(int rounds, Queue<string> lines)
        {
            string save = "";
            if (!PlayerLoop.RunUntil(() =>
            {
                save = SaveController.loadingGame.Length > 0 ? SaveController.loadingGame : save; // the save being loaded, cleared once loaded
                return HumanActive() && !SaveController.IsLoading && Array.TrueForAll(UnityEngine.Object.FindObjectsOfType<Unit>(), unit => unit.Player != null);
            }, MaxFrames))
            {
                System.Console.WriteLine("The mission did not reach the human's turn.");
                Summary.PrintLog();
                return 1;
            }
            GameManager game = GameManager.Instance;
            bool loaded = save.Length > 0;
            System.Console.WriteLine((loaded ? "Loaded \"" + Path.GetFileName(save) + "\": " : "")
                + (game.HasSkirmishData ? "Skirmish \"" + game.SkirmishData.ToKeyCode().ToUpper() + "\" seed " + game.SkirmishData.mapSeed
                    : "Campaign \"" + game.CampaignData.Title + "\" level \"" + game.LevelData.Title + "\"")
                + " (scene " + SceneManager.GetActiveScene().name + ")");
            Summary.Print(loaded ? "loaded" : "start");
            return Play(rounds, lines);
        }

        /// <summary>Plays rounds from the current turn: the input lines, then (once they are used up) the end-turn button; a summary after each round,
        /// and when the mission ends (the debrief) or is left for the title menu, the lines that remain.</summary>
        static int Play(int rounds, Queue<string> lines)
        {
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            for (int round = 0; round < rounds && !GameManager.Instance.GameOver; round++)
            {
                int turn = human.CurrentTurn;
                while (lines.Count > 0 && HumanActive() && human.CurrentTurn == turn && !GameManager.Instance.HasLoadingUi)
                    Perform(lines);
                if (Reloaded()) // the pause menu's restart
                    return Begin(rounds - round, lines);
                if (lines.Count == 0 && HumanActive())
                    EndTurn(human, turn);
                bool next = Wait(() => !PlayerManager.HasInstance || (HumanActive() && human.CurrentTurn > turn) || GameManager.Instance.GameOver, lines);
                if (!PlayerManager.HasInstance)
                    break;
                Summary.Print((GameManager.Instance.GameOver ? "game over at turn " : "after turn ") + turn + (SaveController.HasAutoSave ? " (autosaved: " + Path.GetFileName(SaveController.AutoSaveName) + ")" : ""));
                if (!next)
                    break;
            }
            if (!PlayerManager.HasInstance)
                System.Console.WriteLine("=== back at the title menu");
            else if (GameManager.Instance.GameOver)
            {
                PlayerLoop.RunFrames(2);
                DebriefDialog debrief = UIManager.Instance.DebriefDialog;
                System.Console.WriteLine("=== debrief: " + ((Text)debrief.Get("_titleText")).text + ", " + ((Text)debrief.Get("_turnsText")).text);
                foreach (string line in ((Text)debrief.Get("_objectivesText")).text.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    System.Console.WriteLine("  " + line.Trim());
                Summary.PrintLog();
            }
            else
                return 0;
            while (lines.Count > 0) // the debrief's buttons, or the title menu's
            {
                Perform(lines);
                if (Reloaded()) // the debrief's retry, or a mission the title menu started
                    return Begin(rounds, lines);
            }
            return 0;
        }

        /// <summary>Whether a mission loads (restarted, retried or started): waits until it is loaded.</summary>
        static bool Reloaded()
        {
            return GameManager.Instance.HasLoadingUi && PlayerLoop.RunUntil(() => !GameManager.Instance.HasLoadingUi, MaxFrames) && PlayerManager.HasInstance;
        }

        /// <summary>The next input line, then what it changed on the screen.</summary>
        static void Perform(Queue<string> lines)
        {
            InputLines.Perform(lines.Dequeue());
            Summary.PrintChanges();
        }

        /// <summary>Runs frames until done; a popup that opens meanwhile is left to the input lines while some remain, else answered as a player would.</summary>
        public static bool Wait(Func<bool> done, Queue<string> lines)
        {
            for (int frame = 0; frame < MaxFrames; frame++)
            {
                if (done())
                    return true;
                if (UIManager.HasInstance && UIManager.Instance.IsShowingDialog && lines.Count > 0)
                {
                    Perform(lines);
                    continue;
                }
                AnswerPopups();
                PlayerLoop.RunFrame();
            }
            return done();
        }

        /// <summary>Ends the turn with the end-turn button as a player does: waits while orders run (it reads CANCEL) until it has read the same for a moment,
        /// presses CONTINUE for the orders left from the last turn, then END TURN (and CONFIRM when units still have orders to give).</summary>
        static void EndTurn(HumanPlayer human, int turn)
        {
            Text label = UnityEngine.Object.FindObjectOfType<EndTurnButton>().GetComponentInChildren<Text>(true);
            Func<bool> on = () => HumanActive() && human.CurrentTurn == turn && !GameManager.Instance.GameOver;
            for (int click = 0; click < 4 && on(); click++)
            {
                int quiet = 0;
                Wait(() => !on() || label.text == "CONTINUE" || (quiet = label.text == "CANCEL" ? 0 : quiet + 1) > 60, new Queue<string>());
                if (on())
                    InputLines.Press("EndTurnButton");
            }
        }

        /// <summary>What a player does with the popups: picks the first candidate of an election and confirms; closes the others by clicking beside them.</summary>
        static void AnswerPopups()
        {
            if (!UIManager.HasInstance || !UIManager.Instance.IsShowingDialog)
                return;
            ElectionDialog election = UIManager.Instance.ElectionDialog;
            Button candidate = Array.Find((Button[])election.Get("_candidateButtons"), b => b.gameObject.activeSelf);
            if (election.IsShowing && ((GameObject)election.Get("_selectionRoot")).activeSelf && candidate != null)
            {
                InputLines.Tap(candidate.gameObject);
                InputLines.Tap(((Button)election.Get("_confirmButton")).gameObject);
                System.Console.WriteLine("  election: nominated " + (election.SelectedCandidate != null ? election.SelectedCandidate.DisplayName : "nobody"));
                return;
            }
            var open = (UIManager.PopupDialog)UIManager.Instance.Get("_openDialog");
            if (open is NewspaperDialog)
                System.Console.WriteLine("  newspaper: " + ((Text)open.Get("_headlineText")).text + " - " + ((Text)open.Get("_bulletsText")).text.Replace("\n", "; "));
            else if (open is ElectionNewspaperDialog)
                System.Console.WriteLine("  election result: " + Elections.Instance.President.ElectedHeadline);
            else if (open != null)
                System.Console.WriteLine("  popup: " + open.GetType().Name + " (closed)");
            UIManager.Instance.OnGuardClicked();
        }

        static bool HumanActive()
        {
            return PlayerManager.HasInstance && PlayerManager.Instance.HasCurrentPlayer && PlayerManager.Instance.HumanPlayer.IsActive;
        }
    }
}
