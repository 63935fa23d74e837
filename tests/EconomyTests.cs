// Goods, supply, political points, defeat, abilities and their effects, villages, fog, modifiers, pooling, cheats, console, and the rules beneath them.
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class EconomyTests : GameTest
    {
        [Fact]
        public void TurnAllowanceAndSpendingShowOnTheResourceDisplay()
        {
            Play.Skirmish("15");
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            Assert.True(human.TrySpendPoliticalPoints(1000, PoliticalPointsCause.Reinforcements, false));
            Play.EndTurn();
            Assert.Equal(9100, human.PoliticalPoints);
            Assert.Equal(Symbol.PP + " 9100", ((Text)UIManager.Instance.ResourceDisplay.Get("_politicalPointsText")).text);
            Assert.Equal(100, History.Instance.GetPoliticalPointsDelta(2, PoliticalPointsCause.Political));
        }

        [Fact]
        public void PoliticalPointsStayInTheirBoundsAndUnaffordableSpendingIsRefused()
        {
            Play.Campaign(1);
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            human.GainPoliticalPoints(100000, PoliticalPointsCause.Political);
            Assert.Equal(10000, human.PoliticalPoints);
            human.LosePoliticalPoints(-50, PoliticalPointsCause.Political);
            Assert.Equal(10000, human.PoliticalPoints);
            Assert.True(human.TrySpendPoliticalPoints(9000, PoliticalPointsCause.Reinforcements, false));
            Assert.False(human.TrySpendPoliticalPoints(1001, PoliticalPointsCause.Reinforcements, false));
            Assert.Equal(1000, human.PoliticalPoints);
            Assert.Contains("Insufficient Political Points", Play.EventLog());
            Assert.True((float)UIManager.Instance.ResourceDisplay.Get("_feedbackTime") > 0f);
            Assert.True(human.TrySpendPoliticalPoints(100000, PoliticalPointsCause.Reinforcements, true));
            Assert.Equal(-2500, human.PoliticalPoints);
            Assert.Equal(-2500, History.Instance.GetPoliticalPoints(1));
            Assert.Equal(-109000, History.Instance.GetPoliticalPointsDelta(1, PoliticalPointsCause.Reinforcements));
        }

        [Fact]
        public void RationsRunOutFarFromBaseAndAreRestockedNearIt()
        {
            Play.Campaign(1);
            Unit patrol = Play.Units("Patrol Alpha")[0];
            var rations = patrol.GetComponent<RationConsumer>();
            rations.ConsumeGoods(rations.CurrentGoodsAmount);
            Play.EndTurn();
            Assert.Equal(1, patrol.Health.CurrentHealth);
            Assert.Equal(0, rations.CurrentGoodsAmount);

            Unit near = Play.Units("Reinforcement Alpha")[0];
            var nearRations = near.GetComponent<RationConsumer>();
            Assert.True(near.Cell.Coordinate.DistanceTo(Object.FindObjectOfType<Headquarters>().Structure.Cell.Coordinate) <= 3);
            nearRations.ConsumeGoods(nearRations.CurrentGoodsAmount);
            Play.EndTurn();
            Assert.Equal(nearRations.MaxGoodsAmount, nearRations.CurrentGoodsAmount);
            Assert.Equal(near.Health.MaxHealth, near.Health.CurrentHealth);
        }

        [Fact]
        public void MaintenanceYardRefuelsTheVehicleOnItAtTurnEndFromTheFobsSupply()
        {
            OrderTests.StartSkirmish();
            Cell hq = Object.FindObjectOfType<Headquarters>().Structure.Cell;
            Unit mrap = OrderTests.Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], OrderTests.FreeCell(TerrainType.Plains, c => c.Coordinate.DistanceTo(hq.Coordinate) > 6));
            Cell site = OrderTests.Neighbour(mrap.Cell);
            OrderTests.Order(mrap, mrap.GetComponent<BuildFOBAction>(), site);
            var supply = site.Structure.GetComponent<RationStorage>();
            Assert.Equal(supply.CurrentGoodsAmount, Crates(site.Structure));
            mrap.ActionPoints.OnTurnStart();
            Cell yard = CellManager.Instance.GetNeighbours(site).First(c => OrderTests.Free(c, TerrainType.Plains) && c.Coordinate.DistanceTo(mrap.Cell.Coordinate) <= 1);
            OrderTests.Order(mrap, mrap.GetComponents<BuildFOBExtensionAction>()[1], yard);
            Assert.Equal(StructureType.MaintenanceYard, yard.Structure.StructureType);
            Unit dry = OrderTests.Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], yard);
            dry.GoodsConsumer.SetStockAmount(1);
            int stock = supply.CurrentGoodsAmount;

            Play.EndTurn();

            Assert.Equal(dry.GoodsConsumer.MaxGoodsAmount - 1, dry.GoodsConsumer.CurrentGoodsAmount); // filled at the yard's turn end, then the turn's fuel used
            Assert.Equal(stock - 1, supply.CurrentGoodsAmount);
            Assert.Equal(stock - 1, Crates(site.Structure)); // the FOB shows a crate per ration in stock

            dry.GoodsConsumer.SetStockAmount(dry.GoodsConsumer.MaxGoodsAmount);
            Play.EndTurn();
            Assert.Equal(stock - 1, supply.CurrentGoodsAmount); // a full tank takes nothing from the supply
        }

        [Fact]
        public void HelicopterLoadingTroopsAtTheHeadquartersFirstUnloadsItsGoods()
        {
            OrderTests.StartSkirmish();
            Structure hq = Object.FindObjectOfType<Headquarters>().Structure;
            Unit helicopter = OrderTests.Spawn(Prefabs.UsUnits[UnitType.MediumLiftHelicopter], OrderTests.FreeCell(TerrainType.Plains));
            CommandManager.Instance.AddCommand(new StoreUnitCommand(helicopter, hq.GetComponent<Garrison>()), helicopter.Player);
            OrderTests.RunUntilIdle();
            var transport = helicopter.GetComponent<GoodsTransport>();
            helicopter.GetComponents<CollectGoodsAction>().First(a => a.GoodsType == GoodsType.Aid).OnGarrisonOptionButtonPressed();
            Assert.True(transport.HasStoredGoods(GoodsType.Aid));
            var aid = hq.GetComponent<AidStorage>().Set("_infiniteStorage", false).Set("_maxAmount", 5);
            aid.SetCurrentGoodsAmount(2);
            helicopter.GetComponents<CollectGoodsAction>().First(a => a.GoodsType == GoodsType.Supply).OnGarrisonOptionButtonPressed();
            Assert.Equal(3, aid.CurrentGoodsAmount); // the aid aboard goes back to the aid store
            Assert.True(transport.HasStoredGoods(GoodsType.Supply));

            SelectionManager.Instance.SelectObject(hq.SelectableObject);
            PlayerLoop.RunFrames(2);
            Object.FindObjectsOfType<GarrisonedUnitOptionButton>().First(b => b.Get("_option") == (object)helicopter.GetComponent<UnitStorage>()).Button.onClick.Invoke();
            PlayerLoop.RunFrames(2);
            Assert.False(transport.HasAnyStoredGoods);
            Assert.True(UIManager.Instance.BaseDialog.ShowingPicker); // then offers the garrison's troops to load
        }

        static int Crates(Structure fob)
        {
            return fob.GetComponentsInChildren<Transform>().Count(t => t.name == "RationCrate");
        }

        [Fact]
        public void AidCollectedAtHeadquartersIsDeliveredToAVillage()
        {
            Play.Campaign(1);
            Unit mrap = Play.Units("MRAP")[0];
            var transport = mrap.GetComponent<GoodsTransport>();
            mrap.GetComponents<CollectGoodsAction>().First(a => a.GoodsType == GoodsType.Aid).OnGarrisonOptionButtonPressed();
            Assert.True(transport.HasStoredGoods(GoodsType.Aid));

            Village village = Object.FindObjectsOfType<Village>().First(v => v.GetComponent<Structure>().Cell.Coordinate.Equals(new HexCoordinate(-4, 10, -6)));
            int hm = village.HeartsAndMinds;
            DeliverGoodsAction deliver = mrap.GetComponents<DeliverGoodsAction>().First(a => a.GoodsType == GoodsType.Aid);
            SelectionManager.Instance.SelectObject(mrap.SelectableObject);
            SelectionManager.Instance.SelectUnitAction(deliver);
            ITargetable target = deliver.GetTargetAtCell(village.GetComponent<Structure>().Cell);
            Assert.Same(village.GetComponent<Structure>(), target);
            Assert.True(deliver.CalculatePath(target));
            deliver.OnTargetClicked(target);
            Play.Settle();
            for (int turn = 0; turn < 2 && transport.HasAnyStoredGoods; turn++)
                Play.EndTurn();
            Assert.False(transport.HasAnyStoredGoods);
            Assert.True(village.HeartsAndMinds > hm);
            Assert.True(History.Instance.GetHeartsAndMindsDelta(PlayerManager.Instance.HumanPlayer.CurrentTurn, HeartsAndMindsCause.Aid)
                + History.Instance.GetHeartsAndMindsDelta(PlayerManager.Instance.HumanPlayer.CurrentTurn - 1, HeartsAndMindsCause.Aid) > 0);
        }

        [Fact]
        public void GoodsAreConsumedOnlyOnTheMapAndStockStaysWithinItsBounds()
        {
            Play.Campaign(1);
            Unit stored = Play.Units("Rifle Platoon")[0];
            Assert.True(stored.IsStored);
            var storedRations = stored.GetComponent<RationConsumer>();
            int storedStock = storedRations.CurrentGoodsAmount;
            Unit patrol = Play.Units("Patrol Alpha")[0];
            var rations = patrol.GetComponent<RationConsumer>();
            rations.ConsumeGoods(100);
            Assert.Equal(0, rations.CurrentGoodsAmount);
            rations.RecieveGoods(GoodsType.Rations, 100);
            Assert.Equal(rations.MaxGoodsAmount, rations.CurrentGoodsAmount);
            Assert.False(rations.CanRecieveGoodsNow(GoodsType.Fuel));

            Play.EndTurn();
            Assert.Equal(storedStock, storedRations.CurrentGoodsAmount);
            Assert.Equal(rations.MaxGoodsAmount - 1, rations.CurrentGoodsAmount);
            Assert.Equal(patrol.Health.MaxHealth, patrol.Health.CurrentHealth);
            rations.SetStockAmount(-3);
            Play.Settle();
            Assert.Equal(0, rations.CurrentGoodsAmount);
            Assert.Equal(patrol.Health.MaxHealth - 1, patrol.Health.CurrentHealth);
        }

        [Fact]
        public void SupplyDropRestocksTheUnitClickedAndCostsMoreNextTime()
        {
            Play.Campaign(1);
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            int points = human.PoliticalPoints;
            Unit patrol = Play.Units("Patrol Alpha")[0];
            var rations = patrol.GetComponent<RationConsumer>();
            rations.ConsumeGoods(rations.CurrentGoodsAmount);
            var supply = human.GetAbility<SupplyDropPlayerAbility>();

            Play.Tap("SupplyDropButton");
            Assert.Same(supply, SelectionManager.Instance.SelectedPlayerAbility);
            Play.ClickAt(patrol.transform.position);
            GameObject crate = null;
            float lowest = float.MaxValue;
            Assert.True(PlayerLoop.RunUntil(() =>
            {
                crate = crate ?? GameObject.Find("SupplyCrate(Clone)");
                lowest = crate != null ? Mathf.Min(lowest, crate.transform.position.y) : lowest;
                return crate != null && !crate.activeSelf && !CommandManager.Instance.IsCurrentlyExecuting;
            }, 2000));
            Assert.True(lowest < patrol.transform.position.y - 1.5f);
            Assert.Equal(rations.MaxGoodsAmount, rations.CurrentGoodsAmount);
            Assert.Equal(points - 300, human.PoliticalPoints);
            Assert.Equal(400, supply.PoliticalPointsCost);
            Assert.Equal(2, supply.CooldownTurnsRemaining);
            Assert.False(supply.IsAvailable);
            Assert.Null(SelectionManager.Instance.SelectedPlayerAbility);
        }

        [Fact]
        public void GodModeAirstrikeKillsTheDetectedTargetAndCostsMoreNextTime()
        {
            Play.Campaign(1);
            Object.FindObjectOfType<DebugOptions>().Set("_godMode", true);
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            human.TryAccquireIntel(true, false, Play.Units("Patrol Alpha")[0].Cell, ArmyType.Taliban);
            PlayerLoop.RunFrames(2);
            Unit taliban = PlayerManager.Instance.EnemyPlayer.AllUnits.Single(u => u.Detectable.IsDetectedBy(PlayerType.HumanPlayer));
            int points = human.PoliticalPoints;
            var airstrike = human.GetAbility<AirstrikePlayerAbility>();

            Play.Tap("AirstrikeButton");
            Play.ClickAt(taliban.Cell.Position);
            Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("F16AirstrikeExplosion(Clone)") != null, 2000));
            Play.Settle();
            Assert.True(taliban == null || !taliban.IsAlive);
            Assert.DoesNotContain(taliban, PlayerManager.Instance.EnemyPlayer.AllUnits);
            Assert.Equal(points - 500 + 50, human.PoliticalPoints); // the strike's cost, less the reward for hitting the Taliban
            Assert.Equal(750, airstrike.PoliticalPointsCost);
            Assert.Equal(airstrike.CooldownTurns, airstrike.CooldownTurnsRemaining);
            Assert.False(airstrike.IsAvailable);
        }

        [Fact]
        public void NegativePointsForConsecutiveTurnsWarnThenFailTheObjective()
        {
            Play.Skirmish("15");
            Object.FindObjectOfType<PoliticalDefeat>().Set("_minConsecutiveTurns", 2);
            PlayerManager.Instance.HumanPlayer.LosePoliticalPoints(20000, PoliticalPointsCause.Political);
            Assert.Contains("NewspaperDialog: Congress threatens to cut funding", Play.EndTurn());
            Assert.False(PoliticalDefeat.Instance.IsPoliticalDefeat);
            Play.EndTurn();
            Assert.True(PoliticalDefeat.Instance.IsPoliticalDefeat);
            Assert.Equal(ScenarioStatus.Failed, Scenario.Instance.GetObjective(BaseScene.ObjectiveKey).ScenarioStatus);
            Assert.True(PlayerLoop.RunUntil(() => GameManager.Instance.GameOver, 2000));
        }

        [Fact]
        public void DifficultyFromTheFactoryTunesTheScenarioUntilRecycled()
        {
            Play.Campaign(1);
            int militia = Scenario.Instance.MilitiaSpawnProbabilityModifier;
            GameObject hard = ObjectFactory.Prefetch(Difficulty.Hard.ToString()).Position(new Vector3(5f, 0f, 7f)).Spawn().gameObject;
            Assert.True(hard.activeInHierarchy);
            Assert.Equal(new Vector3(5f, 0f, 7f), hard.transform.position);
            Assert.Equal(militia + 10, Scenario.Instance.MilitiaSpawnProbabilityModifier);
            ObjectFactory.Recycle(hard);
            Assert.False(hard.activeSelf);
            Assert.Equal(militia, Scenario.Instance.MilitiaSpawnProbabilityModifier);

            ObjectFactory.ObjectFactoryPrototype mine = ObjectFactory.Prototypes["ExplosionMine"];
            mine.maxCount = 1;
            mine.maxCountBehaviour = ObjectFactory.MaxCountBehaviour.RecycleOldest;
            ObjectFactory.Prefetch("ExplosionMine", new Vector3(1f, 0f, 1f), -1).Spawn();
            Assert.Equal(new Vector3(9f, 0f, 9f), ObjectFactory.Prefetch("ExplosionMine", new Vector3(9f, 0f, 9f), -1).Spawn().gameObject.transform.position); // the oldest, moved

            GameObject crate = ObjectFactory.Prefetch("SupplyCrate").Spawn().gameObject;
            Assert.True(crate.activeSelf);
            Assert.True(ObjectFactory.RecycleAllInCategory("Effects") > 0);
            Assert.False(crate.activeSelf);

            // A spawner in a spawned prefab spawns its prototype under itself; a disabled one spawns nothing.
            var holder = new GameObject("Holder");
            holder.transform.position = new Vector3(3f, 0f, 4f);
            var spawner = holder.AddComponent<ObjectFactorySpawner>().Set("_spawnObject", "SupplyCrate").Set("_doParent", true);
            spawner.OnSpawn();
            Assert.Equal(1, holder.transform.childCount);
            Assert.True(holder.transform.GetChild(0).gameObject.activeSelf);
            Assert.Equal(holder.transform.position, holder.transform.GetChild(0).position);
            spawner.enabled = false;
            spawner.OnSpawn();
            Assert.Equal(1, holder.transform.childCount);

            // With no factory registered, the one placed in Resources is instantiated and registered.
            var asset = PlayerLoop.CreatePrefab("ObjectFactory").AddComponent<ObjectFactory>();
            Resources.Register("ObjectFactory", asset);
            ObjectFactory.objectFactories = null;
            Assert.True(ObjectFactory.Validate());
            Assert.True(ObjectFactory.objectFactories[0].gameObject.scene.IsValid());
            Resources.Register("ObjectFactory", null);
        }

        [Fact]
        public void InfiniteSupplyCheatKeepsRations()
        {
            Play.Campaign(1);
            Unit patrol = Play.Units("Patrol Alpha")[0];
            int stock = patrol.GetComponent<RationConsumer>().CurrentGoodsAmount;
            Object.FindObjectOfType<DebugOptions>().Set("_infiniteSupply", true);
            Play.EndTurn();
            Assert.Equal(stock, patrol.GetComponent<RationConsumer>().CurrentGoodsAmount);
            Object.FindObjectOfType<DebugOptions>().Set("_infiniteSupply", false);
            Play.EndTurn();
            Assert.Equal(stock - 1, patrol.GetComponent<RationConsumer>().CurrentGoodsAmount);
        }

        [Fact]
        public void InspectorMenuCheatsKillPromoteAndSwayVillages()
        {
            Play.Campaign(1);
            Unit enemy = PlayerManager.Instance.EnemyPlayer.AllUnits.First();
            Menu(enemy.Health, "Kill");
            Play.Settle();
            Assert.True(enemy == null || enemy.Health.IsDead);

            var promotion = Play.Units("Patrol Alpha")[0].GetComponent<UnitPromotion>();
            int rank = promotion.CurrentRank;
            Menu(promotion, "Promote");
            Assert.Equal(rank + 1, promotion.CurrentRank);

            Village village = Object.FindObjectsOfType<Village>().First();
            int hm = village.HeartsAndMinds;
            Menu(village, "Increase Hearts And Minds");
            Assert.Equal(hm + 1, village.HeartsAndMinds);
            Menu(village, "Decrease Hearts And Minds");
            Assert.Equal(hm, village.HeartsAndMinds);

            var console = Object.FindObjectOfType<Console>();
            Assert.Contains(console.logs, l => l.logString.StartsWith("========= Storm: 2") && l.type == LogType.Log);
            Input.SetKey(KeyCode.BackQuote, true);
            PlayerLoop.RunFrame();
            Input.SetKey(KeyCode.BackQuote, false);
            Assert.True(console.showConsoleButton);
        }

        [Fact]
        public void TheConsoleKeepsTheNewestLogsPastItsLimit()
        {
            Play.Campaign(1);
            var console = Object.FindObjectOfType<Console>();
            for (int i = 0; i <= console.maxLogs; i++)
                Debug.Log("line " + i);
            Assert.Equal(console.maxLogs, console.logs.Count);
            Assert.Equal("line " + console.maxLogs, console.logs.Last().logString);
        }

        [Fact]
        public void VisitingAVillageWinsHeartsAndMinds()
        {
            Play.Campaign(1);
            Unit patrol = Play.Units("Patrol Alpha")[0];
            Village village = Object.FindObjectsOfType<Village>().First(v => v.GetComponent<Structure>().Cell.Coordinate.Equals(new HexCoordinate(0, 0, 0)));
            int hm = village.HeartsAndMinds;
            SelectionManager.Instance.SelectObject(patrol.SelectableObject);
            Play.ClickAt(village.GetComponent<Structure>().Cell.Position);
            Play.Settle();
            Assert.Same(village.GetComponent<Structure>().Cell, patrol.Cell);
            Assert.True(village.HeartsAndMinds > hm);
            Assert.True(History.Instance.GetHeartsAndMindsDelta(1) > 0);
        }

        [Fact]
        public void UnitsRevealTheFogWithinTheirRangeAndIntelDetectsHiddenEnemies()
        {
            Play.Campaign(1);
            Unit patrol = Play.Units("Patrol Alpha")[0];
            HexCoordinate hq = Object.FindObjectOfType<Headquarters>().Structure.Cell.Coordinate;
            Assert.Equal(3, patrol.GetComponent<Detector>().GetCurrentDetectionRange());
            Cell edge = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(patrol.Cell.Coordinate) == 2 && c.Coordinate.DistanceTo(hq) > 7);
            Cell beyond = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(patrol.Cell.Coordinate) == 3 && c.Coordinate.DistanceTo(hq) > 8);
            PlayerLoop.RunFrames(100);
            Assert.True(edge.IsRevealed);
            Assert.Equal(0f, edge.FogLevel);
            Assert.False(beyond.IsRevealed);
            Assert.Equal(1f, beyond.FogLevel);

            Detectable[] taliban = PlayerManager.Instance.EnemyPlayer.AllUnits.Select(u => u.GetComponent<Detectable>()).ToArray();
            Assert.DoesNotContain(taliban, d => d.IsDetectedBy(PlayerType.HumanPlayer));
            PlayerManager.Instance.HumanPlayer.TryAccquireIntel(true, false, patrol.Cell, ArmyType.Taliban);
            PlayerLoop.RunFrames(2);
            Assert.Single(taliban, d => d.IsDetectedBy(PlayerType.HumanPlayer));
        }

        [Fact]
        public void HittingTheTalibanWinsSupportAndHittingTheMilitiaCostsIt()
        {
            OrderTests.StartSkirmish();
            new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_godMode", true);
            int turn = PlayerManager.Instance.HumanPlayer.CurrentTurn;
            Unit mrap = OrderTests.Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], OrderTests.FreeCell(TerrainType.Plains));
            Unit militia = OrderTests.Spawn(Prefabs.MilitiaInfantry, OrderTests.Neighbour(mrap.Cell));
            Village near = Object.FindObjectsOfType<Village>().OrderBy(v => v.Structure.Cell.Coordinate.DistanceTo(militia.Cell.Coordinate)).ThenBy(v => v.HeartsAndMinds).First();
            int hm = near.HeartsAndMinds;

            OrderTests.Order(mrap, mrap.GetComponent<DirectCombatAction>(), militia.Cell);
            Assert.True(militia == null || militia.Health.IsDead);
            Assert.Equal(-100, History.Instance.GetPoliticalPointsDelta(turn, PoliticalPointsCause.Conflict));
            Assert.Equal(hm - 5, near.HeartsAndMinds);

            mrap.ActionPoints.OnTurnStart();
            Unit taliban = OrderTests.Spawn(Prefabs.TalibanInfantry, OrderTests.Neighbour(mrap.Cell));
            OrderTests.Order(mrap, mrap.GetComponent<DirectCombatAction>(), taliban.Cell);
            Assert.Equal(taliban.Health.MaxHealth - 1, taliban.Health.CurrentHealth);
            Assert.Equal(-100 + 50, History.Instance.GetPoliticalPointsDelta(turn, PoliticalPointsCause.Conflict));
            Assert.Equal(-5 + 2, History.Instance.GetHeartsAndMindsDelta(turn, HeartsAndMindsCause.Conflict));
        }

        [Fact]
        public void SpottedTalibanStayMarkedMinesShowWhenFoundAndLoadedHelicoptersSeeFarther()
        {
            OrderTests.StartSkirmish();
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            System.Func<Cell, bool> unwatched = c => human.AllUnits.All(u => u.Cell == null || u.Cell.Coordinate.DistanceTo(c.Coordinate) > 6);
            Mine mine = OrderTests.PlaceMine(OrderTests.FreeCell(TerrainType.Plains, unwatched));
            GameObject model = mine.transform.Find("Model").gameObject;
            Assert.False(model.activeSelf);
            mine.GetComponent<Detectable>().DetectWithIntelligence();
            PlayerLoop.RunFrame();
            Assert.True(model.activeSelf);

            // A Taliban unit spotted by a passing vehicle stays marked where it stands after the vehicle drives off, until it moves.
            Cell start = OrderTests.FreeCell(TerrainType.Plains, c => unwatched(c) && c.Coordinate.DistanceTo(mine.Cell.Coordinate) > 6
                && Ahead(c, 4) != null && OrderTests.Free(Ahead(c, 4), TerrainType.Plains) && CellManager.Instance.GetNeighbours(Ahead(c, 2)).Append(Ahead(c, 2)).All(n => OrderTests.Free(n, TerrainType.Plains)));
            Cell hide = Ahead(start, 2), goal = Ahead(start, 4); // straight on: the way around passes next to the hideout
            Unit taliban = OrderTests.Spawn(Prefabs.TalibanInfantry, hide);
            Unit mrap = OrderTests.Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], start);
            Assert.False(taliban.Detectable.IsDetectedBy(PlayerType.Human));
            OrderTests.Order(mrap, mrap.MoveAction, goal);
            Assert.True(taliban.Detectable.IsDetectedBy(PlayerType.Human));
            mrap.ActionPoints.OnTurnStart();
            OrderTests.Order(mrap, mrap.MoveAction, Ahead(start, -1));
            Assert.Equal(3, mrap.Cell.Coordinate.DistanceTo(hide.Coordinate));
            Assert.True(taliban.Detectable.IsDetectedBy(PlayerType.Human));
            taliban.ChangeCell(goal);
            PlayerLoop.RunFrames(2);
            Assert.False(taliban.Detectable.IsDetectedBy(PlayerType.Human));

            // Troops aboard a helicopter add their sight to its own, plus one.
            Unit sf = OrderTests.Spawn(Prefabs.UsUnits[UnitType.SpecialForces], OrderTests.FreeCell(TerrainType.Plains));
            Unit helicopter = OrderTests.Spawn(Prefabs.UsUnits[UnitType.MediumLiftHelicopter], OrderTests.Neighbour(sf.Cell));
            Detector sight = helicopter.GetComponent<Detector>();
            Assert.Equal(2, sight.GetCurrentDetectionRange());
            OrderTests.Order(helicopter, helicopter.GetComponent<LoadUnitAction>(), sf.Cell);
            Assert.Equal(4, sight.GetCurrentDetectionRange());
        }

        static Cell Ahead(Cell cell, int cells)
        {
            return CellManager.Instance.GetCellAtPosition(new HexCoordinate(cell.Coordinate.X, -cell.Coordinate.X - cell.Coordinate.Z + cells, cell.Coordinate.Z - cells));
        }
    }
}
