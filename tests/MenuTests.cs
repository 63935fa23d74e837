// The title menu's jobs: persistent managers, dialog navigation, skirmish setup and its map code, continue and load, settings.
using System.IO;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests : GameTest
    {
        [Fact]
        public void MenuSpawnsPersistentManagersOnceAndSetsTheVolumes()
        {
            PlayerPrefs.SetFloat("MusicVolume", 0.25f);
            OpenMenu();
            Assert.Equal("Version " + Application.version, GameObject.Find("VersionLabel").GetComponent<Text>().text);
            GameManager manager = GameManager.Instance;
            Assert.Equal(RetroMath.VolumeToDB(0.25f), Volume("MusicVolume"));
            Assert.Equal(RetroMath.VolumeToDB(1f), Volume("MasterVolume"));

            OpenMenu();
            Assert.Same(manager, Assert.Single(Object.FindObjectsOfType<GameManager>()));
            Assert.Single(Object.FindObjectsOfType<PlayerProfile>());
            Assert.Same(CampaignData(), manager.CampaignData);
        }

        [Fact]
        public void TitleMenuNavigatesBetweenDialogs()
        {
            OpenMenu();
            DialogManager dialogs = DialogManager.Instance;
            var main = dialogs.GetDialog<MainMenu>();
            Assert.Same(main, dialogs.TopDialog);
            Assert.True(main.gameObject.activeInHierarchy);
            Assert.False(dialogs.GetDialog<SkirmishMenu>().gameObject.activeSelf);

            Click("SkirmishButton");
            Assert.Same(dialogs.GetDialog<SkirmishMenu>(), dialogs.TopDialog);
            Assert.True(dialogs.GetDialog<SkirmishMenu>().gameObject.activeInHierarchy);
            Assert.False(main.gameObject.activeSelf);

            Click("BackButton");
            Assert.Same(main, dialogs.TopDialog);
            Assert.True(main.IsShowing);
            Assert.False(dialogs.GetDialog<SkirmishMenu>().IsShowing);
        }

        [Fact]
        public void MenuOpensAndClosesItsAnimator()
        {
            var menu = new GameObject("Menu").AddComponent<Menu>();
            Animator animator = Wiring.Add<Animator>(menu.gameObject, "Panel");
            menu.OnShow();
            Assert.True(animator.GetBool("Open"));
            menu.OnHide();
            Assert.False(animator.GetBool("Open"));
        }

        [Fact]
        public void DialogStackFollowsDialogTypes()
        {
            OpenMenu();
            DialogManager dialogs = DialogManager.Instance;
            Dialog main = dialogs.GetDialog<MainMenu>(), skirmish = dialogs.GetDialog<SkirmishMenu>();
            Dialog single = dialogs.GetDialog<LoadMenu>().Set("_dialogType", DialogType.SinglePopup);
            Dialog multi = dialogs.GetDialog<SettingsMenu>().Set("_dialogType", DialogType.MultiPopup);
            void Showing(params Dialog[] shown)
            {
                foreach (Dialog d in new[] { main, skirmish, single, multi })
                    Assert.True(System.Array.IndexOf(shown, d) >= 0 == d.IsShowing, d.name);
            }

            dialogs.GoToDialog(skirmish);
            Showing(skirmish);
            dialogs.GoToDialog(multi);
            Showing(skirmish, multi);
            dialogs.GoToDialog(single);
            Showing(skirmish, single);
            dialogs.GoToDialog(multi);
            Showing(skirmish, single, multi);
            Assert.Same(multi, dialogs.TopDialog);
            dialogs.GoToDialog(single);
            Showing(skirmish, single);
            dialogs.CloseDialog(single);
            Showing(skirmish);
            Assert.Same(skirmish, dialogs.TopDialog);

            dialogs.GoToDialog(multi);
            dialogs.GoBackDialog();
            Showing(skirmish);
            dialogs.GoBackDialog();
            Showing(main);
            dialogs.GoBackDialog();
            Showing(main);
            Assert.Same(main, dialogs.TopDialog);

            dialogs.GoToDialog(skirmish);
            dialogs.GoToDialog(single);
            dialogs.GoToDialog(main);
            Showing(main);
            dialogs.GoBackDialog();
            Assert.Same(main, dialogs.TopDialog);
        }

        [Fact]
        public void MapCodeRoundTripsAndRejectsBadInput()
        {
            var data = new SkirmishData { mapSeed = -123456789, victoryType = SkirmishData.VictoryType.Hearts_And_Minds, turnCount = SkirmishData.TurnCount.Unlimited,
                terrainType = SkirmishData.TerrainType.Mountainous, weather = SkirmishData.WeatherType.Severe, startingHeartsAndMinds = SkirmishData.StartingHeartsAndMinds._40,
                startingPoliticalPoints = SkirmishData.StartingPoliticalPoints._5000, politicalDefeat = SkirmishData.ToggleType.Off, elections = SkirmishData.ToggleType.On };
            string code = data.ToKeyCode();
            Assert.Equal(12, code.Length);
            var back = new SkirmishData(code.ToUpper());
            Assert.Equal(data.GetDetails(), back.GetDetails());
            Assert.Equal(code, back.ToKeyCode());
            Assert.Equal(1 << 27, new SkirmishData("1").mapSeed);
            Assert.False(new SkirmishData().FromKeyCode("ILL0"));

            OpenMenu();
            Click("SkirmishButton");
            var menu = DialogManager.Instance.GetDialog<SkirmishMenu>();
            var input = (InputField)menu.Get("_mapCodeInput");
            Assert.Equal('A', input.onValidateInput("", 0, 'a'));
            Assert.Equal('\0', input.onValidateInput("", 0, 'o'));
            input.onEndEdit.Invoke(code);
            Assert.True(Child(menu, "TurnCount", "Unlimited").GetComponent<Toggle>().isOn);
            Assert.False(Child(menu, "TurnCount", "").GetComponentInParent<CanvasGroup>().interactable);
            Tap(Child(menu, "VictoryType", "Number Of Turns"));
            Assert.True(Child(menu, "TurnCount", "").GetComponentInParent<CanvasGroup>().interactable);

            input.onEndEdit.Invoke("BAD-CODE");
            Assert.True(Child(menu, "TurnCount", "60").GetComponent<Toggle>().isOn);
            Assert.True(Child(menu, "TerrainType", "Mixed").GetComponent<Toggle>().isOn);
            Assert.Equal(12, input.text.Length);
            Assert.Equal(menu.GetSkirmishData().ToKeyCode().ToUpper(), input.text);
        }

        [Fact]
        public void SkirmishOptionsMakeTheMapCodeAndStartTheSkirmish()
        {
            OpenMenu();
            Click("SkirmishButton");
            var menu = DialogManager.Instance.GetDialog<SkirmishMenu>();
            var code = (InputField)menu.Get("_mapCodeInput");

            Tap(Child(menu, "TerrainType", "Plains"));
            Tap(Child(menu, "TurnCount", "100"));
            Assert.Equal(12, code.text.Length);
            var chosen = new SkirmishData(code.text);
            Assert.Equal(SkirmishData.TerrainType.Plains, chosen.terrainType);
            Assert.Equal(SkirmishData.TurnCount._100, chosen.turnCount);
            Assert.Equal(((InputField)menu.Get("_mapSeed")).text, chosen.mapSeed.ToString());

            var typed = new SkirmishData { mapSeed = 4242, terrainType = SkirmishData.TerrainType.Mountainous, turnCount = SkirmishData.TurnCount._45,
                startingHeartsAndMinds = SkirmishData.StartingHeartsAndMinds._40, startingPoliticalPoints = SkirmishData.StartingPoliticalPoints._5000 };
            code.text = typed.ToKeyCode().ToUpper();
            code.onEndEdit.Invoke(code.text);
            Assert.Equal("4242", ((InputField)menu.Get("_mapSeed")).text);
            Assert.True(Child(menu, "TerrainType", "Mountainous").GetComponent<Toggle>().isOn);
            Assert.False(Child(menu, "TerrainType", "Plains").GetComponent<Toggle>().isOn);

            Click("StartButton");
            Assert.True(PlayerLoop.RunUntil(() => GameManager.Instance.HasGameBeenStarted, 20000));
            Assert.Equal(typed.ToKeyCode(), GameManager.Instance.SkirmishData.ToKeyCode());
            Assert.Equal(MenuScene.Skirmish, SceneManager.GetActiveScene().name);
            Assert.Equal(45, Scenario.Instance.MaxTurns);
            Assert.All(Object.FindObjectsOfType<Village>(), v => Assert.Equal(40, v.HeartsAndMinds));
        }

        [Fact]
        public void ClassicButtonRestoresTheClassicOptions()
        {
            OpenMenu();
            Click("SkirmishButton");
            var menu = DialogManager.Instance.GetDialog<SkirmishMenu>();
            Tap(Child(menu, "VictoryType", "Hearts And Minds"));
            Tap(Child(menu, "StartingPoliticalPoints", "5000"));
            Click("ClassicButton");
            Assert.True(Child(menu, "VictoryType", "Number Of Turns").GetComponent<Toggle>().isOn);
            Assert.True(Child(menu, "StartingPoliticalPoints", "10000").GetComponent<Toggle>().isOn);
            Assert.Equal(SkirmishData.VictoryType.Number_Of_Turns, menu.GetSkirmishData().victoryType);
        }

        [Fact]
        public void ContinueButtonLoadsTheAutosave()
        {
            string save = PlayFirstRoundAndQuit(out string key);
            Click("ContinueButton");
            Assert.True(PlayerLoop.RunUntil(() => GameManager.Instance.HasGameBeenStarted && SaveController.HasInstance && SaveController.Instance.WasLoaded, 20000));
            Assert.Equal(MenuScene.Skirmish, SceneManager.GetActiveScene().name);
            Assert.Equal(key, GameManager.Instance.SkirmishData.ToKeyCode());
            Assert.Equal(2, PlayerManager.Instance.HumanPlayer.CurrentTurn);
            Assert.True(File.Exists(save));
        }

        [Fact]
        public void LoadMenuListsDeletesAndLoadsSaves()
        {
            string save = PlayFirstRoundAndQuit(out string key);
            string copy = SaveController.GetFilePath("Backup - 2");
            File.Copy(save, copy);
            Click("LoadButton");
            LoadButton[] entries = DialogManager.Instance.GetDialog<LoadMenu>().GetComponentsInChildren<LoadButton>();
            Assert.Equal(2, entries.Length);
            LoadButton backup = System.Array.Find(entries, e => e.FilePath == copy);
            Assert.Equal("Backup", ((Text)backup.Get("_text")).text);
            Assert.Equal("Turn: 2", ((Text)backup.Get("_turn")).text);
            Assert.Equal("AUTOSAVE: Operation Helmand SKIRMISH", ((Text)System.Array.Find(entries, e => e.FilePath == save).Get("_text")).text);
            Assert.False(((Button)DialogManager.Instance.GetDialog<LoadMenu>().Get("_selectButton")).interactable);

            Tap(backup.gameObject);
            Click("DeleteButton");
            Assert.False(File.Exists(copy));
            entries = DialogManager.Instance.GetDialog<LoadMenu>().GetComponentsInChildren<LoadButton>();
            Assert.Equal(save, Assert.Single(entries).FilePath);

            Tap(entries[0].gameObject);
            Click("SelectButton");
            Assert.True(PlayerLoop.RunUntil(() => GameManager.Instance.HasGameBeenStarted && SaveController.HasInstance && SaveController.Instance.WasLoaded, 20000));
            Assert.Equal(key, GameManager.Instance.SkirmishData.ToKeyCode());
            Assert.Equal(2, PlayerManager.Instance.HumanPlayer.CurrentTurn);
        }

        /// <summary>Starts a skirmish from the menu, ends the first turn (the game autosaves), and quits to the title menu through the pause menu.</summary>
        static string PlayFirstRoundAndQuit(out string key)
        {
            OpenMenu();
            Click("SkirmishButton");
            ((InputField)DialogManager.Instance.GetDialog<SkirmishMenu>().Get("_mapSeed")).text = "7";
            Click("StartButton");
            Assert.True(RunUntil(() => HumanTurn(1)));
            key = GameManager.Instance.SkirmishData.ToKeyCode();
            for (int click = 0; click < 3 && HumanTurn(1); click++)
                Click("EndTurnButton");
            Assert.True(RunUntil(() => HumanTurn(2) && !UIManager.Instance.IsShowingDialog));
            string save = SaveController.AutoSaveName;
            Assert.True(File.Exists(save));
            Click("PauseButton");
            Click("QuitButton");
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Menu && DialogManager.HasInstance, 2000));
            PlayerLoop.RunFrames(2);
            return save;
        }

        internal static bool HumanTurn(int turn)
        {
            return PlayerManager.HasInstance && PlayerManager.Instance.HasCurrentPlayer && PlayerManager.Instance.HumanPlayer.IsActive
                && PlayerManager.Instance.HumanPlayer.CurrentTurn == turn && !CommandManager.Instance.IsCurrentlyExecuting;
        }

        /// <summary>Runs frames until done; a popup that opens meanwhile is closed with Escape, as a player would.</summary>
        internal static bool RunUntil(System.Func<bool> done)
        {
            for (int frame = 0; frame < 20000 && !done(); frame++)
            {
                bool popup = UIManager.HasInstance && UIManager.Instance.IsShowingDialog;
                Input.SetKey(KeyCode.Escape, popup);
                PlayerLoop.RunFrame();
                Input.SetKey(KeyCode.Escape, false);
                if (popup)
                    PlayerLoop.RunFrame();
            }
            return done();
        }

        [Fact]
        public void SettingsDefaultsAndDifficulty()
        {
            PlayerPrefs.SetFloat("MusicVolume", 0.25f);
            PlayerPrefs.SetInt(GameSettings.USENATOICONS, 0);
            PlayerPrefs.SetInt(GameSettings.DIFFICULTY, (int)Difficulty.Hard);
            OpenMenu();
            Click("SettingsButton");
            Slider music = GameObject.Find("MusicVolume").GetComponent<Slider>();
            Toggle nato = GameObject.Find(GameSettings.USENATOICONS).GetComponent<Toggle>();
            Assert.Equal(0.25f, music.value);
            Assert.False(nato.isOn);
            music.value = 0.5f;
            Assert.Equal(RetroMath.VolumeToDB(0.5f), Volume("MusicVolume"));
            Click("DefaultsButton");
            Assert.False(PlayerPrefs.HasKey(GameSettings.USENATOICONS));
            Assert.False(PlayerPrefs.HasKey(GameSettings.DIFFICULTY));
            Assert.Equal(Difficulty.Normal, GameSettings.difficulty);
            Assert.Equal(0.7f, PlayerPrefs.GetFloat("MusicVolume"));
            Assert.Equal(RetroMath.VolumeToDB(0.7f), Volume("MusicVolume"));
            Assert.Equal(0.7f, music.value);
            Assert.True(nato.isOn);
            Assert.False(GameObject.Find(GameSettings.AUTOCONTINUE).GetComponent<Toggle>().isOn);
            nato.isOn = false;
            Assert.False(GameSettings.useNatoIcons);

            Click("BackButton");
            Click("SkirmishButton");
            Click("StartButton");
            Assert.True(PlayerLoop.RunUntil(() => GameManager.Instance.HasGameBeenStarted, 20000));
            int combat = Scenario.Instance.EnemyCombatModifier;
            GameSettings.difficulty = Difficulty.Hard;
            PlayerLoop.RunFrames(2);
            Assert.Equal(combat + 1, Scenario.Instance.EnemyCombatModifier);
            GameSettings.difficulty = Difficulty.Easy;
            PlayerLoop.RunFrames(2);
            Assert.Equal(combat - 1, Scenario.Instance.EnemyCombatModifier);
            Assert.Equal((int)Difficulty.Easy, PlayerPrefs.GetInt(GameSettings.DIFFICULTY));
        }

        static float Volume(string channel)
        {
            var mixer = (UnityEngine.Audio.AudioMixer)AudioInitializer.Instance.Get("_audioMixer");
            Assert.True(mixer.GetFloat(channel, out float value));
            return value;
        }

        static CampaignData CampaignData()
        {
            return GameManager.Instance.Campaigns[0];
        }

        internal static void OpenMenu()
        {
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);
        }

        static GameObject Child(Component parent, string row, string option)
        {
            Transform options = parent.transform.Find(row).Find("Options");
            return (option.Length > 0 ? options.Find(option) : options).gameObject;
        }

        /// <summary>A left click on a UI object, as the EventSystem delivers it.</summary>
        internal static void Tap(GameObject target)
        {
            InputLines.Tap(target);
            PlayerLoop.RunFrame();
        }

        internal static void Click(string name)
        {
            foreach (Button button in Object.FindObjectsOfType<Button>())
            {
                if (button.name == name && button.gameObject.activeInHierarchy)
                {
                    Tap(button.gameObject);
                    return;
                }
            }
            Assert.Fail("no active button " + name);
        }
    }
}
