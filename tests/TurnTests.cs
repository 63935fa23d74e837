// The turn loop (human, enemy, neutral), orders across turns, autosave and load, game over, camera and sound.
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class TurnTests : GameTest
    {
        [Fact]
        public void EndTurnAsksToConfirmAndTheNextTurnGrantsPointsAndActionPoints()
        {
            StartSkirmish("4242");
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            Unit unit = human.AllUnits.First(u => u.HasActionPoints);
            unit.ActionPoints.ConsumeAllPoints();
            human.LosePoliticalPoints(1000, PoliticalPointsCause.Political);
            Text label = Label("EndTurnButton");

            Skirmish.Click("EndTurnButton");
            PlayerLoop.RunFrame();
            Assert.Equal("CONFIRM", label.text);
            Assert.True(human.IsActive);
            Skirmish.Click("EndTurnButton");
            PlayerLoop.RunFrames(3);
            Assert.False(human.IsActive);
            Assert.True(UIManager.Instance.EnemyTurnDisplay.gameObject.activeSelf);

            Assert.True(Skirmish.RunUntil(() => Skirmish.HumanTurn(2)));
            PlayerLoop.RunFrame();
            Assert.Equal(9000 + 100, human.PoliticalPoints);
            Assert.Equal(Symbol.PP + " 9100", ((Text)UIManager.Instance.ResourceDisplay.Get("_politicalPointsText")).text);
            Assert.Equal(unit.ActionPoints.StartingPoints, unit.ActionPoints.AvailablePoints);
            Assert.True(unit.ActionPoints.HasAvailablePoints);
            Assert.False(UIManager.Instance.EnemyTurnDisplay.gameObject.activeSelf);
            Assert.Equal("END TURN", label.text);
        }

        [Fact]
        public void HotkeysCycleTheAvailableUnitsAndJumpToHeadquarters()
        {
            StartSkirmish("4242");
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            SelectionManager selection = SelectionManager.Instance;

            InputLines.Perform("key Period");
            Unit first = selection.SelectedUnit;
            Assert.Contains(first, human.AllUnits);
            InputLines.Perform("key Period");
            Unit second = selection.SelectedUnit;
            Assert.NotSame(first, second);
            InputLines.Perform("key Comma");
            Assert.Same(first, selection.SelectedUnit);
            InputLines.Perform("click right");
            PlayerLoop.RunFrame();
            Assert.Null(selection.SelectedObject);

            StrategyCamera camera = GameCamera.Instance.StrategyCamera;
            camera.JumpTo(Vector3.zero);
            PlayerLoop.RunFrames(30);
            InputLines.Perform("key F3");
            Vector3 hq = A11HumanPlayer.Instance.Headquaters.transform.position;
            Assert.Equal(hq, camera.TargetFocalPoint);
        }

        [Fact]
        public void AnOrderLongerThanATurnBecomesAMissionThatContinuesNextTurn()
        {
            StartSkirmish("4242");
            Cell start = FreeCell(TerrainType.Plains);
            Unit unit = Object.Instantiate(Prefabs.UsUnits[UnitType.Infantry].gameObject, start.Position, Quaternion.identity).GetComponent<Unit>();
            Assert.True(PlayerLoop.RunUntil(() => unit.State != CellObjectState.Initializing, 100));
            Cell target = CellManager.Instance.AllCells.Where(c => Free(c, TerrainType.Plains)).OrderBy(c => c.Coordinate.DistanceTo(start.Coordinate))
                .First(c => new UnitOrder(unit.MoveAction, start, c, c).TotalTurns == 2);

            SelectionManager.Instance.SelectObject(unit.SelectableObject);
            SelectionManager.Instance.SelectUnitAction(unit.MoveAction);
            Assert.True(unit.MoveAction.CalculatePath(unit.MoveAction.GetTargetAtCell(target)));
            unit.MoveAction.OnTargetClicked(unit.MoveAction.GetTargetAtCell(target));
            Assert.True(Skirmish.RunUntil(() => !CommandManager.Instance.IsCurrentlyExecuting && !unit.ActionPoints.HasAvailablePoints));
            Cell firstStop = unit.Cell;
            Assert.NotEqual(start, firstStop);
            Assert.NotEqual(target, firstStop);
            Assert.True(unit.AI.HasMission);

            EndTurn(2);
            PlayerLoop.RunFrame();
            Assert.Equal(firstStop, unit.Cell);
            Assert.Equal("CONTINUE", Label("EndTurnButton").text);
            Skirmish.Click("EndTurnButton");
            Assert.True(Skirmish.RunUntil(() => unit.Cell != firstStop && !CommandManager.Instance.IsCurrentlyExecuting));
            Assert.True(unit.Cell.Coordinate.DistanceTo(target.Coordinate) < firstStop.Coordinate.DistanceTo(target.Coordinate));
        }

        [Fact]
        public void EnemyTurnLaunchesMissionsUnlessTheDebugOptionDisablesThem()
        {
            StartSkirmish("4242");
            EnemyPlayer enemy = PlayerManager.Instance.EnemyPlayer;
            Assert.Empty(enemy.AllUnits);
            Random.InitState(3);
            EndTurn(2);
            Unit[] spawned = enemy.AllUnits.ToArray();
            Assert.NotEmpty(spawned);
            Assert.All(spawned, u => Assert.True(u.AI.HasMission));
            Assert.NotEmpty(Object.FindObjectsOfType<Mine>());
            Cell[] cells = spawned.Select(u => u.Cell).ToArray();

            Object.FindObjectOfType<DebugOptions>().Set("_disableEnemyMissions", true);
            EndTurn(3);
            Assert.All(enemy.AllUnits, u => Assert.Contains(u, spawned));
            Assert.Contains(spawned, u => u.Cell != cells[System.Array.IndexOf(spawned, u)]);
        }

        [Fact]
        public void NeutralTurnTicksVillagesAndTwoTurnsInDebtEndInADebriefedPoliticalDefeat()
        {
            StartSkirmish("15");
            Object.FindObjectOfType<PoliticalDefeat>().Set("_minConsecutiveTurns", 2);
            Village village = Object.FindObjectsOfType<Village>().First(v => v.IsConnectedToHighway
                && v.HeartsAndMinds < A11NeutralPlayer.Instance.ModifiedHighwayConnectionHeartsAndMindsMaximum);
            int hearts = village.HeartsAndMinds;
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            human.LosePoliticalPoints(10500, PoliticalPointsCause.Political);
            Random.InitState(3);

            NewspaperDialog newspaper = UIManager.Instance.NewspaperDialog;
            ClickEndTurn();
            Assert.True(Skirmish.RunUntil(() => newspaper.gameObject.activeSelf));
            Assert.True(PlayerManager.Instance.CurrentPlayer.IsNeutral);
            Assert.Equal("Congress threatens to cut funding", ((Text)newspaper.Get("_headlineText")).text);
            Assert.True(village.HeartsAndMinds > hearts);
            Assert.True(Skirmish.RunUntil(() => Skirmish.HumanTurn(2)));
            string save = SaveController.AutoSaveName;
            Assert.True(System.IO.File.Exists(save));
            PlayerPrefs.DeleteKey(PlayerProfile.PlayerPrefsKey);

            ClickEndTurn();
            Assert.True(Skirmish.RunUntil(() => GameManager.Instance.GameOver));
            DebriefDialog debrief = UIManager.Instance.DebriefDialog;
            Assert.True(debrief.gameObject.activeSelf);
            Assert.Equal("MISSION FAILED", ((Text)debrief.Get("_titleText")).text);
            Assert.Equal("Turns played: 3", ((Text)debrief.Get("_turnsText")).text);
            Assert.Contains("Win the hearts and minds of the province: Failed", ((Text)debrief.Get("_objectivesText")).text);
            Assert.True(PoliticalDefeat.Instance.IsPoliticalDefeat);
            Assert.False(System.IO.File.Exists(save));
            Assert.True(PlayerPrefs.HasKey(PlayerProfile.PlayerPrefsKey));
        }

        [Fact]
        public void EachRoundIsAutosavedAndLoadsBackAsTheSameGame()
        {
            StartSkirmish("4242");
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            human.LosePoliticalPoints(1234, PoliticalPointsCause.Political);
            Random.InitState(3);
            EndTurn(2);
            string save = SaveController.AutoSaveName;
            Assert.Equal(System.IO.Path.Combine(DataPath, "AUTOSAVE; Operation Helmand SKIRMISH.sav"), save);
            Assert.True(System.IO.File.Exists(save));
            string key = GameManager.Instance.SkirmishData.ToKeyCode();
            int points = human.PoliticalPoints;
            string units = Units(), villages = Villages();

            QuitAndContinue(2);
            Assert.NotSame(human, PlayerManager.Instance.HumanPlayer);
            Assert.Equal(key, GameManager.Instance.SkirmishData.ToKeyCode());
            Assert.Equal(points, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
            Assert.Equal(units, Units());
            Assert.Equal(villages, Villages());

            // With the Inspector's compression set, the next round is saved as GZip Base64 and loads back the same way.
            SaveController.Instance.Set("_compressSaves", true);
            EndTurn(3);
            Assert.False(System.IO.File.ReadAllText(save).StartsWith("{"));
            points = PlayerManager.Instance.HumanPlayer.PoliticalPoints;
            units = Units();
            QuitAndContinue(3);
            Assert.Equal(points, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
            Assert.Equal(units, Units());
        }

        [Fact]
        public void ALoadedCampaignKeepsItsCompletedObjectiveAndIsWonOnTime()
        {
            Play.Campaign(1);
            Scenario.Instance.GetObjective("reinforce").SetStatus(ScenarioStatus.Completed); // as the level's script sets it
            Play.EndTurn();
            string save = SaveController.AutoSaveName;
            Skirmish.Click("PauseButton");
            Assert.True(Skirmish.RunUntil(() => UIManager.Instance.PauseMenu.IsShowing));
            Skirmish.Click("QuitButton");
            Assert.True(PlayerLoop.RunUntil(() => DialogManager.HasInstance && DialogManager.Instance.TopDialog is MainMenu, 2000));
            SaveController.LoadGame(save); // as the load menu's select button does
            Assert.True(Skirmish.RunUntil(() => SaveController.HasInstance && SaveController.Instance.WasLoaded && Skirmish.HumanTurn(2)));

            Assert.True(Scenario.Instance.GetObjective("reinforce").IsCompleted);
            Play.EndTurn(); // the elders meet
            Assert.True(GameManager.Instance.GameOver);
            Assert.Equal(ScenarioStatus.Completed, Scenario.Instance.EvaluateScenarioStatus());
        }

        [Fact]
        public void TheCampaignMenusContinueLoadsTheElectionAndThePresidentsEffectOnce()
        {
            Play.Campaign(1);
            string nominee = UIManager.Instance.ElectionDialog.SelectedCandidate.DisplayName;
            Play.EndTurn();
            QuitAndContinue(2, campaign: true);
            Assert.Contains("Nominee: " + nominee, ((Text)UIManager.Instance.ElectionDialog.Get("_inProgressText")).text);

            PlayerLoop.RunUntil(() => { Play.Answer(new System.Collections.Generic.List<string>()); return !UIManager.Instance.IsShowingDialog; }, 100);
            GameObject.Find("Held").SetActive(false); // the elders do not meet: the level goes on
            Play.EndTurn(); // the president sworn in
            Assert.NotNull(Elections.Instance.President);
            string modifiers = JsonUtility.ToJson(Scenario.Instance);
            QuitAndContinue(3, campaign: true);
            Assert.Equal(modifiers, JsonUtility.ToJson(Scenario.Instance));
        }

        [Fact]
        public void ThePauseMenusRestartPlaysTheSameSkirmishAnew()
        {
            StartSkirmish("7");
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            InputLines.Perform("press PauseButton");
            InputLines.Perform("press RestartButton");
            Assert.True(Skirmish.RunUntil(() => Skirmish.HumanTurn(1) && PlayerManager.Instance.HumanPlayer != human));
            Assert.Equal(7, GameManager.Instance.SkirmishData.mapSeed);
        }

        /// <summary>Quits to the title menu and continues the autosave: the skirmish's from the title menu, the campaign's from the campaign menu.</summary>
        static void QuitAndContinue(int turn, bool campaign = false)
        {
            Skirmish.Click("PauseButton");
            Assert.True(Skirmish.RunUntil(() => UIManager.Instance.PauseMenu.IsShowing));
            Skirmish.Click("QuitButton");
            Assert.True(PlayerLoop.RunUntil(() => DialogManager.HasInstance && DialogManager.Instance.TopDialog is MainMenu, 2000));
            if (campaign)
            {
                Play.Tap("CampaignButton");
                Play.Tap(((Component)DialogManager.Instance.GetDialog<CampaignMenu>().Get("_continueButton")).gameObject);
            }
            else
                Skirmish.Click("ContinueButton");
            Assert.True(Skirmish.RunUntil(() => SaveController.HasInstance && SaveController.Instance.WasLoaded && Skirmish.HumanTurn(turn)));
        }

        static string Units()
        {
            return string.Join("; ", PlayerManager.Instance.AllPlayers.SelectMany(p => p.AllUnits).Select(u => u.name + " " + u.Cell.Coordinate).OrderBy(n => n));
        }

        static string Villages()
        {
            return string.Join("; ", Object.FindObjectsOfType<Village>().Select(v => v.GetComponent<Structure>().Cell.Coordinate + " " + v.HeartsAndMinds).OrderBy(n => n));
        }

        [Fact]
        public void CameraPansWithTheKeysZoomsWithTheWheelAndGoesToPlaces()
        {
            StartSkirmish("4242");
            StrategyCamera camera = GameCamera.Instance.StrategyCamera;
            Vector3 hq = A11HumanPlayer.Instance.Headquaters.transform.position;
            Assert.True(Vector3.Distance(hq, camera.FocalTargetPoint) < 1f);

            Vector3 before = camera.FocalTargetPoint;
            Hold(KeyCode.RightArrow);
            Vector3 panned = camera.FocalTargetPoint;
            Assert.True(Mathf.Abs(panned.x - before.x) > 1f);
            Hold(KeyCode.W);
            Assert.True(Mathf.Abs(camera.FocalTargetPoint.z - panned.z) > 1f);

            float zoomed = camera.ProportionZoomed;
            Input.SetAxis("Mouse ScrollWheel", 0.1f);
            PlayerLoop.RunFrames(30);
            Input.SetAxis("Mouse ScrollWheel", 0f);
            Assert.True(camera.ProportionZoomed > zoomed);

            Vector3 village = Object.FindObjectOfType<Village>().transform.position;
            GameCamera.Instance.GoTo(village);
            Assert.True(PlayerLoop.RunUntil(() => Vector3.Distance(village, camera.FocalTargetPoint) < 1f, 600));

            Unit unit = PlayerManager.Instance.HumanPlayer.AllUnits[0];
            FollowCamera.Instance.Target = unit.transform;
            PlayerLoop.RunFrame();
            Assert.Equal(unit.transform.position, camera.TargetFocalPoint);
        }

        [Fact]
        public void SoundsPlayFromTheirPrototypesInPooledSourcesUnlessMuted()
        {
            PlayerPrefs.SetInt("soundMuted", 1);
            try
            {
                StartSkirmish("4242");
                Assert.Equal(0f, AudioListener.volume);
                SoundFactory.Mute = false;
                Assert.Equal(1f, AudioListener.volume);
                Assert.Equal(0, PlayerPrefs.GetInt("soundMuted"));

                ClickEndTurn();
                AudioSource played = Assert.Single(Playing("SFX_End_Turn"));
                Assert.True(PlayerLoop.RunUntil(() => !played.gameObject.activeSelf, 200));
                SoundFactory.Prefetch("SFX_End_Turn").Play();
                Assert.Same(played, Assert.Single(Playing("SFX_End_Turn")));

                VoiceOverManager.PushVO("Bark_Enemy_Destroyed");
                VoiceOverManager.PushVO("Bark_Enemy_Destroyed");
                PlayerLoop.RunFrame();
                AudioSource bark = Assert.Single(Playing("Bark_Enemy_Destroyed"));
                Assert.True(PlayerLoop.RunUntil(() => !bark.isPlaying, 200));
                PlayerLoop.RunFrames(2);
                Assert.Empty(Playing("Bark_Enemy_Destroyed"));
            }
            finally
            {
                AudioListener.volume = 1f;
            }
        }

        [Fact]
        public void ScenarioStatusFollowsTheObjectivesAndTheTurnLimit()
        {
            StartSkirmish("4242");
            Scenario scenario = Scenario.Instance;
            var objectives = (System.Collections.Generic.List<ScenarioObjective>)scenario.Get("_scenarioObjectives");
            ScenarioObjective hold = objectives[0], other = new ScenarioObjective();
            objectives.Add(other);
            Assert.Equal(ScenarioStatus.Pending, scenario.EvaluateScenarioStatus());
            scenario.Set("_maxTurns", 0);
            Assert.Equal(ScenarioStatus.Failed, scenario.EvaluateScenarioStatus());

            scenario.Set("_maxTurns", 1);
            hold.SetState(ScenarioStatus.Completed, true);
            Assert.Equal(ScenarioStatus.Pending, scenario.EvaluateScenarioStatus());
            other.SetState(ScenarioStatus.Failed, true);
            Assert.Equal(ScenarioStatus.Failed, scenario.EvaluateScenarioStatus());
            other.SetState(ScenarioStatus.Completed, true);
            Assert.Equal(ScenarioStatus.Completed, scenario.EvaluateScenarioStatus());
            scenario.Set("_maxTurns", 0);
            Assert.Equal(ScenarioStatus.Completed, scenario.EvaluateScenarioStatus());
            Assert.False(GameManager.Instance.GameOver);
        }

        [Fact]
        public void EnemyMissionsPlantIedsAndOpiumIntimidateVillagesAndAttackWaterworksAndBrokenDownVehicles()
        {
            StartSkirmish("15");
            A11EnemyPlayer enemy = A11EnemyPlayer.Instance.Set("_militiaSpawnProbability", 50).Set("_militiaSpawnAttempts", 1).Set("_talibanSpawnProbability", 50)
                .Set("_talibanMissionProbabilities", new[] { 0f, 0f, 1f }).Set("_talibanInfrastructureTargetProbabilities", new[] { 1f, 0f, 0f });
            Village village = Object.FindObjectsOfType<Village>().OrderBy(v => v.transform.position.x).Last(); // the Taliban come from the east
            Cell[] east = CellManager.Instance.GetNeighbours(village.Structure.Cell).Where(c => Free(c, TerrainType.Plains)).ToArray();
            Waterworks waterworks = Object.Instantiate(Prefabs.Waterworks, east[0].Position, Quaternion.identity).GetComponent<Waterworks>();
            var edge = CellManager.Instance.GetEdgeCells(Cardinal4.East);
            Cell stop = CellManager.Instance.AllCells.First(c => Free(c, TerrainType.Plains) && edge.Min(e => e.Coordinate.DistanceTo(c.Coordinate)) == 5); // out of sight of the Taliban's way in
            Unit mrap = Object.Instantiate(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle].gameObject, stop.Position, Quaternion.identity).GetComponent<Unit>();
            Assert.True(PlayerLoop.RunUntil(() => mrap.State != CellObjectState.Initializing, 100));
            mrap.GetComponent<FuelConsumer>().Set("_currentStockAmount", 0);
            Random.InitState(3);

            var targets = new System.Collections.Generic.Dictionary<System.Type, ITargetable>();
            int turn = 1;
            foreach (MilitiaMissionType type in new[] { MilitiaMissionType.IED, MilitiaMissionType.Opium, MilitiaMissionType.Intimidation })
            {
                var odds = new float[3];
                odds[(int)type] = 1f;
                enemy.Set("_militiaMissionProbabilities", odds);
                EndTurn(++turn);
                enemy.Set("_talibanSpawnAttempts", 0);
                foreach (Unit unit in enemy.AllUnits)
                {
                    var mission = (UnitMission)unit.AI.Get("_primaryMission");
                    if (mission != null && !targets.ContainsKey(mission.GetType()))
                        targets[mission.GetType()] = ((TargetableUnitActionCommand)mission.CommandList.Last()).Target;
                }
            }
            Assert.True(mrap.Health.IsBrokenDown);
            Assert.Same(waterworks.Structure, targets[typeof(EnemyDirectAttackMission)]);
            var ied = (Cell)targets[typeof(MilitiaIEDMission)];
            var opium = (Cell)targets[typeof(MilitiaOpiumMission)];
            Assert.IsType<Structure>(targets[typeof(MilitiaIntimidationMission)]);

            enemy.Set("_militiaSpawnAttempts", 0);
            for (int more = 0; more < 8 && !(ied.HasMine && Intimidated(turn) && waterworks.IsBroken && mrap.Health.CurrentHealth < 2); more++)
                EndTurn(++turn);
            Assert.True(ied.HasMine);
            Assert.True(opium.IsMountainBase && !opium.HasStructure); // the opium field is far off in the hills: the militia is on its way
            Assert.True(Intimidated(turn));
            Assert.True(waterworks.IsBroken);
            Assert.True(mrap.Health.CurrentHealth < 2); // out of fuel it lost a point, then the Taliban sent to it hit it
        }

        [Fact]
        public void TheHandoverLaunchesTheTalibanWaterworksOffensive()
        {
            StartSkirmish("15");
            SecurityHandover.Instance.Set("_withdrawOnTurn", 1);
            A11EnemyPlayer.Instance.Set("_militiaSpawnAttempts", 0).Set("_talibanSpawnAttempts", 0);
            Random.InitState(3);
            EndTurn(2);
            // No coalition waterworks to strike: the offensive sends one fighter and one technical to lie in ambush.
            Unit[] sent = PlayerManager.Instance.EnemyPlayer.AllUnits.OrderBy(u => u.name).ToArray();
            Assert.Equal(new[] { "Taliban Fighters", "Technical" }, sent.Select(u => u.Title));
            Assert.All(sent, u => Assert.IsType<EnemyAmbushMission>(u.AI.Get("_primaryMission")));
        }

        static bool Intimidated(int turns)
        {
            return Enumerable.Range(1, turns).Sum(t => History.Instance.GetHeartsAndMindsDelta(t, HeartsAndMindsCause.Intimidation)) < 0;
        }

        static AudioSource[] Playing(string clip)
        {
            return Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null && s.clip.name == clip).ToArray();
        }

        static void Hold(KeyCode key)
        {
            Input.SetKey(key, true);
            PlayerLoop.RunFrames(30);
            Input.SetKey(key, false);
            PlayerLoop.RunFrames(30);
        }

        static void ClickEndTurn()
        {
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            for (int click = 0; click < 3 && human.IsActive; click++)
            {
                Skirmish.Click("EndTurnButton");
                PlayerLoop.RunFrame();
            }
        }

        static void EndTurn(int next)
        {
            for (int click = 0; click < 3 && Skirmish.HumanTurn(next - 1); click++)
            {
                Skirmish.Click("EndTurnButton");
                PlayerLoop.RunFrame();
            }
            Assert.True(Skirmish.RunUntil(() => Skirmish.HumanTurn(next)));
        }

        static Cell FreeCell(TerrainType terrain)
        {
            Cell hq = A11HumanPlayer.Instance.Headquaters.GetComponent<Structure>().Cell;
            return CellManager.Instance.AllCells.Where(c => Free(c, terrain) && CellManager.Instance.GetNeighbours(c).All(n => Free(n, terrain)))
                .OrderBy(c => c.Coordinate.DistanceTo(hq.Coordinate)).First();
        }

        static bool Free(Cell cell, TerrainType terrain)
        {
            return cell.TerrainType == terrain && !cell.HasStructure && !cell.HasMine && cell.GetAllUnits().Count == 0;
        }

        internal static void StartSkirmish(string seed)
        {
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);
            Skirmish.Click("SkirmishButton");
            PlayerLoop.RunFrames(2);
            ((InputField)DialogManager.Instance.GetDialog<SkirmishMenu>().Get("_mapSeed")).text = seed;
            Skirmish.Click("StartButton");
            Assert.True(Skirmish.RunUntil(() => Skirmish.HumanTurn(1)));
            Assert.True(Skirmish.RunUntil(() => !UIManager.Instance.IsShowingDialog && !CommandManager.Instance.IsCurrentlyExecuting));
        }

        static Text Label(string button)
        {
            return Object.FindObjectsOfType<Button>().First(b => b.name == button).GetComponentInChildren<Text>();
        }
    }
}

