// FOB extensions and the artillery pit, convoy, repair and refuel, upgrade, snipe, the base dialog (train ANA, degarrison), instant resupply and breakdown, transport (rappel, slung gun, cargo shown): orders given as OrderTests gives them, through SelectionManager and the action's target click.
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public partial class OrderTests : GameTest
    {
        [Fact]
        public void RepairOrderMendsADamagedVehicleForPoliticalPoints()
        {
            StartSkirmish();
            Unit mechanic = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains));
            Unit damaged = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], Neighbour(mechanic.Cell));
            damaged.Health.SetHealth(1);
            int points = PlayerManager.Instance.HumanPlayer.PoliticalPoints;

            Order(mechanic, mechanic.GetComponent<HealAction>(), damaged.Cell);

            Assert.Equal(damaged.Health.MaxHealth, damaged.Health.CurrentHealth);
            Assert.Equal(points - 100, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
        }

        [Fact]
        public void RefuelOrderFillsTheNeighboursTank()
        {
            StartSkirmish();
            Unit tanker = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains));
            Unit empty = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], Neighbour(tanker.Cell));
            empty.GoodsConsumer.SetStockAmount(1);
            var refuel = tanker.GetComponent<RefuelUnitAction>();
            Assert.Null(refuel.GetTargetAtCell(tanker.Cell));

            Order(tanker, refuel, empty.Cell);

            Assert.True(empty.GoodsConsumer.IsGoodsFull);
            Assert.Null(refuel.GetTargetAtCell(empty.Cell));
        }

        [Fact]
        public void FullyPromotedPlatoonIsReplacedBySpecialForces()
        {
            StartSkirmish();
            Unit platoon = Spawn(Prefabs.UsUnits[UnitType.Infantry], FreeCell(TerrainType.Plains));
            Cell cell = platoon.Cell;
            var upgrade = platoon.GetComponent<UpgradePromotedUnitAction>();
            var ambush = platoon.GetComponent<AmbushAction>();
            Assert.False(upgrade.CanBePerformedNow());
            Assert.False(Shown(platoon, ambush)); // locked until fully promoted
            while (!platoon.Promotion.IsMaximumRank)
                platoon.Promotion.IncreaseRank();
            Assert.True(Shown(platoon, ambush));

            Press(platoon, upgrade);
            PlayerLoop.RunFrames(2);

            Assert.Contains(cell.GetAllUnits(), u => u.UnitType == UnitType.SpecialForces);
            Assert.DoesNotContain(cell.GetAllUnits(), u => u.UnitType == UnitType.Infantry);
        }

        [Fact]
        public void FobExtensionIsBuiltBesideTheFobHoldsArtilleryAndCostsMoreForTheSecond()
        {
            StartSkirmish();
            var bases = Object.FindObjectsOfType<Structure>().Where(s => s.GetComponent<Village>() != null || s.GetComponent<Headquarters>() != null).Select(s => s.Cell.Coordinate).ToList();
            Unit mrap = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains, c => bases.All(b => b.DistanceTo(c.Coordinate) > 6)));
            Cell site = Neighbour(mrap.Cell);
            Order(mrap, mrap.GetComponent<BuildFOBAction>(), site);
            var fob = site.Structure.GetComponent<ForwardOperatingBase>();
            var extend = mrap.GetComponent<BuildFOBExtensionAction>();
            Assert.Null(extend.GetTargetAtCell(CellManager.Instance.AllCells.First(c => Free(c, TerrainType.Plains) && c.Coordinate.DistanceTo(site.Coordinate) > 3)));
            Unit howitzer = Spawn(Prefabs.UsUnits[UnitType.TowedArtillery], FreeCell(TerrainType.Plains));
            CommandManager.Instance.AddCommand(new StoreUnitCommand(howitzer, fob.Garrison), howitzer.Player);
            RunUntilIdle();
            Assert.False(howitzer.CanDegarrison()); // towed artillery leaves a FOB only into a pit
            mrap.ActionPoints.OnTurnStart();
            Cell pitCell = CellManager.Instance.GetNeighbours(site).First(c => Free(c, TerrainType.Plains) && c.Coordinate.DistanceTo(mrap.Cell.Coordinate) <= 1);
            int points = PlayerManager.Instance.HumanPlayer.PoliticalPoints;

            Order(mrap, extend, pitCell);

            FOBExtension extension = pitCell.Structure.GetComponent<FOBExtension>();
            Assert.Equal(fob, extension.ForwardOperatingBase);
            Assert.Contains(extension, fob.Extensions);
            Assert.Equal(points - 500, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
            SelectionManager.Instance.TrySelectCell(pitCell); // an empty pit stands for its FOB
            Assert.Equal(fob.Structure.SelectableObject, SelectionManager.Instance.SelectedObject);
            SelectionManager.Instance.DeselectObject();
            mrap.ActionPoints.OnTurnStart();
            Order(mrap, mrap.MoveAction, pitCell);
            SelectionManager.Instance.DeselectObject(); // a unit left on the pit joins the FOB's garrison
            RunUntilIdle();
            Assert.Equal(fob.Garrison, mrap.CurrentStorage);
            Assert.True(howitzer.CanDegarrison());
            howitzer.TryUngarrison();
            RunUntilIdle();
            Assert.Equal(pitCell, howitzer.Cell);
            SelectionManager.Instance.SelectObject(howitzer.SelectableObject);
            SelectionManager.Instance.DeselectObject();
            RunUntilIdle();
            Assert.False(howitzer.IsStored); // the gun stays in its pit
            Assert.Equal(mrap.GetComponent<DirectCombatAction>(), pitCell.Structure.GetComponent<IDefenderAction>().Combatant); // an attack on the pit meets the FOB's garrison
            Cell second = CellManager.Instance.GetNeighbours(site).First(c => Free(c, TerrainType.Plains));
            Assert.Equal(1250, extend.GetPoliticalPointsCost(extend.GetTargetAtCell(second)));
        }

        [Fact]
        public void ConvoyFollowerTrailsItsLeader()
        {
            StartSkirmish();
            Unit leader = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains));
            Unit follower = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], Neighbour(leader.Cell));

            Order(follower, follower.GetComponent<ConvoyAction>(), leader.Cell);
            Assert.Equal(leader.GetComponent<FollowAction>(), follower.GetComponent<FollowAction>().Leader);

            Cell start = leader.Cell;
            Cell target = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(start.Coordinate) == 2 && Free(c, TerrainType.Plains) && c.Coordinate.DistanceTo(follower.Cell.Coordinate) == 3);
            Order(leader, leader.MoveAction, target);

            Assert.Equal(target, leader.Cell);
            Assert.True(PlayerLoop.RunUntil(() => follower.Cell == leader.GetComponent<FollowAction>().TrailCell, 1000)); // it follows in the leader's tracks after the order ends
            Assert.Equal(1, follower.Cell.Coordinate.DistanceTo(target.Coordinate));
        }

        [Fact]
        public void SnipeKillsMilitiaOutrightAndWoundsOtherInfantryAtRange()
        {
            StartSkirmish();
            new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_godMode", true);
            Unit sniper = Spawn(Prefabs.UsUnits[UnitType.SpecialForces], FreeCell(TerrainType.Plains));
            var at2 = CellManager.Instance.AllCells.Where(c => c.Coordinate.DistanceTo(sniper.Cell.Coordinate) == 2 && Free(c, c.TerrainType)).ToList();
            Unit taliban = Spawn(Prefabs.TalibanInfantry, at2[0]), militia = Spawn(Prefabs.MilitiaInfantry, at2[1]), technical = Spawn(Prefabs.TalibanVehicle, at2[2]);
            var snipe = sniper.GetComponent<SnipeAction>();
            int snipes = 0;
            sniper.Player.onUnitPerformedSnipe.AddListener(u => snipes++);
            Assert.False(snipe.CanAttackUnitNow(technical)); // infantry only
            Assert.False(snipe.CanAttackStructureNow(Object.FindObjectOfType<Headquarters>().GetComponent<Structure>()));
            TerrainManager.Instance.StormAlpha = 1f; // in a sand storm its range is the storm's, 1
            Assert.False(snipe.CanAttackUnitNow(taliban));
            Assert.Null(snipe.GetTargetAtCell(taliban.Cell));
            TerrainManager.Instance.StormAlpha = 0f;

            Order(sniper, snipe, taliban.Cell);
            Assert.Equal(taliban.Health.MaxHealth - 1, taliban.Health.CurrentHealth);
            Assert.False(snipe.CanBePerformedNow()); // once per turn

            sniper.ActionPoints.OnTurnStart(); // its next turn, without playing the enemy's
            snipe.OnTurnStart();
            Order(sniper, snipe, militia.Cell);
            Assert.True(militia.Health.IsDead);
            Assert.Equal(2, snipes);
        }

        [Fact]
        public void BaseDialogTrainsAnaUpToTheBasesCapAndSendsAGarrisonedUnitOut()
        {
            StartSkirmish();
            Structure hq = Object.FindObjectOfType<Headquarters>().GetComponent<Structure>();
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            int points = human.PoliticalPoints;
            var trained = new System.Collections.Generic.List<Unit>();
            human.onUnitTrained.AddListener(trained.Add);
            SelectionManager.Instance.SelectObject(hq.SelectableObject);
            PlayerLoop.RunFrame();

            for (int i = 0; i < 3 && TrainButton() != null; i++)
                TrainButton().Button.onClick.Invoke(); // each rifle platoon in turn, until the HQ's cap of two infantry is reached
            Assert.Equal(2, hq.Garrison.StoredUnits.Count(u => u.GetComponent<UnitTrainer>() is UnitTrainer t && t.IsCurrentlyTraining));
            Assert.Equal(points - 500, human.PoliticalPoints);
            SelectionManager.Instance.DeselectObject();
            Play.EndTurn();

            Assert.Equal(2, trained.Count);
            Assert.All(trained, u => Assert.Equal(ArmyType.AfghanArmy, u.Army));
            Assert.All(trained, u => Assert.Contains(u, hq.Garrison.StoredUnits));
            SelectionManager.Instance.SelectObject(hq.SelectableObject);
            PlayerLoop.RunFrame();
            Assert.Null(TrainButton()); // the trained ANA fill the cap

            Object.FindObjectsOfType<DegarrisonElementAction>().First(d => d.gameObject.activeInHierarchy && d.Get("_cellObject") == (object)trained[0]).Button.onClick.Invoke();
            RunUntilIdle();
            Assert.Equal(trained[0].SelectableObject, SelectionManager.Instance.SelectedObject);
            Assert.False(UIManager.Instance.BaseDialog.IsInQueue);
            Assert.False(trained[0].IsStored);
        }

        [Fact]
        public void InfantryNearABaseResuppliesInstantlyAndAVehicleOutOfFuelBreaksDown()
        {
            StartSkirmish();
            Cell hq = Object.FindObjectOfType<Headquarters>().Structure.Cell;
            Unit near = Spawn(Prefabs.UsUnits[UnitType.SpecialForces], FreeCell(TerrainType.Plains));
            Unit far = Spawn(Prefabs.UsUnits[UnitType.SpecialForces], FreeCell(TerrainType.Plains, c => c.Coordinate.DistanceTo(hq.Coordinate) > 5));
            Unit mrap = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains, c => c.Coordinate.DistanceTo(hq.Coordinate) > 5));
            foreach (Unit unit in new[] { near, far, mrap })
                unit.GoodsConsumer.ConsumeGoods(unit.GoodsConsumer.CurrentGoodsAmount);
            var resupply = near.GetComponent<InstantResupplyAction>();
            Assert.False(Shown(far, far.GetComponent<InstantResupplyAction>())); // out of the HQ's radius

            Press(near, resupply);
            Assert.True(near.GoodsConsumer.IsGoodsFull);
            Assert.False(resupply.CanBePerformedNow());

            Play.EndTurn();
            Assert.True(mrap.Health.IsBrokenDown);
            Assert.Equal(mrap.Health.MaxHealth - 1, mrap.Health.CurrentHealth);
        }

        [Fact]
        public void HelicopterShowsItsTroopsAndRopesThemDownOntoAMountain()
        {
            StartSkirmish();
            Cell peak = CellManager.Instance.AllCells.First(c => Free(c, TerrainType.Mountains) && CellManager.Instance.GetNeighbours(c).Count(n => Free(n, TerrainType.Plains)) >= 2);
            Cell field = CellManager.Instance.GetNeighbours(peak).First(n => Free(n, TerrainType.Plains));
            Unit infantry = Spawn(Prefabs.UsUnits[UnitType.SpecialForces], field);
            Unit helicopter = Spawn(Prefabs.UsUnits[UnitType.MediumLiftHelicopter], CellManager.Instance.GetNeighbours(peak).First(n => Free(n, TerrainType.Plains)));
            GameObject troops = helicopter.transform.Find("Troops").gameObject;
            Transform model = infantry.GetComponentInChildren<ShrinkWhenStoredAnimator>(true).transform;
            Assert.False(troops.activeSelf);

            Order(helicopter, helicopter.GetComponent<LoadUnitAction>(), infantry.Cell);
            Assert.True(infantry.IsStored);
            Assert.True(troops.activeSelf); // infantry seen aboard
            Assert.Equal(Vector3.zero, model.localScale); // shrunk into the helicopter

            helicopter.ActionPoints.OnTurnStart();
            var unload = helicopter.GetComponent<UnloadUnitAction>();
            SelectionManager.Instance.SelectObject(helicopter.SelectableObject);
            SelectionManager.Instance.SelectUnitAction(unload);
            PlayerLoop.RunFrame(); // the player's input highlights the cells, taking up the infantry's loading rule
            Order(helicopter, unload, peak);
            Assert.False(infantry.IsStored);
            Assert.Equal(peak, infantry.Cell);
            Assert.False(troops.activeSelf);
            Assert.Equal(Vector3.one, model.localScale);
        }

        [Fact]
        public void BaseDialogShowsTheTroopsAboardAGarrisonedHelicopterAndUnloadsThem()
        {
            StartSkirmish();
            Structure hq = Object.FindObjectOfType<Headquarters>().GetComponent<Structure>();
            Unit helicopter = Spawn(Prefabs.UsUnits[UnitType.MediumLiftHelicopter], FreeCell(TerrainType.Plains));
            CommandManager.Instance.AddCommand(new StoreUnitCommand(helicopter, hq.Garrison), helicopter.Player);
            RunUntilIdle();
            SelectionManager.Instance.SelectObject(hq.SelectableObject);
            PlayerLoop.RunFrame();
            Object.FindObjectsOfType<GarrisonedUnitOptionButton>().First(b => b.Get("_option") == (object)helicopter.UnitStorage).Button.onClick.Invoke(); // load a unit
            PlayerLoop.RunFrame();
            ((RectTransform)UIManager.Instance.BaseDialog.Get("_pickerContainer")).GetComponentInChildren<Button>().onClick.Invoke(); // the first one offered
            PlayerLoop.RunFrames(2);
            Unit aboard = helicopter.UnitStorage.GetFirstStoredUnit();

            Object.FindObjectsOfType<DegarrisonElementAction>().First(d => d.gameObject.activeInHierarchy && d.Get("_cellObject") == (object)aboard).Button.onClick.Invoke(); // its row, below the helicopter's
            Assert.Equal(hq.Garrison, aboard.CurrentStorage);
            Assert.True(helicopter.UnitStorage.IsEmpty);
        }

        [Fact]
        public void SelectedTransportShowsTheGoodsItCarries()
        {
            StartSkirmish();
            Unit helicopter = Spawn(Prefabs.UsUnits[UnitType.MediumLiftHelicopter], Object.FindObjectOfType<Headquarters>().GetComponent<Structure>().Cell);
            SelectionManager.Instance.SelectObject(helicopter.SelectableObject);
            var cargo = ((Component)UIManager.Instance.Get("_selectedObjectDisplay")).GetComponentInChildren<UnitCargoDisplay>(true);
            Assert.False(cargo.gameObject.activeSelf); // nothing aboard

            helicopter.GetComponents<CollectGoodsAction>().First(a => a.GoodsType == GoodsType.Supply).OnGarrisonOptionButtonPressed();
            SelectionManager.Instance.DeselectObject();
            SelectionManager.Instance.SelectObject(helicopter.SelectableObject);

            Assert.True(cargo.gameObject.activeSelf);
            Assert.Equal("Supply", cargo.GetComponentsInChildren<Text>(true).Single().text);
        }

        [Fact]
        public void HelicopterSetsAHowitzerDownOnlyAtTheHeadquarters()
        {
            StartSkirmish();
            Cell hq = Object.FindObjectOfType<Headquarters>().GetComponent<Structure>().Cell;
            Unit howitzer = Spawn(Prefabs.UsUnits[UnitType.TowedArtillery], FreeCell(TerrainType.Plains));
            Unit chinook = Spawn(Prefabs.UsUnits[UnitType.HeavyLiftHelicopter], Neighbour(howitzer.Cell));
            Order(chinook, chinook.GetComponent<LoadUnitAction>(), howitzer.Cell);
            Assert.True(howitzer.IsStored);
            GameObject sling = chinook.transform.Find("SlungGun").gameObject;
            Assert.True(sling.activeSelf); // the gun hangs under it

            chinook.ActionPoints.OnTurnStart();
            var unload = chinook.GetComponent<UnloadUnitAction>();
            SelectionManager.Instance.SelectObject(chinook.SelectableObject);
            SelectionManager.Instance.SelectUnitAction(unload);
            PlayerLoop.RunFrame();
            Assert.Null(unload.GetTargetAtCell(Neighbour(chinook.Cell))); // not onto open ground
            Order(chinook, unload, hq);
            Assert.False(chinook.GetComponent<UnitStorage>().IsUnitStored(howitzer));
            Assert.Equal(hq, howitzer.Cell);
            Assert.False(sling.activeSelf);
        }

        static bool Shown(Unit unit, UnitAction action)
        {
            SelectionManager.Instance.DeselectObject();
            SelectionManager.Instance.SelectObject(unit.SelectableObject);
            PlayerLoop.RunFrame();
            return Object.FindObjectsOfType<UnitActionButton>().Any(b => b.gameObject.activeInHierarchy && b.Get("_action") == (object)action);
        }

        static GarrisonedUnitOptionButton TrainButton()
        {
            return Object.FindObjectsOfType<GarrisonedUnitOptionButton>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.GetComponentInChildren<Tooltip>(true).Text.StartsWith("Begin training"));
        }
    }
}
