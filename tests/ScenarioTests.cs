// Build preview, elections, newspapers, handover, storm and time of day, intel map, scenario scripting, and the Play helper that drives a mission from the menus.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ScenarioTests : GameTest
    {
        [Fact]
        public void FirstLightScriptSpawnsLogsAndCompletesObjectivesOnItsTurns()
        {
            Play.Campaign(1);
            Assert.Equal(GameObject.Find("PatrolZone").transform.position, Camera.main.GetComponent<StrategyCamera>().TargetFocalPoint); // FocusGameCamera, not the HQ
            Assert.Single(Play.Units("Patrol Alpha"));
            Assert.Contains("Operation First Light: the district elders meet on turn 3. Reinforcements arrive on turn 2.", Play.EventLog());
            Assert.Contains("Reinforcements", Play.Notices(2));
            var arrival = GameObject.Find("Reinforcements").GetComponent<ScenarioEvents.OnPlayerTurn>();
            Assert.True(arrival.enabled);

            Play.EndTurn();
            Assert.Equal(2, Play.Units("Reinforcement").Count);
            Assert.Contains("Two rifle platoons have reached the headquarters.", Play.EventLog());
            Assert.False(arrival.enabled);
            Assert.Contains("{\"name\":\"OnPlayerTurn.ElectionAndStorm\",\"enabled\":false", System.IO.File.ReadAllText(SaveController.AutoSaveName));
            Assert.Equal(ScenarioStatus.Pending, Scenario.Instance.GetObjective("reinforce").ScenarioStatus);

            Play.EndTurn();
            Assert.Equal(2, Play.Units("Reinforcement").Count);
            Assert.Equal(ScenarioStatus.Completed, Scenario.Instance.GetObjective("reinforce").ScenarioStatus);
            ObjectiveElement shown = Object.FindObjectOfType<ObjectiveDisplay>().GetComponentsInChildren<ObjectiveElement>()[0];
            Assert.Same(shown.Get("_completedSprite"), ((Image)shown.Get("_statusImage")).sprite);
        }

        [Fact]
        public void OnlyTheHeadquartersFallingLosesTheMission()
        {
            Play.Campaign(1);
            Structure hq = Object.FindObjectOfType<Headquarters>().Structure;
            var bases = Object.FindObjectsOfType<Structure>().Where(s => s.GetComponent<Village>() != null || s == hq).Select(s => s.Cell.Coordinate).ToList();
            Unit mrap = OrderTests.Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], OrderTests.FreeCell(TerrainType.Plains, c => bases.All(b => b.DistanceTo(c.Coordinate) > 6)));
            Cell site = OrderTests.Neighbour(mrap.Cell);
            OrderTests.Order(mrap, mrap.GetComponent<BuildFOBAction>(), site);
            Menu(site.Structure.Health, "Kill");
            Play.Settle();
            Assert.Equal(ScenarioStatus.Pending, Scenario.Instance.GetObjective("hold").ScenarioStatus);
            Menu(hq.Health, "Kill");
            Play.Settle();
            Assert.Equal(ScenarioStatus.Failed, Scenario.Instance.GetObjective("hold").ScenarioStatus);
        }

        [Fact]
        public void LongNightIsWonByAnApacheThatFliesToTheCaveAndStrikesItEachTurn()
        {
            Play.Campaign(2);
            const string readme = "press CloseButton\nmouse 960 540\nclick\npress BuildButton(Clone) 5\nwait 10\npress DegarrisonButton 5\nwait 60\nhold RightArrow\nwait 10\nrelease RightArrow\nwait 30\nmouse 524 798\nclick\nwait 300\nmouse 1638 624\nclick\nwait 300\nkey Return\nkey Return\nwait 600\npress CloseButton\npress _popupGuardButton\nmouse 979 624\nclick\nwait 60\nmouse 1638 624\nclick\nwait 300\nmouse 1638 624\nclick\nwait 300\nkey Return\nkey Return\nwait 600\npress CloseButton\nmouse 960 624\nclick\nwait 60\nmouse 1438 963\nclick\nwait 600\nkey Return\nkey Return\nwait 600\npress CloseButton\nmouse 1044 1028\nclick\nwait 60\nmouse 1116 1028\nclick\nwait 600\nkey Return\nkey Return\nwait 600\npress CloseButton\nmouse 1044 1028\nclick\nwait 60\nmouse 1116 1028\nclick\nwait 600"; // the README's winning lines
            foreach (string line in readme.Split('\n').Skip(1)) // the intel map is closed already
                InputLines.Perform(line);
            Assert.True(GameManager.Instance.GameOver);
            Assert.Equal(5, PlayerManager.Instance.HumanPlayer.CurrentTurn);
            Assert.Equal(ScenarioStatus.Completed, Scenario.Instance.GetObjective("cave").ScenarioStatus);
        }

        [Fact]
        public void ElectionNomineeIsChosenAndThePresidentSwornIn()
        {
            Assert.Contains(Play.Campaign(1), s => s.StartsWith("election: "));
            Assert.True(Elections.Instance.ElectionInProgress);
            Assert.Contains("Election result", Play.Notices(2));
            Play.EndTurn();
            List<string> seen = Play.EndTurn();
            ElectionCandidate president = Elections.Instance.President;
            Assert.NotNull(president);
            Assert.False(Elections.Instance.ElectionInProgress);
            Assert.Contains("ElectionNewspaperDialog: " + president.ElectedHeadline, seen);
        }

        [Fact]
        public void PapersAndTheStormArriveOnTurnTwoAsTheSunMoves()
        {
            Play.Campaign(1);
            Assert.Contains("Incoming Storm", Play.Notices(2));
            Assert.Equal(0f, TerrainManager.Instance.StormAlpha);
            Vector3 sun = GameObject.Find("Sun").transform.localEulerAngles;
            int points = PlayerManager.Instance.HumanPlayer.PoliticalPoints;

            List<string> seen = Play.EndTurn();
            string news = seen.Single(s => s.StartsWith("NewspaperDialog"));
            int change = news.Contains("Congress praises the aid effort") ? 500 : news.Contains("Civilian casualties spark outrage") ? -300 : 0;
            Assert.NotEqual(0, change);
            Assert.Equal(points + 100 + change, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
            Assert.Equal(1f, TerrainManager.Instance.StormAlpha);
            Assert.Equal(1f, Shader.GetGlobalFloat("GlobalStormAlpha"));
            Assert.False(PlayerManager.Instance.HumanPlayer.GetAbility<AirstrikePlayerAbility>().IsAvailable);
            PlayerLoop.RunFrames(50);
            Assert.True(Scenario.Instance.TimeOfDay.CurrentTime > Scenario.Instance.MapStartTimeOfDay);
            Assert.NotEqual(sun, GameObject.Find("Sun").transform.localEulerAngles);
        }

        [Fact]
        public void HandoverWithdrawsCoalitionUnitsOnItsTurnAndThenStopsEvaluating()
        {
            Play.Skirmish("15");
            SecurityHandover handover = SecurityHandover.Instance.Set("_withdrawOnTurn", 2);
            Play.EndTurn();
            Assert.Equal(2, Play.Units("Rifle Platoon").Count);
            Assert.Equal(ArmyType.USArmy, Object.FindObjectOfType<Headquarters>().Structure.Army);
            Assert.Contains("NewspaperDialog: Province handed over", Play.EndTurn());
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            Assert.DoesNotContain(human.AllUnits, u => u.Army == ArmyType.USArmy);
            Assert.Empty(Play.Units("Rifle Platoon"));
            Assert.Equal(ArmyType.AfghanArmy, Assert.Single(human.AllUnits).Army);
            Assert.Equal(ArmyType.AfghanArmy, Object.FindObjectOfType<Headquarters>().Structure.Army);
            var block = new MaterialPropertyBlock();
            Object.FindObjectOfType<Headquarters>().GetComponentInChildren<FlagRenderer>().GetComponentInChildren<Renderer>().GetPropertyBlock(block);
            Assert.Same(InkPot.Instance.GetArmyFlagTexture(ArmyType.AfghanArmy), block.GetTexture("_MainTex"));
            var listeners = (List<System.Delegate>)typeof(UnityEngine.Events.UnityEventBase).GetField("_listeners", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(PlayerManager.Instance.NeutralPlayer.onTurnStart);
            Assert.DoesNotContain(listeners, d => d.Target == handover);
        }

        [Fact]
        public void IntelMapOpensFromItsButtonWithTheTimelineAndObjectivesShown()
        {
            Play.Campaign(1);
            Play.Tap(Object.FindObjectOfType<OpenIntelMapButton>().gameObject);
            IntelMap map = UIManager.Instance.IntelMap;
            Assert.True(map.IsShowing);
            Assert.Contains("Reinforcements", Play.Notices(2));
            PlayerLoop.RunFrame();
            var shown = map.GetComponentsInChildren<IntelMapIconDisplay>().Select(d => (IntelMapIcon)d.Get("_icon")).ToList();
            Assert.Contains(Object.FindObjectOfType<Headquarters>().GetComponent<IntelMapIcon>(), shown);
            Assert.Equal(3, shown.Count(i => i.GetComponent<Village>() != null));
            Assert.DoesNotContain(shown, i => i.GetComponent<Cave>() != null); // until the game is over
            Assert.All(PlayerManager.Instance.EnemyPlayer.AllUnits, u => Assert.Equal(u.Detectable.IsDetectedBy(PlayerType.Human), shown.Contains(u.GetComponent<IntelMapIcon>())));
            Play.Tap(map.GetComponentInChildren<ClosePopupDialogButton>().gameObject);
            Assert.False(map.IsShowing);
            var objectives = Object.FindObjectOfType<ObjectiveDisplay>().GetComponentsInChildren<ObjectiveElement>();
            Assert.Equal(new[] { "Bring four rifle platoons into the district", "Hold the headquarters until the elders meet (turn 3)" },
                objectives.Select(o => ((Text)o.Get("_titleText")).text));
        }

        [Fact]
        public void BuildTargetUnderTheMouseShowsThePreviewOfTheStructure()
        {
            OrderTests.StartSkirmish();
            Cell start = CellManager.Instance.AllCells.First(c => OrderTests.Free(c, TerrainType.Plains) && CellManager.Instance.GetNeighbours(c).Any(n => n.TerrainType == TerrainType.Road)
                && CellManager.Instance.GetNeighbours(c).Any(n => OrderTests.Free(n, TerrainType.Plains)));
            Unit mrap = OrderTests.Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], start);
            var build = mrap.GetComponent<BuildRoadAction>();
            SelectionManager.Instance.SelectObject(mrap.SelectableObject);
            SelectionManager.Instance.SelectUnitAction(build);
            Cell site = OrderTests.Neighbour(start);
            Assert.True(PlayerLoop.RunUntil(() =>
            {
                Input.mousePosition = Camera.main.WorldToScreenPoint(site.Position);
                return CellManager.Instance.MouseCell == site;
            }, 600));
            PlayerLoop.RunFrames(2);
            var preview = (UIManager.MeshPreview)Assert.Single((IList)UIManager.Instance.Get("_previews"));
            Assert.Equal(((Structure)build.Get("_prefab")).name, preview.mesh.name);
            Assert.Equal(site.Position, preview.position);
        }
    }

    /// <summary>Drives a mission as a player does: the menus' buttons, the end-turn button, the popups answered.</summary>
    internal static class Play
    {
        /// <summary>Starts the campaign level from the title menu's buttons and answers the first turn's popups; returns them.</summary>
        public static List<string> Campaign(int level)
        {
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);
            Tap("CampaignButton");
            Tap(Object.FindObjectOfType<CampaignSelectButton>().gameObject);
            Tap("SelectLevelButton");
            CampaignLevelSelectButton button = DialogManager.Instance.GetDialog<CampaignLevelMenu>().GetComponentsInChildren<CampaignLevelSelectButton>()[level - 1];
            Tap(button.gameObject);
            if (GameManager.Instance.LevelData != button.LevelData)
                Tap("StartLevelButton");
            Assert.True(PlayerLoop.RunUntil(() => HumanTurn(1), 20000));
            Settle();
            var seen = new List<string>();
            Assert.True(PlayerLoop.RunUntil(() =>
            {
                Answer(seen);
                return !UIManager.Instance.IsShowingDialog;
            }, 2000));
            Settle();
            return seen;
        }

        public static void Skirmish(string seed)
        {
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);
            Tap("SkirmishButton");
            ((InputField)DialogManager.Instance.GetDialog<SkirmishMenu>().Get("_mapSeed")).text = seed;
            Tap("StartButton");
            Assert.True(PlayerLoop.RunUntil(() => HumanTurn(1), 20000));
        }

        /// <summary>Runs frames until the turn's commands have played out.</summary>
        public static void Settle()
        {
            PlayerLoop.RunFrames(2);
            PlayerLoop.RunUntil(() => !CommandManager.Instance.IsCurrentlyExecuting, 5000);
        }

        public static bool HumanTurn(int turn)
        {
            return PlayerManager.HasInstance && PlayerManager.Instance.HasCurrentPlayer
                && PlayerManager.Instance.HumanPlayer.IsActive && PlayerManager.Instance.HumanPlayer.CurrentTurn == turn;
        }

        /// <summary>Clicks end turn (again while it asks to confirm or continues pending missions) and plays on to the next human turn; returns the popups seen, each answered as a player would.</summary>
        public static List<string> EndTurn()
        {
            var seen = new List<string>();
            int turn = PlayerManager.Instance.HumanPlayer.CurrentTurn;
            for (int click = 0; click < 4 && HumanTurn(turn); click++)
            {
                PlayerLoop.RunUntil(() => !CommandManager.Instance.IsCurrentlyExecuting && !UIManager.Instance.IsShowingDialog, 5000);
                Tap("EndTurnButton");
            }
            Assert.True(PlayerLoop.RunUntil(() =>
            {
                Answer(seen);
                return HumanTurn(turn + 1) || GameManager.Instance.GameOver;
            }, 20000), string.Join(";", seen) + " current " + PlayerManager.Instance.CurrentPlayer + " ui " + UIManager.Instance.State + " " + UIManager.Instance.Get("_openDialog") + " busy " + CommandManager.Instance.IsCurrentlyExecuting);
            Settle();
            Answer(seen);
            return seen;
        }

        /// <summary>Picks the first candidate of an election and confirms; reads and closes the other popups.</summary>
        public static void Answer(List<string> seen)
        {
            if (!UIManager.Instance.IsShowingDialog)
                return;
            ElectionDialog election = UIManager.Instance.ElectionDialog;
            if (election.IsShowing && ((GameObject)election.Get("_selectionRoot")).activeSelf)
            {
                Tap(((Button[])election.Get("_candidateButtons"))[0].gameObject);
                Tap(((Button)election.Get("_confirmButton")).gameObject);
                seen.Add("election: " + election.SelectedCandidate.DisplayName);
                return;
            }
            var open = (Component)UIManager.Instance.Get("_openDialog");
            var headline = open.GetType().GetField("_headlineText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            seen.Add(open.GetType().Name + (headline != null ? ": " + ((Text)headline.GetValue(open)).text : ""));
            UIManager.Instance.OnGuardClicked();
            PlayerLoop.RunFrame();
        }

        public static List<Unit> Units(string namePrefix)
        {
            return PlayerManager.Instance.HumanPlayer.AllUnits.Where(u => u.Title.StartsWith(namePrefix)).ToList();
        }

        public static List<string> EventLog()
        {
            return ((IList)UIManager.Instance.EventLog.Get("_messages")).Cast<object>().Select(m => (string)m.Get("text")).ToList();
        }

        public static string Notices(int turn)
        {
            var text = new System.Text.StringBuilder();
            object data = ((IList)UIManager.Instance.IntelMap.Timeline.Get("_turnData"))[turn - 1];
            data.GetType().GetMethod("GetNoticeText").Invoke(data, new object[] { text });
            return text.ToString();
        }

        /// <summary>Points the mouse at a world position (on the terrain the cells are picked on) once the camera rests, and clicks, as PlayerInput reads it.</summary>
        public static void ClickAt(Vector3 world)
        {
            Vector3 camera;
            int frames = 0;
            do
            {
                camera = Camera.main.transform.position;
                Input.mousePosition = Camera.main.WorldToScreenPoint(world);
                PlayerLoop.RunFrame();
            }
            while (Camera.main.transform.position != camera && ++frames < 600);
            Input.SetMouseButton(0, true);
            PlayerLoop.RunFrame();
            Input.SetMouseButton(0, false);
            PlayerLoop.RunFrame();
        }

        /// <summary>A left click on a UI object, as the EventSystem delivers it.</summary>
        public static void Tap(GameObject target)
        {
            InputLines.Tap(target);
        }

        public static void Tap(string button)
        {
            Tap(Object.FindObjectsOfType<Button>().First(b => b.name == button && b.gameObject.activeInHierarchy).gameObject);
            PlayerLoop.RunFrame();
        }
    }
}
