// Plays a campaign level from the campaign menus, or loads a save through the load menu, and plays on as a player would (input lines as `skirmish` takes them).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class CampaignStart
    {
        const int MaxFrames = 20000;

        /// <summary>Builds the campaign's assets and registers the campaign level and uniform scenes (before the prefabs and menus are built).</summary>
        public static void Register()
        {
            CampaignAssets.Build();
            SceneManager.RegisterBuilder(CampaignAssets.Level1, CampaignLevel.BuildLevel1);
            SceneManager.RegisterBuilder(CampaignAssets.Level2, CampaignLevel.BuildLevel2);
            SceneManager.RegisterBuilder(CampaignMenus.UniformScene, CampaignMenus.BuildUniformScene);
        }

        /// <summary>`campaign &lt;level number&gt; &lt;rounds&gt;`: title menu → campaign menu (select the campaign) → level menu (select the level), then plays.</summary>
        public static int Campaign(string[] args)
        {
            int level = args.Length > 1 ? int.Parse(args[1]) : 1;
            int rounds = args.Length > 2 ? int.Parse(args[2]) : 3;
            Queue<string> lines = InputLines.Read();
            Summary.Listen();
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);

            InputLines.Press("CampaignButton");
            PlayerLoop.RunFrames(2);
            var campaignMenu = DialogManager.Instance.GetDialog<CampaignMenu>();
            InputLines.Tap(campaignMenu.GetComponentInChildren<CampaignSelectButton>().gameObject);
            System.Console.WriteLine("Campaign menu: \"" + campaignMenu.Title + "\" - " + campaignMenu.Description);
            InputLines.Press("SelectLevelButton");
            PlayerLoop.RunFrames(2);

            var levelMenu = DialogManager.Instance.GetDialog<CampaignLevelMenu>();
            CampaignLevelSelectButton[] buttons = levelMenu.GetComponentsInChildren<CampaignLevelSelectButton>();
            if (level < 1 || level > buttons.Length)
            {
                System.Console.WriteLine("The campaign has " + buttons.Length + " levels.");
                return 1;
            }
            InputLines.Tap(buttons[level - 1].gameObject);
            System.Console.WriteLine("Level " + buttons[level - 1].Order + ": \"" + levelMenu.LevelTitle + "\" - " + levelMenu.LevelDescription);
            if (GameManager.Instance.LevelData != buttons[level - 1].LevelData)
                InputLines.Press("StartLevelButton");

            if (!PlayerLoop.RunUntil(() => HumanActive() && PlayerManager.Instance.HumanPlayer.CurrentTurn == 1, MaxFrames))
            {
                System.Console.WriteLine("The campaign level did not reach the first turn.");
                Summary.PrintLog();
                return 1;
            }
            System.Console.WriteLine("Campaign \"" + GameManager.Instance.CampaignData.Title + "\" level \"" + GameManager.Instance.LevelData.Title + "\" (scene " + SceneManager.GetActiveScene().name + ")");
            Summary.Print("start");
            return Play(rounds, lines);
        }

        /// <summary>`load &lt;save file&gt; &lt;rounds&gt;`: title menu → load menu, picks the file, clicks select; then plays on from the saved turn.</summary>
        public static int Load(string[] args)
        {
            string file = Path.GetFullPath(args.Length > 1 ? args[1] : SaveController.GetFilePath("AUTOSAVE"));
            int rounds = args.Length > 2 ? int.Parse(args[2]) : 1;
            Queue<string> lines = InputLines.Read();
            Summary.Listen();
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);

            InputLines.Press("LoadButton");
            PlayerLoop.RunFrames(2);
            LoadButton entry = Array.Find(DialogManager.Instance.GetDialog<LoadMenu>().GetComponentsInChildren<LoadButton>(),
                b => b.FilePath != null && Path.GetFullPath(b.FilePath) == file);
            if (entry == null)
            {
                System.Console.WriteLine("The load menu does not list " + file);
                return 1;
            }
            InputLines.Tap(entry.gameObject);
            InputLines.Press("SelectButton");

            if (!PlayerLoop.RunUntil(() => HumanActive() && !SaveController.IsLoading && SaveController.Instance.WasLoaded, MaxFrames))
            {
                System.Console.WriteLine("The save did not load.");
                Summary.PrintLog();
                return 1;
            }
            System.Console.WriteLine("Loaded \"" + Path.GetFileName(file) + "\" (scene " + SceneManager.GetActiveScene().name + ")");
            Summary.Print("loaded");
            return Play(rounds, lines);
        }

        /// <summary>Plays rounds from the current turn: the input lines, the popups a player answers, the end-turn button; a summary after each round and the debrief at the end.</summary>
        static int Play(int rounds, Queue<string> lines)
        {
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            for (int round = 0; round < rounds && !GameManager.Instance.GameOver; round++)
            {
                int turn = human.CurrentTurn;
                AnswerPopups();
                while (lines.Count > 0 && human.IsActive)
                    InputLines.Perform(lines.Dequeue());
                for (int click = 0; click < 3 && human.IsActive && human.CurrentTurn == turn && !GameManager.Instance.GameOver; click++)
                {
                    PlayerLoop.RunUntil(() => !CommandManager.Instance.IsCurrentlyExecuting, MaxFrames);
                    AnswerPopups();
                    InputLines.Press("EndTurnButton");
                    PlayerLoop.RunFrames(2);
                }
                bool next = PlayerLoop.RunUntil(() =>
                {
                    AnswerPopups();
                    return (HumanActive() && human.CurrentTurn == turn + 1) || GameManager.Instance.GameOver;
                }, MaxFrames);
                Summary.Print((GameManager.Instance.GameOver ? "game over at turn " : "after turn ") + turn + (SaveController.HasAutoSave ? " (autosaved: " + Path.GetFileName(SaveController.AutoSaveName) + ")" : ""));
                if (!next)
                    break;
            }
            if (GameManager.Instance.GameOver)
            {
                PlayerLoop.RunFrames(2);
                DebriefDialog debrief = UIManager.Instance.DebriefDialog;
                System.Console.WriteLine("=== debrief: " + ((Text)debrief.Get("_titleText")).text + ", " + ((Text)debrief.Get("_turnsText")).text);
                foreach (string line in ((Text)debrief.Get("_objectivesText")).text.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    System.Console.WriteLine("  " + line.Trim());
                Summary.PrintLog();
            }
            return 0;
        }

        /// <summary>What a player does with the popups: picks the first candidate of an election and confirms; closes the others by clicking beside them.</summary>
        static void AnswerPopups()
        {
            if (!UIManager.HasInstance || !UIManager.Instance.IsShowingDialog)
                return;
            ElectionDialog election = UIManager.Instance.ElectionDialog;
            var candidates = (Button[])election.Get("_candidateButtons");
            if (election.IsShowing && ((GameObject)election.Get("_selectionRoot")).activeSelf && candidates.Length > 0)
            {
                InputLines.Tap(candidates[0].gameObject);
                InputLines.Tap(((Button)election.Get("_confirmButton")).gameObject);
                System.Console.WriteLine("  election: nominated " + (election.SelectedCandidate != null ? election.SelectedCandidate.DisplayName : "nobody"));
                return;
            }
            var open = (UIManager.PopupDialog)UIManager.Instance.Get("_openDialog");
            if (open is NewspaperDialog)
                System.Console.WriteLine("  newspaper: " + ((Text)open.Get("_headlineText")).text + " - " + ((Text)open.Get("_bulletsText")).text.Replace("\n", "; "));
            else if (open is ElectionNewspaperDialog)
                System.Console.WriteLine("  election result: " + Elections.Instance.President.ElectedHeadline);
            UIManager.Instance.OnGuardClicked();
        }

        static bool HumanActive()
        {
            return PlayerManager.HasInstance && PlayerManager.Instance.HasCurrentPlayer && PlayerManager.Instance.HumanPlayer.IsActive;
        }
    }
}
