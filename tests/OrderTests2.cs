// Jobs 33 (FOB extensions, artillery pit), 35 (convoy), 36 (repair, refuel), 38 (upgrade), 28 (snipe): orders given as OrderTests gives them, through SelectionManager and the action's target click.
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using static Tests.OrderTests;

namespace Tests
{
    public class OrderTests2 : GameTest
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
            Assert.False(upgrade.CanBePerformedNow());
            while (!platoon.Promotion.IsMaximumRank)
                platoon.Promotion.IncreaseRank();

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
            Assert.True(howitzer.CanDegarrison());
            howitzer.TryUngarrison();
            RunUntilIdle();
            Assert.Equal(pitCell, howitzer.Cell);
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

            Order(sniper, snipe, taliban.Cell);
            Assert.Equal(taliban.Health.MaxHealth - 1, taliban.Health.CurrentHealth);
            Assert.False(snipe.CanBePerformedNow()); // once per turn

            sniper.ActionPoints.OnTurnStart(); // its next turn, without playing the enemy's
            snipe.OnTurnStart();
            Order(sniper, snipe, militia.Cell);
            Assert.True(militia.Health.IsDead);
            Assert.Equal(2, snipes);
        }
    }
}
