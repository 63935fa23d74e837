// The campaign and profile jobs: campaign menu to a level, campaign progress, the uniform screen, earned awards, the campaign asset's editor menus.
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.MenuTests;

namespace Tests
{
    public class ProfileTests : GameTest
    {
        [Fact]
        public void CampaignMenuStartsTheChosenLevel()
        {
            OpenMenu();
            Click("CampaignButton");
            var campaignMenu = DialogManager.Instance.GetDialog<CampaignMenu>();
            Tap(campaignMenu.GetComponentInChildren<CampaignSelectButton>().gameObject);
            Assert.Equal("Operation Helmand", campaignMenu.Title);
            Assert.Equal(CampaignAssets.Campaign.Description, campaignMenu.Description);

            Click("SelectLevelButton");
            var levelMenu = DialogManager.Instance.GetDialog<CampaignLevelMenu>();
            CampaignLevelSelectButton[] levels = levelMenu.GetComponentsInChildren<CampaignLevelSelectButton>();
            Assert.Equal(new[] { "Operation First Light", "Operation Long Night" }, levels.Select(b => b.Title));
            Assert.Equal("2", levels[1].Order);

            Tap(levels[0].gameObject);
            Assert.Equal("Operation First Light", levelMenu.LevelTitle);
            Assert.True(PlayerLoop.RunUntil(() => GameManager.Instance.HasGameBeenStarted, 20000));
            Assert.Equal(CampaignAssets.Level1, SceneManager.GetActiveScene().name);
            Assert.Same(CampaignAssets.Levels[0], GameManager.Instance.LevelData);
            Assert.Same(CampaignAssets.Campaign, GameManager.Instance.CampaignData);
            Assert.False(GameManager.Instance.HasSkirmishData);
        }

        [Fact]
        public void CampaignProgressIsUnlockedAndResetInTheProfile()
        {
            OpenMenu();
            Click("CampaignButton");
            Tap(Object.FindObjectOfType<CampaignSelectButton>().gameObject);
            Click("SelectLevelButton");
            Click("UnlockButton");
            Assert.Equal(20, SavedProfile().CampaignProgress[(int)Campaign.USCampaign]);
            Assert.Equal(2, DialogManager.Instance.GetDialog<CampaignLevelMenu>().GetComponentsInChildren<CampaignLevelSelectButton>().Length);

            Click("BackButton");
            Click("ResetButton");
            Assert.Equal(0, SavedProfile().CampaignProgress[(int)Campaign.USCampaign]);
            Assert.False(PlayerProfile.Instance.CheckCampaignProgress(Campaign.USCampaign, 1));
            Assert.Equal("Operation Helmand", DialogManager.Instance.GetDialog<CampaignMenu>().Title);
        }

        [Fact]
        public void UniformScreenShowsAwardsRankNameAndUniform()
        {
            var profile = new ProfileData();
            profile.ValidateProfile();
            profile.AddAward(AwardType.VictoryCount);
            profile.AddRankPoints(35, new[] { 0, 20, 50, 100, 200, 400 });
            PlayerPrefs.SetString(PlayerProfile.PlayerPrefsKey, JsonUtility.ToJson(profile));

            OpenMenu();
            Click("UniformButton");
            var menu = DialogManager.Instance.GetDialog<UniformMenu>();
            AwardButton[] awards = menu.GetComponentsInChildren<AwardButton>();
            Assert.Equal(CampaignAssets.Campaign.AwardCount, awards.Length);
            Assert.Equal(new[] { 1 }, Enumerable.Range(0, awards.Length).Where(i => ((Image)awards[i].Get("_icon")).color == Color.white));
            Assert.True(((GameObject)awards[1].Get("_newBadge")).activeSelf);
            Assert.Equal(0.5f, ((Image)menu.Get("_experienceFill")).fillAmount, 3);

            InputField name = menu.GetComponentInChildren<InputField>();
            Assert.Equal("NAMELESS", name.text);
            name.onEndEdit.Invoke("  Smith ");
            Assert.Equal("SMITH", name.text);
            Assert.Equal("Smith", SavedProfile().Surname);

            var uniform = menu.GetComponentInChildren<RawImage>();
            Assert.True(PlayerLoop.RunUntil(() => uniform.texture != null, 500));
            Assert.True(System.IO.File.Exists(UniformSceneManager.UniformPath));
            Assert.Equal(1f, uniform.color.a);

            PlayerLoop.RunUntil(() => Time.timeSinceLevelLoad > 6f, 2000);
            Click("BackButton");
            Click("UniformButton");
            Assert.False(((GameObject)menu.GetComponentsInChildren<AwardButton>()[1].Get("_newBadge")).activeSelf);
        }

