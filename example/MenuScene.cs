// The menu scene: the persistent managers (GameManager with its levels) and the DialogManager with the title, skirmish, load and settings menus.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    public static class MenuScene
    {
        public const string Base = "Base";
        public const string Skirmish = "Skirmish";

        public static void Build()
        {
            new GameObject("PersistentObjects").AddComponent<InstantiatePersistentObject>()
                .Set("_prefab", Prefabs.Persistent);

            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            var canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            var dialogs = Wiring.Child(canvas, "Dialogs");
            Wiring.Add<Text>(canvas, "VersionLabel").gameObject.AddComponent<VersionLabel>();

            var main = Wiring.Add<MainMenu>(dialogs, "MainMenu").Set("_dialogType", DialogType.Root);
            SkirmishMenu skirmish = BuildSkirmishMenu(dialogs);
            LoadMenu load = BuildLoadMenu(dialogs);
            SettingsMenu settings = BuildSettingsMenu(dialogs);

            Wiring.Add<Button>(main.gameObject, "SkirmishButton").onClick.AddListener(skirmish.GoTo);
            Wiring.Add<Button>(main.gameObject, "LoadButton").onClick.AddListener(load.GoTo);
            Wiring.Add<Button>(main.gameObject, "SettingsButton").onClick.AddListener(settings.GoTo);
            Wiring.Add<ContinueGameButton>(main.gameObject, "ContinueButton").Set("_isSkirmish", true);
            CampaignMenus.Build(dialogs, main.gameObject);

            object initial = new DialogReference();
            initial.Set("_typeName", nameof(MainMenu));
            DialogManager manager = dialogs.AddComponent<DialogManager>().Set("_initialDialog", (DialogReference)initial);
            foreach (Dialog dialog in new Dialog[] { skirmish, load, settings })
            {
                Wiring.Add<Button>(dialog.gameObject, "BackButton").onClick.AddListener(manager.GoBackDialog);
                dialog.gameObject.SetActive(false);
            }
        }

        /// <summary>The skirmish setup: one toggle row per setting (each in a ToggleGroup and CanvasGroup), the seed and map code fields, start.</summary>
        static SkirmishMenu BuildSkirmishMenu(GameObject dialogs)
        {
            var go = Wiring.Child(dialogs, "SkirmishMenu");
            RectTransform Row(string name)
            {
                var row = Wiring.Child(go, name);
                row.AddComponent<ToggleGroup>();
                row.AddComponent<CanvasGroup>();
                Wiring.Add<Text>(row, "Title").text = System.Text.RegularExpressions.Regex.Replace(name, "\\B[A-Z]", " $0").ToUpper();
                return Wiring.Child(row, "Options").AddComponent<RectTransform>();
            }

            var toggle = PlayerLoop.CreatePrefab("SkirmishToggleButton");
            var label = Wiring.Add<Text>(toggle, "Label");
            toggle.AddComponent<SkirmishToggleButton>().Set("_text", label);

            var menu = go.AddComponent<SkirmishMenu>()
                .Set("_terrainTypeContainer", Row("TerrainType"))
                .Set("_mapSeed", Wiring.Add<InputField>(go, "MapSeed"))
                .Set("_victoryTypeContainer", Row("VictoryType"))
                .Set("_turnCountContainer", Row("TurnCount"))
                .Set("_weatherContainer", Row("Weather"))
                .Set("_startingHeartsAndMindsContainer", Row("StartingHeartsAndMinds"))
                .Set("_startingPoliticalPointsContainer", Row("StartingPoliticalPoints"))
                .Set("_politicalDefeatContainer", Row("PoliticalDefeat"))
                .Set("_electionsContainer", Row("Elections"))
                .Set("_newspaperContainer", Row("Newspaper"))
                .Set("_skirmishToggleButtonPrefab", toggle.GetComponent<SkirmishToggleButton>())
                .Set("_mapCodeInput", Wiring.Add<InputField>(go, "MapCode"))
                .Set("_copyButton", Wiring.Add<Button>(go, "CopyButton"))
                .Set("_pasteButton", Wiring.Add<Button>(go, "PasteButton"));
            Wiring.Add<Button>(go, "StartButton").onClick.AddListener(menu.StartSkirmish);
            Wiring.Add<Button>(go, "ClassicButton").onClick.AddListener(menu.ResetToClassic);
            return menu;
        }

        static LoadMenu BuildLoadMenu(GameObject dialogs)
        {
            var go = Wiring.Child(dialogs, "LoadMenu");
            var container = Wiring.Child(go, "Files").AddComponent<RectTransform>();
            var template = Wiring.Child(container.gameObject, "LoadButton");
            template.AddComponent<Toggle>().group = container.gameObject.AddComponent<ToggleGroup>();
            var button = template.AddComponent<LoadButton>()
                .Set("_text", Wiring.Add<Text>(template, "Name"))
                .Set("_time", Wiring.Add<Text>(template, "Time"))
                .Set("_turn", Wiring.Add<Text>(template, "Turn"))
                .Set("onClicked", new UnityEngine.Events.UnityEvent());
            return go.AddComponent<LoadMenu>()
                .Set("_container", container)
                .Set("_buttonPrefab", button)
                .Set("_toggleGroup", container.GetComponent<ToggleGroup>())
                .Set("_selectButton", Wiring.Add<Button>(go, "SelectButton"))
                .Set("_deleteButton", Wiring.Add<Button>(go, "DeleteButton"));
        }

        static SettingsMenu BuildSettingsMenu(GameObject dialogs)
        {
            var go = Wiring.Child(dialogs, "SettingsMenu");
            // A volume slider per mixer channel and a toggle per display option: the defaults button resets them.
            var audio = Prefabs.Persistent.GetComponent<AudioInitializer>();
            foreach (AudioInitializer.Channel channel in (List<AudioInitializer.Channel>)audio.Get("_channels"))
                Wiring.Add<Slider>(go, channel.parameter).gameObject.AddComponent<AudioMixerVolumeSlider>()
                    .Set("_audioMixer", audio.Get("_audioMixer")).Set("_channelName", channel.parameter).Set("_defaultValue", channel.defaultValue);
            foreach (string key in new[] { GameSettings.USENATOICONS, GameSettings.TURNINTELMAP, GameSettings.AUTOCONTINUE })
                Wiring.Add<Toggle>(go, key).gameObject.AddComponent<SettingToggle>().Set("_settingKey", key).Set("_defaultValue", key != GameSettings.AUTOCONTINUE);
            return go.AddComponent<SettingsMenu>()
                .Set("_settingControlPrefab", PlayerLoop.CreatePrefab("SettingControl"))
                .Set("_controlsParent", Wiring.Child(go, "Controls").transform)
                .Set("_defaultSettings", Wiring.Add<Button>(go, "DefaultsButton"));
        }

        /// <summary>The persistent prefab: GameManager (scenes, skirmish level, loading UI, flags, campaigns) and the player's profile.</summary>
        public static GameObject BuildPersistentPrefab(LoadingUi loadingUi)
        {
            var prefab = PlayerLoop.CreatePrefab("PersistentManagers");
            var skirmish = ScriptableObject.CreateInstance<LevelData>()
                .Set("_title", "Skirmish")
                .Set("_opposingForces", new OpposingForceData[0])
                .Set("_sceneReference", Wiring.Scene(Skirmish));
            skirmish.name = "SkirmishLevelData";

            prefab.AddComponent<GameManager>()
                .Set("_baseScene", Wiring.Scene(Base))
                .Set("_menuScene", Wiring.Scene(Scenes.Menu))
                .Set("_skirmishLevelData", skirmish)
                .Set("_loadingUiPrefab", loadingUi)
                .Set("_flagSprites", Wiring.PerEnum(typeof(ArmyType), Wiring.Sprite()))
                .Set("_campaigns", new List<CampaignData> { CampaignAssets.Campaign });
            prefab.AddComponent<PlayerProfile>()
                .Set("_rankScores", new[] { 0, 20, 50, 100, 200, 400 })
                .Set("_rankNames", new[] { "Second Lieutenant", "First Lieutenant", "Captain", "Major", "Lieutenant Colonel", "Colonel" })
                .Set("_uniformScene", Wiring.Scene("Uniform"));
            prefab.AddComponent<AudioInitializer>()
                .Set("_audioMixer", new UnityEngine.Audio.AudioMixer())
                .Set("_channels", new List<AudioInitializer.Channel>
                {
                    new AudioInitializer.Channel { parameter = "MasterVolume", defaultValue = 1f },
                    new AudioInitializer.Channel { parameter = "MusicVolume", defaultValue = 0.7f },
                    new AudioInitializer.Channel { parameter = "SfxVolume", defaultValue = 1f },
                });
            return prefab;
        }

        public static LoadingUi BuildLoadingUiPrefab()
        {
            var prefab = PlayerLoop.CreatePrefab("LoadingUi");
            var bar = Wiring.Add<Image>(prefab, "ProgressBar");
            var text = Wiring.Add<Text>(prefab, "ProgressText");
            prefab.AddComponent<Canvas>();
            return prefab.AddComponent<LoadingUi>().Set("_progressBar", bar).Set("_progressText", text);
        }
    }
}
