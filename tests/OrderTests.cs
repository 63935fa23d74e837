// Unit orders: each order given as a player gives it, through SelectionManager and the action's target click, run until the CommandManager is idle.
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public partial class OrderTests : GameTest
    {
        [Fact]
        public void MoveOrderWalksThePathAndPaysPoliticalPointsPerCell()
        {
            StartSkirmish();
            Unit unit = Spawn(Prefabs.UsUnits[UnitType.Infantry], FreeCell(TerrainType.Plains));
            Cell start = unit.Cell;
            Cell target = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(start.Coordinate) == 2 && c.TerrainType == TerrainType.Plains && c.GetAllUnits().Count == 0 && !c.HasStructure);
            int points = PlayerManager.Instance.HumanPlayer.PoliticalPoints;

            Order(unit, unit.MoveAction, target);

            Assert.Equal(target, unit.Cell);
            Assert.Equal(target.Position, unit.transform.position);
            Assert.Contains(unit, target.GetAllUnits());
            Assert.DoesNotContain(unit, start.GetAllUnits());
            Assert.Equal(points - 2 * unit.MoveAction.ModifiedMovementPoliticalPointsCost, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
        }

        [Fact]
        public void ShiftCPrintsTheCommandLogOfTheOrdersGiven()
        {
            StartSkirmish();
            Unit unit = Spawn(Prefabs.UsUnits[UnitType.Infantry], FreeCell(TerrainType.Plains));
            Order(unit, unit.MoveAction, Neighbour(unit.Cell));

            Input.SetKey(KeyCode.LeftShift, true);
            Input.SetKey(KeyCode.C, true);
            PlayerLoop.RunFrame();
            Input.SetKey(KeyCode.C, false);
            Input.SetKey(KeyCode.LeftShift, false);

            Assert.Contains(Object.FindObjectOfType<Console>().logs, l => l.logString.StartsWith(unit.name + " (MoveAction) -> "));
        }

        [Fact]
        public void DirectAttackHitsTheAdjacentEnemyAndPromotesTheVictor()
        {
            StartSkirmish();
            new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_godMode", true);
            Unit unit = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains));
            Unit enemy = Spawn(Prefabs.MilitiaInfantry, Neighbour(unit.Cell));
            Cell held = enemy.Cell;

            Order(unit, unit.GetComponent<DirectCombatAction>(), held);

            Assert.Equal(enemy.Health.MaxHealth - 1, enemy.Health.CurrentHealth);
            Assert.True(enemy.Health.IsDead);
            Assert.Equal(held, unit.Cell); // the victor takes the vacated cell
            Assert.Equal(2, unit.Promotion.CurrentRank);
            Assert.False(unit.ActionPoints.HasAvailablePoints);
            Assert.False(unit.GetComponent<DirectCombatAction>().CanBePerformedNow());
        }

        [Fact]
        public void PlatoonsBesideTheTalibanCaveDestroyItInCloseCombat()
        {
            Play.Campaign(2);
            Structure cave = Object.FindObjectOfType<Cave>().Structure;
            foreach (Cell beside in CellManager.Instance.GetNeighbours(cave.Cell).Take(3))
            {
                Unit platoon = Spawn(Prefabs.UsUnits[UnitType.Infantry], beside);
                Order(platoon, platoon.GetComponent<DirectCombatAction>(), cave.Cell);
            }
            Assert.True(cave.Health.IsDead);
            Assert.Equal(ScenarioStatus.Completed, Scenario.Instance.GetObjective("cave").ScenarioStatus); // level 2's objective
        }

        [Fact]
        public void CombatChanceIsStrengthAgainstStrengthWithModifiers()
        {
            StartSkirmish();
            Unit unit = Spawn(Prefabs.UsUnits[UnitType.SpecialForces], FreeCell(TerrainType.Plains));
            Unit enemy = Spawn(Prefabs.TalibanInfantry, Neighbour(unit.Cell));
            DirectCombatAction attack = unit.GetComponent<DirectCombatAction>(), defence = enemy.GetComponent<DirectCombatAction>();
            float enemyStrength = defence.CombatStrength + Scenario.Instance.EnemyCombatModifier;

            Assert.Equal(2f / (2f + enemyStrength), attack.GetCombatChance(defence), 3);
            unit.Promotion.IncreaseRank();
            Assert.Equal(2.05f / (2.05f + enemyStrength), attack.GetCombatChance(defence), 3);
            Assert.Equal(enemyStrength / (enemyStrength + 2.05f), defence.GetCombatChance(attack), 3);

            Cell mountain = CellManager.Instance.AllCells.First(c => Free(c, TerrainType.Mountains));
            unit.ChangeCell(mountain);
            Assert.Equal(3.05f / (3.05f + enemyStrength), attack.GetCombatChance(defence), 3);
            unit.Health.SetHealth(1); // wounded: one point weaker
            Assert.Equal(2.05f / (2.05f + enemyStrength), attack.GetCombatChance(defence), 3);
            Unit gun = Spawn(Prefabs.UsUnits[UnitType.TowedArtillery], FreeCell(TerrainType.Plains));
            Assert.Equal(enemyStrength / (enemyStrength + 1f), defence.GetCombatChance(gun.GetComponent<IneffectualDefender>()), 3); // the gun attacks no one but defends at 1
            TerrainManager.Instance.StormAlpha = 1f; // the storm arrives, as Weather.StepStorm sets it
            Weather.Instance.onStormChanged.Invoke();
            Assert.Equal(1.05f / (1.05f + enemyStrength), attack.GetCombatChance(defence), 3);
            Assert.Equal(2, unit.GetComponent<Detector>().GetCurrentDetectionRange()); // 3, less one in the storm
            unit.ActionPoints.OnTurnStart();
            Assert.Equal(1, unit.ActionPoints.AvailablePoints); // half of 2

            var debug = new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_godMode", true);
            Assert.Equal(1f, attack.GetCombatChance(defence));
            Assert.Equal(0f, defence.GetCombatChance(attack));
            debug.Set("_godMode", false).Set("_wimpMode", true);
            Assert.Equal(0f, attack.GetCombatChance(defence));
            Assert.Equal(1f, defence.GetCombatChance(attack));
        }

        [Fact]
        public void ArtilleryFiresAtRangeAndSpendsAmmo()
        {
            StartSkirmish();
            new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_godMode", true);
            Unit artillery = Spawn(Prefabs.UsUnits[UnitType.TowedArtillery], FreeCell(TerrainType.Plains));
            Cell far = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(artillery.Cell.Coordinate) == 3 && Free(c, TerrainType.Plains));
            Unit enemy = Spawn(Prefabs.MilitiaInfantry, far);
            Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], CellManager.Instance.GetNeighbours(far).First(c => Free(c, c.TerrainType)));
            var fire = artillery.GetComponent<IndirectCombatAction>();
            var ammo = artillery.GetComponent<AmmoConsumer>();
            int rounds = ammo.CurrentGoodsAmount;

            Order(artillery, fire, far);

            Assert.Equal(rounds - 1, ammo.CurrentGoodsAmount);
            Assert.True(enemy.Health.CurrentHealth < enemy.Health.MaxHealth);
            Assert.False(fire.CanBePerformedNow());
        }

        [Fact]
        public void ArtilleryShellsAnEnemyStructure()
        {
            StartSkirmish();
            new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_godMode", true);
            Structure cave = Object.FindObjectOfType<Cave>().Structure;
            Unit artillery = Spawn(Prefabs.UsUnits[UnitType.TowedArtillery], CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(cave.Cell.Coordinate) == 3 && Free(c, c.TerrainType)));
            var errors = new System.Collections.Generic.List<string>();
            Application.LogCallback record = (message, trace, type) => { if (type == LogType.Exception) errors.Add(message); };
            Application.logMessageReceived += record;
            try
            {
                Order(artillery, artillery.GetComponent<IndirectCombatAction>(), cave.Cell);
            }
            finally
            {
                Application.logMessageReceived -= record;
            }

            Assert.Equal(cave.Health.MaxHealth - 1, cave.Health.CurrentHealth);
            Assert.Empty(errors);
        }

        [Fact]
        public void AmbushStanceRaisesStrengthAndEndsWhenTheUnitMoves()
        {
            StartSkirmish();
            var villages = Object.FindObjectsOfType<Village>().Select(v => v.GetComponent<Structure>().Cell.Coordinate).ToList();
            Unit unit = Spawn(Prefabs.UsUnits[UnitType.SpecialForces], FreeCell(TerrainType.Plains, c => villages.All(v => v.DistanceTo(c.Coordinate) > 3)));
            var ambush = unit.GetComponent<AmbushAction>();

            Press(unit, ambush);

            Assert.True(ambush.IsInAmbushStance);
            Assert.True(unit.IsInStance);
            Assert.Equal(3, ambush.ModifiyDetectionRange(2));

            unit.ActionPoints.OnTurnStart(); // its next turn, without playing the enemy's
            Assert.True(ambush.IsInAmbushStance);
            Order(unit, unit.MoveAction, Neighbour(unit.Cell));
            Assert.False(ambush.IsInAmbushStance);
            Assert.Equal(2, ambush.ModifiyDetectionRange(2));
        }

        [Fact]
        public void MineExplodesUnderAUnitAndTheSweeperDisarmsOne()
        {
            StartSkirmish();
            Cell hq = Object.FindObjectOfType<Headquarters>().GetComponent<Structure>().Cell;
            Unit unit = Spawn(Prefabs.UsUnits[UnitType.TowedArtillery], FreeCell(TerrainType.Plains, c => c.Coordinate.DistanceTo(hq.Coordinate) > 6)); // it sees only its own cell
            Mine mine = PlaceMine(Neighbour(unit.Cell));
            int exploded = 0, disarmed = 0;
            EnemyPlayer enemy = PlayerManager.Instance.EnemyPlayer;
            enemy.onMineExploded.AddListener(m => exploded++);
            enemy.onMineDisarmed.AddListener(m => disarmed++);

            Cell mineCell = mine.Cell;
            Order(unit, unit.MoveAction, mine.Cell);

            Assert.Equal(1, exploded);
            Assert.Equal(unit.Health.MaxHealth - 1, unit.Health.CurrentHealth);
            Assert.Null(unit.Cell.Mine);
            Assert.Contains(Effects("ExplosionMine"), e => e == mineCell.Position); // MineEffect on the mine

            Unit sweeper = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains));
            Cell hidden = Neighbour(sweeper.Cell);
            PlaceMine(hidden);
            Press(sweeper, sweeper.GetComponent<MineSweepAction>());

            Assert.Equal(1, disarmed);
            Assert.False(hidden.HasMine);
            Assert.Contains(Effects("DefuseMine"), e => e == hidden.Position);
            Assert.True(PlayerLoop.RunUntil(() => Effects("ExplosionMine").Contains(hidden.Position), 100)); // blown up in place after the defusal
            Assert.Equal(sweeper.Health.MaxHealth, sweeper.Health.CurrentHealth);
        }

        [Fact]
        public void BuildRoadRaisesARoadStructureAndCharges()
        {
            StartSkirmish();
            Cell start = CellManager.Instance.AllCells.First(c => Free(c, TerrainType.Plains) && CellManager.Instance.GetNeighbours(c).Any(n => n.TerrainType == TerrainType.Road)
                && CellManager.Instance.GetNeighbours(c).Any(n => Free(n, TerrainType.Plains)));
            Unit mrap = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], start);
            Cell site = Neighbour(start);
            var build = mrap.GetComponent<BuildRoadAction>();
            int points = PlayerManager.Instance.HumanPlayer.PoliticalPoints;

            Order(mrap, build, site);

            Assert.NotNull(site.Structure.GetComponent<Road>());
            Assert.Equal(TerrainType.Road, site.TerrainType);
            Assert.Equal(site, mrap.Cell);
            Assert.Equal(points - build.PoliticalPointsCost, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
        }

        [Fact]
        public void PathsCostActionPointsPerTerrainAndAvoidBlockedCells()
        {
            StartSkirmish();
            Cell start = FreeCell(TerrainType.Plains);
            Unit infantry = Spawn(Prefabs.UsUnits[UnitType.Infantry], start);
            Unit mrap = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains, c => c.Coordinate.DistanceTo(start.Coordinate) > 3));
            Cell two = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(start.Coordinate) == 2 && Free(c, TerrainType.Plains) && CellManager.Instance.GetNeighbours(c).Count(n => Free(n, TerrainType.Plains) && n.Coordinate.DistanceTo(start.Coordinate) == 1) >= 2);

            UnitPath path = Pathfinder.Instance.GetPath(start, two, infantry, false, false);
            Assert.Equal(3, path.TotalLength);
            Assert.Equal(2f / 3f, path.GetNextTurnCosts().Sum(), 3);
            Assert.Equal(1f / 3f, infantry.MoveAction.GetTerrainTraversalCost(TerrainType.Plains), 3);
            Assert.Equal(1f / 4f, infantry.MoveAction.GetTerrainTraversalCost(TerrainType.Road), 3);
            Assert.Equal(1f, infantry.MoveAction.GetTerrainTraversalCost(TerrainType.Mountains), 3);
            Assert.Equal(float.PositiveInfinity, mrap.MoveAction.GetTerrainTraversalCost(TerrainType.Mountains));

            Cell mountain = CellManager.Instance.AllCells.First(c => Free(c, TerrainType.Mountains) && CellManager.Instance.GetNeighbours(c).All(n => n.TerrainType == TerrainType.Mountains));
            Assert.Null(Pathfinder.Instance.GetPath(mrap.Cell, mountain, mrap, false, false));
            Assert.NotNull(Pathfinder.Instance.GetPath(mrap.Cell, Neighbour(mrap.Cell), mrap, false, false));

            Cell middle = path[1];
            Spawn(Prefabs.MilitiaInfantry, middle);
            UnitPath around = Pathfinder.Instance.GetPath(start, two, infantry, false, false);
            Assert.Equal(3, around.TotalLength);
            Assert.NotEqual(middle, around[1]);
            Assert.Null(Pathfinder.Instance.GetPath(start, middle, infantry, false, false));
        }

        [Fact]
        public void ReturnToHqGarrisonsTheUnitInTheHeadquarters()
        {
            StartSkirmish();
            Garrison garrison = Object.FindObjectOfType<Headquarters>().GetComponent<Garrison>();
            Unit unit = Spawn(Prefabs.UsUnits[UnitType.Infantry], FreeCell(TerrainType.Plains));
            int stored = garrison.NumStoredUnits;

            Press(unit, unit.GetComponent<MoveToHQAction>());

            Assert.True(unit.IsStored);
            Assert.Equal(garrison, unit.CurrentStorage);
            Assert.Equal(stored + 1, garrison.NumStoredUnits);
            Assert.Equal(garrison.GetComponent<Structure>().Cell, unit.Cell);
        }

        [Fact]
        public void BaseDialogBuysAUnitIntoTheGarrisonForPoliticalPoints()
        {
            StartSkirmish();
            Structure hq = Object.FindObjectOfType<Headquarters>().GetComponent<Structure>();
            Garrison garrison = hq.GetComponent<Garrison>();
            int stored = garrison.NumStoredUnits, points = PlayerManager.Instance.HumanPlayer.PoliticalPoints;
            UnitBuildCost cost = Prefabs.UsUnits[UnitType.SpecialForces].GetComponent<UnitBuildCost>();
            int price = cost.GetCurrentCost();

            SelectionManager.Instance.SelectObject(hq.GetComponent<SelectableObject>());
            PlayerLoop.RunFrames(2);
            Assert.True(UIManager.Instance.BaseDialog.IsShowing);
            Object.FindObjectsOfType<Button>().First(b => b.gameObject.activeInHierarchy && b.GetComponentInChildren<Text>(true) is Text t && t.text.StartsWith("Special Forces")).onClick.Invoke();
            RunUntilIdle();

            Assert.Equal(points - price, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
            Assert.Equal(stored + 1, garrison.NumStoredUnits);
            Assert.Contains(garrison.StoredUnits, u => u.UnitType == UnitType.SpecialForces);
            Assert.True(cost.GetCurrentCost() > price);
        }

        [Fact]
        public void HelicopterLoadsAUnitAndUnloadsItElsewhere()
        {
            StartSkirmish();
            Unit infantry = Spawn(Prefabs.UsUnits[UnitType.Infantry], FreeCell(TerrainType.Plains));
            Unit helicopter = Spawn(Prefabs.UsUnits[UnitType.MediumLiftHelicopter], Neighbour(infantry.Cell));
            Cell drop = CellManager.Instance.GetNeighbours(helicopter.Cell).First(c => Free(c, TerrainType.Plains) && c != infantry.Cell);

            Order(helicopter, helicopter.GetComponent<LoadUnitAction>(), infantry.Cell);
            Assert.True(infantry.IsStored);
            Assert.Equal(helicopter.GetComponent<UnitStorage>(), infantry.CurrentStorage);

            helicopter.ActionPoints.OnTurnStart();
            Order(helicopter, helicopter.GetComponent<UnloadUnitAction>(), drop);
            Assert.False(infantry.IsStored);
            Assert.Equal(drop, infantry.Cell);
        }

        [Fact]
        public void UnitCalledAirstrikeKillsTheTargetOncePerTurn()
        {
            StartSkirmish();
            new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_godMode", true);
            Unit apache = Spawn(Prefabs.UsUnits[UnitType.AttackHelicopter], FreeCell(TerrainType.Plains));
            Cell near = CellManager.Instance.GetNeighbours(apache.Cell).First(c => Free(c, TerrainType.Plains));
            Unit enemy = Spawn(Prefabs.TalibanInfantry, near);
            var strike = apache.GetComponent<AirstrikeAction>();
            int kills = 0;
            apache.Player.onAirstrikeKill.AddListener(u => kills++);

            Order(apache, strike, near);

            Assert.True(enemy.Health.IsDead);
            Assert.Equal(1, kills);
            Assert.False(Scenario.Instance.AirstrikeAvailable);
            Assert.False(strike.CanBePerformedNow());
        }

        [Fact]
        public void BuildFobRaisesABaseAwayFromVillages()
        {
            StartSkirmish();
            var bases = Object.FindObjectsOfType<Structure>().Where(s => s.GetComponent<Village>() != null || s.GetComponent<Headquarters>() != null).Select(s => s.Cell.Coordinate).ToList();
            Unit mrap = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains, c => bases.All(b => b.DistanceTo(c.Coordinate) > 6)));
            Cell site = Neighbour(mrap.Cell);
            var build = mrap.GetComponent<BuildFOBAction>();
            Assert.Null(build.GetTargetAtCell(CellManager.Instance.GetNeighbours(Object.FindObjectOfType<Village>().GetComponent<Structure>().Cell).First()));
            int points = PlayerManager.Instance.HumanPlayer.PoliticalPoints;

            Order(mrap, build, site);

            Assert.NotNull(site.Structure.GetComponent<ForwardOperatingBase>());
            Assert.Equal(TerrainType.Base, site.TerrainType);
            Assert.Equal(points - build.PoliticalPointsCost, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
        }

        [Fact]
        public void ClickingTheSelectedUnitsNameRenamesIt()
        {
            StartSkirmish();
            Unit unit = Spawn(Prefabs.UsUnits[UnitType.Infantry], FreeCell(TerrainType.Plains));
            SelectionManager.Instance.SelectObject(unit.SelectableObject);
            PlayerLoop.RunFrame();
            var name = Object.FindObjectOfType<UnitNameDisplay>();
            var label = (Text)name.Get("_unitName");
            Assert.Equal(unit.Title, label.text);
            var stats = Object.FindObjectOfType<UnitStatsDisplay>();
            Assert.Equal("5/5", ((Text)stats.Get("_goodsLevel")).text); // rations
            Object.FindObjectOfType<UnitIconDisplay>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            var info = Object.FindObjectOfType<UnitInfoPanel>();
            Assert.Same(unit, info.Get("_unit"));
            Assert.Equal(unit.ActionPoints.StartingPoints.ToString(), info.GetComponentsInChildren<UnitInfoPanelStatDisplay>()[0].GetComponentInChildren<Text>().text); // its first stat row

            name.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            RenameUnitPanel panel = UIManager.Instance.RenameUnitDialog;
            Assert.True(panel.gameObject.activeInHierarchy);
            var input = (InputField)panel.Get("_nameInput");
            input.text = "Bravo Six";
            ((Button)panel.Get("_confirmButton")).onClick.Invoke();

            Assert.Equal("Bravo Six", unit.Title);
            Assert.False(panel.gameObject.activeSelf);
            SelectionManager.Instance.DeselectObject();
            SelectionManager.Instance.SelectObject(unit.SelectableObject);
            Assert.Equal("Bravo Six", label.text);

            name.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            input.text = "Charlie";
            panel.GetComponentInChildren<CancelUnitRenameButton>().Button.onClick.Invoke();
            Assert.False(panel.gameObject.activeSelf);
            Assert.Equal("Bravo Six", unit.Title);
        }

        [Fact]
        public void HeadquartersHealsItsWoundedGarrisonAtTheEndOfTheTurn()
        {
            StartSkirmish();
            Garrison garrison = Object.FindObjectOfType<Headquarters>().GetComponent<Garrison>();
            Unit wounded = garrison.StoredUnits.First(u => u.UnitType == UnitType.Infantry);
            wounded.Health.SetHealth(1);
            var healed = new System.Collections.Generic.List<Unit>();
            PlayerManager.Instance.HumanPlayer.onUnitHealed.AddListener(healed.Add);

            for (int click = 0; click < 3 && Skirmish.HumanTurn(1); click++)
            {
                PlayerLoop.RunUntil(() => !CommandManager.Instance.IsCurrentlyExecuting, 5000);
                Click("EndTurnButton");
                PlayerLoop.RunFrames(2);
            }
            Assert.True(Skirmish.RunUntil(() => Skirmish.HumanTurn(2)));

            Assert.Equal(wounded.Health.MaxHealth, wounded.Health.CurrentHealth);
            Assert.Equal(new[] { wounded }, healed);
        }

        [Fact]
        public void TalibanStrikeFromAmbushThenFallBackEast()
        {
            StartSkirmish();
            new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_wimpMode", true); // the insurgents win every fight
            var villages = Object.FindObjectsOfType<Village>().Select(v => v.GetComponent<Structure>().Cell.Coordinate).ToList();
            Unit taliban = Spawn(Prefabs.TalibanInfantry, FreeCell(TerrainType.Plains, c => villages.All(v => v.DistanceTo(c.Coordinate) > 3)
                && CellManager.Instance.AllCells.Count(e => Free(e, TerrainType.Plains) && e.Coordinate.DistanceTo(c.Coordinate) == 3 && e.FlatPosition.x > c.FlatPosition.x + 4f) > 3));
            Cell hideout = taliban.Cell;
            Transform model = taliban.transform.Find("Model");
            var ambush = taliban.GetComponent<AmbushAction>();
            CommandManager.Instance.AddCommand(new SelfTargetingUnitActionCommand(ambush), taliban.Player); // as EnemyAmbushMission orders it
            RunUntilIdle();
            Assert.True(ambush.IsInAmbushStance);
            Assert.Equal(-1.5f, model.localPosition.y); // dug in

            taliban.ActionPoints.OnTurnStart(); // its points back, as at the enemy's next turn
            Cell approach = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(hideout.Coordinate) == 3 && Free(c, TerrainType.Plains) && c.FlatPosition.x < hideout.FlatPosition.x);
            Unit gun = Spawn(Prefabs.UsUnits[UnitType.TowedArtillery], approach);
            Order(gun, gun.MoveAction, CellManager.Instance.GetNeighbours(hideout).First(c => Free(c, TerrainType.Plains) && c.Coordinate.DistanceTo(approach.Coordinate) == 2)); // it walks into the ambush

            var retreat = taliban.GetComponent<RetreatAfterCombat>();
            Assert.True(PlayerLoop.RunUntil(() => taliban.Cell != hideout && !retreat.IsRetreating, 2000)); // its own combat reveal (RemainDetected) drops the command from the CommandManager, the attack runs on
            Assert.Equal(gun.Health.MaxHealth - 1, gun.Health.CurrentHealth); // the gun, with no attack, defends through its IneffectualDefender
            Assert.False(ambush.IsInAmbushStance);
            Assert.Equal(0f, model.localPosition.y);
            Assert.InRange(taliban.Cell.Coordinate.DistanceTo(hideout.Coordinate), 2, 4);
            Assert.True(taliban.Cell.FlatPosition.x > hideout.FlatPosition.x); // east, away from the coalition
            Assert.False(taliban.IsAvailable);
        }

        [Fact]
        public void ObservationPostWidensTheRiflePlatoonsSightUntilItMoves()
        {
            StartSkirmish();
            Cell hq = Object.FindObjectOfType<Headquarters>().GetComponent<Structure>().Cell;
            Unit unit = Spawn(Prefabs.UsUnits[UnitType.Infantry], FreeCell(TerrainType.Plains, c => c.Coordinate.DistanceTo(hq.Coordinate) > 6
                && CellManager.Instance.AllCells.Any(e => e.Coordinate.DistanceTo(c.Coordinate) == 2 && Free(e, TerrainType.Plains))));
            Unit enemy = Spawn(Prefabs.MilitiaInfantry, CellManager.Instance.AllCells.First(e => e.Coordinate.DistanceTo(unit.Cell.Coordinate) == 2 && Free(e, TerrainType.Plains)));
            var post = unit.GetComponent<ObservationPointAction>();
            Assert.False(enemy.Detectable.IsDetectedBy(PlayerType.Human));

            Press(unit, post);

            Assert.True(post.IsInObservationStance);
            Assert.Same(post, unit.CurrentStance);
            Assert.Equal(3, unit.GetComponent<Detector>().GetCurrentDetectionRange());
            Assert.True(PlayerLoop.RunUntil(() => enemy.Detectable.IsDetectedBy(PlayerType.Human), 10)); // two cells off: now in sight
            Assert.False(unit.IsAvailable);

            unit.ActionPoints.OnTurnStart();
            Order(unit, unit.MoveAction, CellManager.Instance.GetNeighbours(unit.Cell).First(c => Free(c, TerrainType.Plains) && c.Coordinate.DistanceTo(enemy.Cell.Coordinate) == 3));
            Assert.False(post.IsInObservationStance);
            Assert.Equal(2, unit.GetComponent<Detector>().GetCurrentDetectionRange());
        }

        internal static void StartSkirmish()
        {
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);
            Click("SkirmishButton");
            PlayerLoop.RunFrames(2);
            ((InputField)DialogManager.Instance.GetDialog<SkirmishMenu>().Get("_mapSeed")).text = "15";
            Click("StartButton");
            AwaitTurn(1);
        }

        /// <summary>Waits for the human's turn and closes the popups that open at its start with Escape, as a player would.</summary>
        internal static void AwaitTurn(int turn)
        {
            Assert.True(PlayerLoop.RunUntil(() => PlayerManager.HasInstance && PlayerManager.Instance.HasCurrentPlayer
                && PlayerManager.Instance.HumanPlayer.IsActive && PlayerManager.Instance.HumanPlayer.CurrentTurn == turn, 20000));
            for (int i = 0; i < 10 && UIManager.Instance.IsShowingDialog; i++)
            {
                Input.SetKey(KeyCode.Escape, true);
                PlayerLoop.RunFrame();
                Input.SetKey(KeyCode.Escape, false);
                PlayerLoop.RunFrames(5);
            }
            Assert.Equal(UIState.Playing, UIManager.Instance.State);
        }

        internal static void Click(string name)
        {
            Object.FindObjectsOfType<Button>().First(b => b.name == name && b.gameObject.activeInHierarchy).onClick.Invoke();
        }

        /// <summary>A free cell of that terrain near the HQ, with free cells of the same kind around it.</summary>
        internal static Cell FreeCell(TerrainType terrain, System.Func<Cell, bool> also = null)
        {
            Cell hq = Object.FindObjectOfType<Headquarters>().GetComponent<Structure>().Cell;
            return CellManager.Instance.AllCells.Where(c => Free(c, terrain) && CellManager.Instance.GetNeighbours(c).All(n => Free(n, terrain)) && (also == null || also(c)))
                .OrderBy(c => c.Coordinate.DistanceTo(hq.Coordinate)).First();
        }

        internal static bool Free(Cell cell, TerrainType terrain)
        {
            return cell.TerrainType == terrain && !cell.HasStructure && !cell.HasMine && cell.GetAllUnits().Count == 0;
        }

        /// <summary>Spawns a unit as the scenario's spawn actions do: instantiate at the cell, wait until it has registered.</summary>
        internal static Unit Spawn(Unit prefab, Cell cell)
        {
            Unit unit = Object.Instantiate(prefab.gameObject, cell.Position, Quaternion.identity).GetComponent<Unit>();
            unit.name = prefab.name;
            Assert.True(PlayerLoop.RunUntil(() => unit.State != CellObjectState.Initializing, 100));
            return unit;
        }

        /// <summary>Selects the unit and the action, clicks the target cell as PlayerInput does, runs until the commands are done.</summary>
        internal static void Order(Unit unit, TargetableUnitAction action, Cell cell)
        {
            SelectionManager.Instance.SelectObject(unit.SelectableObject);
            SelectionManager.Instance.SelectUnitAction(action);
            ITargetable target = action.GetTargetAtCell(cell);
            Assert.NotNull(target);
            var pathed = action as PathedUnitAction;
            if (pathed != null)
                Assert.True(pathed.CalculatePath(target));
            action.OnTargetClicked(target);
            RunUntilIdle();
        }

        /// <summary>Selects the unit and clicks the action's button on the unit action bar.</summary>
        internal static void Press(Unit unit, UnitAction action)
        {
            SelectionManager.Instance.SelectObject(unit.SelectableObject);
            PlayerLoop.RunFrame();
            Object.FindObjectsOfType<UnitActionButton>().First(b => b.Get("_action") == (object)action).Button.onClick.Invoke();
            RunUntilIdle();
        }

        /// <summary>Lays a mine as the enemy player does: instantiate its prefab at the cell.</summary>
        internal static Mine PlaceMine(Cell cell)
        {
            Mine mine = Object.Instantiate(Prefabs.Mines[(int)MineType.IED], cell.Position, Quaternion.identity);
            PlayerLoop.RunUntil(() => cell.HasMine, 100);
            Assert.Equal(mine, cell.Mine);
            return mine;
        }

        static System.Collections.Generic.List<Vector3> Effects(string name)
        {
            return Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith(name)).Select(t => t.position).ToList();
        }

        internal static void RunUntilIdle()
        {
            PlayerLoop.RunFrame();
            Assert.True(PlayerLoop.RunUntil(() => !CommandManager.Instance.IsCurrentlyExecuting && CommandManager.Instance.Commands.Count == 0, 5000));
        }

        internal static Cell Neighbour(Cell cell)
        {
            return CellManager.Instance.GetNeighbours(cell).First(c => Free(c, cell.TerrainType));
        }
    }
}