        [Fact]
        public void ThreeEnemyCasualtiesEarnTheCombatActionRibbon()
        {
            OpenMenu();
            Click("SkirmishButton");
            ((InputField)DialogManager.Instance.GetDialog<SkirmishMenu>().Get("_mapSeed")).text = "15";
            Click("StartButton");
            Assert.True(RunUntil(() => HumanTurn(1) && !UIManager.Instance.IsShowingDialog));
            new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_godMode", true);
            Cell hq = Object.FindObjectOfType<Headquarters>().GetComponent<Structure>().Cell;

            for (int i = 0; i < 3; i++)
            {
                Assert.False(PlayerProfile.Instance.HasAward(AwardType.CasualtyCount));
                Cell cell = CellManager.Instance.AllCells.Where(c => Free(c) && CellManager.Instance.GetNeighbours(c).All(Free)).OrderBy(c => c.Coordinate.DistanceTo(hq.Coordinate)).First();
                Unit unit = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], cell);
                Unit enemy = Spawn(Prefabs.MilitiaInfantry, CellManager.Instance.GetNeighbours(cell).First(Free));
                var attack = unit.GetComponent<DirectCombatAction>();
                SelectionManager.Instance.SelectObject(unit.SelectableObject);
                SelectionManager.Instance.SelectUnitAction(attack);
                ITargetable target = attack.GetTargetAtCell(enemy.Cell);
                Assert.True(attack.CalculatePath(target));
                attack.OnTargetClicked(target);
                PlayerLoop.RunFrame();
                Assert.True(PlayerLoop.RunUntil(() => !CommandManager.Instance.IsCurrentlyExecuting && CommandManager.Instance.Commands.Count == 0, 5000));
            }
            Assert.True(PlayerProfile.Instance.HasAward(AwardType.CasualtyCount));
            Assert.Contains(AwardType.CasualtyCount, (List<AwardType>)SavedProfile().Get("_awards"));
            Assert.Equal("COMBAT ACTION RIBBON", ((Text)Object.FindObjectOfType<BadgeNotificationElement>().Get("_title")).text);
        }

        static bool Free(Cell cell)
        {
            return cell.TerrainType == TerrainType.Plains && !cell.HasStructure && !cell.HasMine && cell.GetAllUnits().Count == 0;
        }

        static Unit Spawn(Unit prefab, Cell cell)
        {
            Unit unit = Object.Instantiate(prefab.gameObject, cell.Position, Quaternion.identity).GetComponent<Unit>();
            Assert.True(PlayerLoop.RunUntil(() => unit.State != CellObjectState.Initializing, 100));
            return unit;
        }

        [Fact]
        public void CampaignDataEditorMenusSortAndPullTheAwards()
        {
            CampaignData campaign = CampaignAssets.Campaign;
            var field = typeof(CampaignData).GetField("_awards", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            foreach (var item in field.GetCustomAttributes(typeof(ContextMenuItemAttribute), false).Cast<ContextMenuItemAttribute>())
                typeof(CampaignData).GetMethod(item.function, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(campaign, null);

            var awards = new List<AwardCondition>();
            campaign.GetAwards(awards);
            Assert.Equal(awards.Select(a => a.AwardType).OrderBy(t => t), awards.Select(a => a.AwardType));
            string clip = GUIUtility.systemCopyBuffer;
            Assert.Contains("\n" + (int)AwardType.CasualtyCount + "\t\"CasualtyCount\"\t\"Combat Action Ribbon\nDefeat three Taliban units.\"\t\"Client\"\t\"\"\t\"CasualtyCount.jpg\"", clip);
            Assert.Equal(awards.Count, clip.Split("\"Client\"").Length - 1);
        }

        static readonly AwardType[] Counted = { AwardType.AirstrikeCount, AwardType.DeliveredAidCount, AwardType.DisarmedMineCount, AwardType.HealedUnitCount,
            AwardType.OperationalUnitCount, AwardType.SnipeActionCount, AwardType.TrainedUnitCount, AwardType.UnitHandoverCount };
        static readonly AwardType[] AtGameOver = { AwardType.StructureCount, AwardType.UnitCount, AwardType.IncreasingHM, AwardType.MaxVillageHM, AwardType.RankAndScore };

        [Fact]
        public void GameEventsCountTowardTheirAwardsUntilEarned()
        {
            Play.Campaign(1);
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            Unit patrol = Play.Units("Rifle Platoon")[0];
            Village village = Object.FindObjectsOfType<Village>().First();
            village.RecieveGoods(GoodsType.Aid, 1);
            Assert.False(PlayerProfile.Instance.HasAward(AwardType.DeliveredAidCount));
            Assert.EndsWith("[1 of 2]", CampaignAssets.Campaign.FindAwardCondition(AwardType.DeliveredAidCount).GetFullAwardDescription());
            village.RecieveGoods(GoodsType.Aid, 1);
            human.onUnitHealed.Invoke(Play.Units("MRAP")[0]); // a vehicle: not what the medal counts
            Assert.False(PlayerProfile.Instance.HasAward(AwardType.HealedUnitCount));
            human.onUnitHealed.Invoke(patrol);
            human.onAirstrikeKill.Invoke(patrol);
            human.onUnitPerformedSnipe.Invoke(patrol);
            human.onUnitTrained.Invoke(patrol);
            human.onUnitHandover.Invoke(patrol);
            OrderTests.PlaceMine(OrderTests.FreeCell(TerrainType.Plains)).Disarm();
            Play.Settle();
            Assert.False(PlayerProfile.Instance.HasAward(AwardType.OperationalUnitCount));
            for (int i = human.AllUnits.Count; i < 8; i++) // the eighth unit in the field by turn 2
                OrderTests.Spawn(Prefabs.UsUnits[UnitType.Infantry], OrderTests.FreeCell(TerrainType.Plains));

            Assert.All(Counted, a => Assert.True(PlayerProfile.Instance.HasAward(a), a.ToString()));
            Assert.Equal(-1, PlayerProfile.Instance.GetMetric(AwardType.DeliveredAidCount.ToString())); // cleared once earned
            Assert.Empty(AtGameOver.Where(PlayerProfile.Instance.HasAward));
        }

        [Fact]
        public void MissionEndAwardsJudgeTheStateTheMissionEndsIn()
        {
            Play.Campaign(1);
            Play.EndTurn();
            Village village = Object.FindObjectsOfType<Village>().First();
            village.IncreaseHeartsAndMinds(90 - village.HeartsAndMinds, HeartsAndMindsCause.Aid);
            OrderTests.Spawn(Prefabs.UsUnits[UnitType.Infantry], OrderTests.FreeCell(TerrainType.Plains)); // the eighth unit
            Assert.Empty(AtGameOver.Where(PlayerProfile.Instance.HasAward));

            Play.EndTurn(); // the elders meet: the mission is won
            Assert.True(GameManager.Instance.GameOver);
            Assert.Equal(AtGameOver, AtGameOver.Where(PlayerProfile.Instance.HasAward));
            Assert.Subset(new HashSet<AwardType>((List<AwardType>)SavedProfile().Get("_awards")), new HashSet<AwardType>(AtGameOver));
        }

        [Fact]
        public void TheBronzeStarCountsVictoriesNotDefeats()
        {
            Play.Campaign(1);
            Scenario.Instance.GetObjective("reinforce").SetStatus(ScenarioStatus.Failed); // the mission is lost
            Assert.True(GameManager.Instance.GameOver);

            Play.Campaign(1);
            Play.EndTurn();
            Play.EndTurn(); // the elders meet: the mission is won
            Assert.True(GameManager.Instance.GameOver);
            Assert.False(PlayerProfile.Instance.HasAward(AwardType.VictoryCount));
            Assert.EndsWith("[1 of 2]", CampaignAssets.Campaign.FindAwardCondition(AwardType.VictoryCount).GetFullAwardDescription());
        }

        static ProfileData SavedProfile()
        {
            return JsonUtility.FromJson<ProfileData>(PlayerPrefs.GetString(PlayerProfile.PlayerPrefsKey));
        }
    }
}
