// Plays a campaign level from the campaign menus, or loads a save through the load menu, then the play every command shares (Mission).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class CampaignStart
    {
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
            Queue<string> lines = Mission.TitleMenu();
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
            return Mission.Begin(rounds, lines);
        }

        /// <summary>`load &lt;save file&gt; &lt;rounds&gt;`: title menu → load menu, picks the file, clicks select; then plays on from the saved turn.</summary>
        public static int Load(string[] args)
        {
            string file = Path.GetFullPath(args.Length > 1 ? args[1] : SaveController.GetFilePath("AUTOSAVE"));
            int rounds = args.Length > 2 ? int.Parse(args[2]) : 1;
            Queue<string> lines = Mission.TitleMenu();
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
            return Mission.Begin(rounds, lines);
        }
    }
}
