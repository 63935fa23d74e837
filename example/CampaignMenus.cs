// The menus of the campaign and the profile (campaign, campaign level, uniform), the uniform scene they render, and the in-game pause menu.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class CampaignMenus
    {
        public const string UniformScene = "Uniform";

        /// <summary>The campaign, campaign level and uniform dialogs under the DialogManager's object, opened from the title menu.</summary>
        public static void Build(GameObject dialogs, GameObject mainMenu)
        {
            CampaignMenu campaign = BuildCampaignMenu(dialogs);
            CampaignLevelMenu levels = BuildCampaignLevelMenu(dialogs);
            UniformMenu uniform = BuildUniformMenu(dialogs);
            Styled(Wiring.Add<Button>(mainMenu, "CampaignButton")).onClick.AddListener(campaign.GoTo);
            Styled(Wiring.Add<Button>(mainMenu, "UniformButton")).onClick.AddListener(uniform.GoTo);
            ((Button)campaign.Get("_selectLevelButton")).onClick.AddListener(levels.GoTo);
            foreach (Dialog dialog in new Dialog[] { campaign, levels, uniform })
                Wiring.Add<Button>(dialog.gameObject, "BackButton").onClick.AddListener(() => DialogManager.Instance.GoBackDialog());
        }

        /// <summary>A button in the menus' style (UIStyle applies it in the editor, so the scene holds the styled colours).</summary>
        static Button Styled(Button button)
        {
            button.gameObject.AddComponent<UIStyle>().Set("_style", CampaignAssets.MenuStyle);
            CampaignAssets.MenuStyle.Apply(button.gameObject);
            return button;
        }

        static CampaignMenu BuildCampaignMenu(GameObject dialogs)
        {
            var go = Wiring.Child(dialogs, "CampaignMenu");
            var continueButton = Wiring.Child(go, "ContinueButton");
            Text continueLabel = Wiring.Add<Text>(continueButton, "Label");
            continueLabel.text = "CONTINUE";
            continueButton.AddComponent<ContinueGameButton>(); // continues the campaign's autosave
            var menu = go.AddComponent<CampaignMenu>()
                .Set("_titleText", Wiring.Add<Text>(go, "Title"))
                .Set("_subtitleText", Wiring.Add<Text>(go, "Subtitle"))
                .Set("_descriptionText", Wiring.Add<Text>(go, "Description"))
                .Set("_continueButton", continueButton.AddComponent<CampaignContinueButton>().Set("_LabelText", continueLabel))
                .Set("_selectLevelButton", Wiring.Add<Button>(go, "SelectLevelButton"));
            Wiring.Add<CampaignResetButton>(go, "ResetButton");

            var campaigns = Wiring.Child(go, "Campaigns");
            ToggleGroup group = campaigns.AddComponent<ToggleGroup>();
            var select = Wiring.Child(campaigns, CampaignAssets.Campaign.name);
            select.AddComponent<CampaignSelectButton>()
                .Set("_titleText", Wiring.Add<Text>(select, "Title"))
                .Set("_subtitleText", Wiring.Add<Text>(select, "Subtitle"))
                .Set("_descriptionText", Wiring.Add<Text>(select, "Description"))
                .Set("_campaignData", CampaignAssets.Campaign)
                .Toggle.group = group;
            return menu;
        }

        static CampaignLevelMenu BuildCampaignLevelMenu(GameObject dialogs)
        {
            var go = Wiring.Child(dialogs, "CampaignLevelMenu");
            var prefab = PlayerLoop.CreatePrefab("CampaignLevelSelectButton");
            Text tutorial = Wiring.Add<Text>(prefab, "Tutorial");
            tutorial.text = "TUTORIAL";
            Text order = Wiring.Add<Text>(prefab, "Order"), title = Wiring.Add<Text>(prefab, "Title"), subtitle = Wiring.Add<Text>(prefab, "Subtitle"), description = Wiring.Add<Text>(prefab, "Description");
            Image locked = Wiring.Add<Image>(prefab, "Lock"), combat = Wiring.Add<Image>(prefab, "Combat");
            CampaignLevelSelectButton button = prefab.AddComponent<CampaignLevelSelectButton>()
                .Set("_orderText", order).Set("_titleText", title).Set("_subtitleText", subtitle).Set("_descriptionText", description)
                .Set("_tutorialText", tutorial).Set("_lockGraphic", locked).Set("_combatGraphic", combat);

            var menu = go.AddComponent<CampaignLevelMenu>()
                .Set("_campaignTitleText", Wiring.Add<Text>(go, "CampaignTitle"))
                .Set("_campaignSubtitleText", Wiring.Add<Text>(go, "CampaignSubtitle"))
                .Set("_campaignDescriptionText", Wiring.Add<Text>(go, "CampaignDescription"))
                .Set("_levelTitleText", Wiring.Add<Text>(go, "LevelTitle"))
                .Set("_levelSubtitleText", Wiring.Add<Text>(go, "LevelSubtitle"))
                .Set("_levelDescriptionText", Wiring.Add<Text>(go, "LevelDescription"))
                .Set("_container", Wiring.Child(go, "Levels").AddComponent<RectTransform>())
                .Set("_levelSelectButtonPrefab", button);
            var start = Wiring.Child(go, "StartLevelButton");
            Wiring.Add<Text>(start, "Label").text = "START";
            Styled(start.AddComponent<CampaignLevelStartButton>().Button);
            Wiring.Add<CampaignUnlockButton>(go, "UnlockButton");
            return menu;
        }

        /// <summary>The profile: rank progress, the player's name, the uniform picture and one button per award of the campaign.</summary>
        static UniformMenu BuildUniformMenu(GameObject dialogs)
        {
            var go = Wiring.Child(dialogs, "UniformMenu");
            var prefab = PlayerLoop.CreatePrefab("AwardButton");
            Image icon = Wiring.Add<Image>(prefab, "Icon");
            var badge = Wiring.Child(prefab, "NewBadge");
            Tooltip tooltip = Wiring.Add<Tooltip>(prefab, "Tooltip");
            AwardButton award = prefab.AddComponent<AwardButton>().Set("_icon", icon).Set("_newBadge", badge).Set("_tooltip", tooltip);

            Image fill = Wiring.Add<Image>(go, "ExperienceFill");
            Wiring.Add<InputField>(go, "PlayerName").gameObject.AddComponent<PlayerNameInput>().Set("_uppercase", true);
            Wiring.Add<RawImage>(go, "Uniform").gameObject.AddComponent<UpdateUniformTexture>();
            return go.AddComponent<UniformMenu>()
                .Set("_experienceFill", fill)
                .Set("_awardButtonPrefab", award)
                .Set("_container", Wiring.Child(go, "Awards").AddComponent<RectTransform>());
        }

        /// <summary>The uniform scene, loaded additively to render the uniform: camera, UniformSceneManager, rank insignia, award rack and graded medals.</summary>
        public static void BuildUniformScene()
        {
            var cameraObject = new GameObject("UniformCamera");
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.enabled = false;
            cameraObject.AddComponent<UniformSceneManager>().Set("_camera", camera).Set("_width", 64).Set("_height", 128);

            var canvas = new GameObject("Uniform");
            canvas.AddComponent<Canvas>();
            Wiring.Add<Image>(canvas, "Rank").gameObject.AddComponent<SelectSpriteByRank>()
                .Set("_sprites", Array.ConvertAll(Enum.GetNames(typeof(Rank)), n => Wiring.Sprite()));

            var rack = Wiring.Child(canvas, "AwardRack");
            HorizontalLayoutGroup[] rows = { Wiring.Add<HorizontalLayoutGroup>(rack, "Row1"), Wiring.Add<HorizontalLayoutGroup>(rack, "Row2") };
            foreach (AwardType type in new[] { AwardType.CasualtyCount, AwardType.VictoryCount, AwardType.MinHeartsAndMinds })
                Wiring.Add<AwardRackBadge>(rows[0].gameObject, type.ToString()).Set("_awardType", type).Set("_priority", (int)type).gameObject.AddComponent<Image>();
            rack.AddComponent<AwardRack>().Set("_rows", rows).Set("badgesPerRow", 3);

            var medals = Wiring.Child(canvas, "Medals");
            medals.AddComponent<SortAwards>();
            var graded = Wiring.Child(medals, "CampaignMedal");
            graded.AddComponent<Image>();
            graded.AddComponent<GradedAward>().Set("_priority", 1).Set("_grades", new[]
            {
                new GradedAward.Grade().Set("_awardType", AwardType.CompleteLevel).Set("_sprite", Wiring.Sprite()),
            });
            Wiring.Child(medals, "BronzeStar").AddComponent<ToggleObjectByAward>().Set("_award", AwardType.VictoryCount).Set("_priority", 2);
        }

        /// <summary>The election popup's three candidate panels (button, name, biography, portrait) beside the fields the UI already holds.</summary>
        public static void BuildElectionDialog(ElectionDialog dialog)
        {
            var selection = (GameObject)dialog.Get("_selectionRoot");
            var buttons = new Button[3];
            var names = new Text[3];
            var biographies = new Text[3];
            var portraits = new Image[3];
            for (int i = 0; i < 3; i++)
            {
                buttons[i] = Wiring.Add<Button>(selection, "Candidate" + (i + 1));
                names[i] = Wiring.Add<Text>(buttons[i].gameObject, "Name");
                biographies[i] = Wiring.Add<Text>(buttons[i].gameObject, "Biography");
                portraits[i] = Wiring.Add<Image>(buttons[i].gameObject, "Portrait");
            }
            dialog.Set("_candidateButtons", buttons).Set("_candidateNameTexts", names).Set("_candidateBiographyTexts", biographies).Set("_candidatePortraits", portraits);
            // The investment (a slider over three tiers) and the confirm button are part of the choice; the notice text shows once the election is in progress.
            foreach (string part in new[] { "_investmentSlider", "_investmentText", "_confirmButton" })
                ((Component)dialog.Get(part)).transform.SetParent(selection.transform, false);
            ((Component)dialog.Get("_inProgressText")).transform.SetParent(((GameObject)dialog.Get("_inProgressRoot")).transform, false);
            ((Slider)dialog.Get("_investmentSlider")).maxValue = 3;
        }

        /// <summary>The pause menu's buttons (resume, restart the mission, quit to the title menu) and the HUD button that opens it.</summary>
        public static void BuildPauseMenu(PauseMenu menu, GameObject hud)
        {
            Wiring.Add<ClosePauseMenuButton>(menu.gameObject, "ResumeButton");
            Wiring.Add<Button>(menu.gameObject, "RestartButton").onClick.AddListener(() => GameManager.Instance.ReloadScene());
            Wiring.Add<Button>(menu.gameObject, "QuitButton").onClick.AddListener(() => GameManager.Instance.LoadScene(Wiring.Scene(Scenes.Menu)));
            Wiring.Add<OpenPauseMenuButton>(hud, "PauseButton");
        }
    }
}
