// Unit animation and combat effects, structure decals, the listener and detected sounds, detected particles, the campfire emitters menu.
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using static Tests.OrderTests;

namespace Tests
{
    public class AnimationTests : GameTest
    {
        readonly List<(Cell cell, Vector3 position, Vector3 forward)> _seen = new List<(Cell, Vector3, Vector3)>();

        [Fact]
        public void HowitzerTurnsFiresFromItsMuzzleAndTheUnitItKillsBurstsAndSinks()
        {
            StartSkirmish();
            new GameObject("DebugOptions").AddComponent<DebugOptions>().Set("_godMode", true); // the human's attacks always hit
            Unit howitzer = Spawn(Prefabs.UsUnits[UnitType.TowedArtillery], FreeCell(TerrainType.Plains));
            Cell far = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(howitzer.Cell.Coordinate) == 3 && Free(c, TerrainType.Plains));
            Unit enemy = Spawn(Prefabs.MilitiaInfantry, far); // one health point: one hit kills it
            Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], CellManager.Instance.GetNeighbours(far).First(c => Free(c, c.TerrainType))); // the spotter that sees it
            Transform gun = howitzer.transform.Find("Model"), muzzle = gun.Find("Muzzle");
            Vector3 toTarget = (far.Position - gun.position).WithY(0f).normalized;
            float aim = -1f, start = enemy.transform.position.y, lowest = start;
            bool flashAtMuzzle = false, burst = false;
            var fire = howitzer.GetComponent<IndirectCombatAction>();
            Assert.True(Vector3.Dot(gun.forward, toTarget) < 0.9f); // it must turn to face the target

            SelectionManager.Instance.SelectObject(howitzer.SelectableObject);
            SelectionManager.Instance.SelectUnitAction(fire);
            fire.OnTargetClicked(fire.GetTargetAtCell(far));
            Assert.True(PlayerLoop.RunUntil(() =>
            {
                aim = Mathf.Max(aim, Vector3.Dot(gun.forward.WithY(0f).normalized, toTarget));
                flashAtMuzzle |= muzzle.Find("ArtilleryMuzzleFlash(Clone)") != null;
                if (enemy != null && enemy.gameObject.activeSelf)
                {
                    lowest = Mathf.Min(lowest, enemy.transform.position.y);
                    burst |= enemy.transform.Find("UnitDeathExplosion(Clone)") != null;
                }
                return enemy == null || !enemy.gameObject.activeSelf;
            }, 2000));
            RunUntilIdle();

            Assert.True(aim > 0.99f); // the gun faced the target while firing, then turned back
            Assert.True(Vector3.Dot(gun.forward, Vector3.right) > 0.99f);
            Assert.True(flashAtMuzzle);
            Assert.Equal(far.Position, GameObject.Find("ArtilleryExplosion(Clone)").transform.position);
            Assert.Equal(far.Coordinate, Object.FindObjectOfType<ScorchMark>().Coordinate); // the scorch mark it left on the cell
            Assert.True(burst); // the dead unit's particles at its socket
            Assert.True(lowest < start - 5f); // it sank before it was removed
        }

        [Fact]
        public void MrapDrivesAlongItsPathFacingItThenShowsItsHitOnTheEnemy()
        {
            StartSkirmish();
            Unit mrap = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains));
            Cell start = mrap.Cell;
            Cell target = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(start.Coordinate) == 3 && Free(c, TerrainType.Plains) && CellManager.Instance.GetNeighbours(c).All(n => n.TerrainType == TerrainType.Plains)); // it rests on flat ground
            Watch(mrap);

            Order(mrap, mrap.MoveAction, target);

            List<Cell> path = AssertMovedAlongThePath(start, target);
            Assert.Equal(target, mrap.Cell);
            Assert.True(Vector3.Distance(target.Position, mrap.transform.position) < 0.5f, $"stops at {mrap.transform.position}, not {target.Position}");
            Assert.True(Vector3.Angle(mrap.transform.forward, target.Position - path[path.Count - 2].Position) < 15f);

            mrap.ActionPoints.OnTurnStart();
            Cell held = Neighbour(target);
            Spawn(Prefabs.MilitiaInfantry, held);
            Order(mrap, mrap.GetComponent<DirectCombatAction>(), held);
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("VehicleHitEffect") && Vector3.Distance(t.position, held.Position) < 0.5f); // its hit shown on the enemy
        }

        [Fact]
        public void BlackHawkFliesNoseDownToAMaintenanceYardAndLandsOnIt()
        {
            StartSkirmish();
            Cell hq = Object.FindObjectOfType<Headquarters>().Structure.Cell;
            Unit mrap = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains, c => c.Coordinate.DistanceTo(hq.Coordinate) > 6));
            Cell site = Neighbour(mrap.Cell);
            Order(mrap, mrap.GetComponent<BuildFOBAction>(), site);
            mrap.ActionPoints.OnTurnStart();
            Cell yard = CellManager.Instance.GetNeighbours(site).First(c => Free(c, TerrainType.Plains) && c.Coordinate.DistanceTo(mrap.Cell.Coordinate) <= 1);
            Order(mrap, mrap.GetComponents<BuildFOBExtensionAction>()[1], yard);
            Cell start = CellManager.Instance.AllCells.First(c => c.Coordinate.DistanceTo(yard.Coordinate) == 3 && Free(c, TerrainType.Plains));
            Unit helicopter = Spawn(Prefabs.UsUnits[UnitType.MediumLiftHelicopter], start);
            helicopter.GoodsConsumer.SetStockAmount(1); // low on fuel: it lands on the yard to refuel
            Animator animator = helicopter.GetComponentInChildren<Animator>();
            float pitch = 0f;
            Watch(helicopter, () => pitch = Mathf.Max(pitch, animator.GetFloat("Pitch")));

            Order(helicopter, helicopter.MoveAction, yard);

            AssertMovedAlongThePath(start, yard);
            Assert.True(pitch > 0.9f, $"pitched {pitch} in forward flight");
            Assert.True(Vector3.Distance(yard.Position, helicopter.transform.position) < 0.5f, $"over {helicopter.transform.position}, not {yard.Position}");
            Assert.Equal(OccupancyType.Ground, helicopter.CurrentOccupancyType);
            Assert.Equal(helicopter, yard.GetUnit(OccupancyType.Ground));
            Assert.Null(yard.GetUnit(OccupancyType.Air));
        }

        [Fact]
        public void VillageCampfireGoesOutOnAVisitDecalsAreLaidAndTheListenerHearsFromAboveTheGround()
        {
            StartSkirmish();
            Village village = Object.FindObjectOfType<Village>();
            Cell cell = village.GetComponent<Structure>().Cell;
            ParticleSystem smoke = village.GetComponentInChildren<ParticleSystem>();
            Assert.True(smoke.emission.enabled); // lit: the village can be visited
            Assert.Contains(village.GetComponentsInChildren<AudioSource>(), a => a.isPlaying && a.loop && a.clip.name == "Ambience_Village"); // its ambience, started with the game
            Unit patrol = Spawn(Prefabs.UsUnits[UnitType.Infantry], CellManager.Instance.GetNeighbours(cell).First(c => Free(c, c.TerrainType)));

            Order(patrol, patrol.MoveAction, cell);

            Assert.False(smoke.emission.enabled); // out until the visit's cooldown is over
            var controller = village.GetComponentInChildren<ParticleSystemController>();
            Menu(controller, "EnableEmitters");
            Assert.True(smoke.emission.enabled);

            Transform decal = village.transform.Find("VillageDecal(Clone)"), hqDecal = Object.FindObjectOfType<Headquarters>().transform.Find("HQDecal(Clone)");
            Assert.Equal(30f, decal.position.y);
            Assert.Equal(90f, hqDecal.eulerAngles.x, 3);

            Transform camera = Camera.main.transform, listener = camera.Find("Listener");
            Assert.Equal(camera.position.y / 2f, listener.position.y, 3); // halfway to the ground the camera looks at
            Assert.True(Vector3.Dot(listener.position - camera.position, camera.forward) > 0.99f * Vector3.Distance(listener.position, camera.position));
        }

        [Fact]
        public void EnemiesDieHeardAndBurstingOnlyWhereSeenAndADefusedMineIsAnnounced()
        {
            StartSkirmish();
            HexCoordinate hq = Object.FindObjectOfType<Headquarters>().Structure.Cell.Coordinate;
            Cell near = FreeCell(TerrainType.Plains);
            Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], near); // the spotter
            Unit seen = Spawn(Prefabs.MilitiaInfantry, Neighbour(near));
            Unit unseen = Spawn(Prefabs.MilitiaInfantry, CellManager.Instance.AllCells.First(c => Free(c, TerrainType.Plains) && c.Coordinate.DistanceTo(hq) > 12 && c.Coordinate.DistanceTo(near.Coordinate) > 12));
            PlayerLoop.RunFrames(5);
            Assert.False(unseen.GetComponent<Detectable>().IsDetectedBy(PlayerType.HumanPlayer));

            Assert.Equal((0f, false), Die(unseen)); // silent, no burst
            Assert.Equal((1f, true), Die(seen));

            Unit sweeper = Spawn(Prefabs.UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle], FreeCell(TerrainType.Plains, c => c.Coordinate.DistanceTo(near.Coordinate) > 2));
            PlaceMine(Neighbour(sweeper.Cell));
            Press(sweeper, sweeper.GetComponent<MineSweepAction>());
            Assert.True(PlayerLoop.RunUntil(() => Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip.name == "Bark_Mine_Defused"), 100));
        }

        /// <summary>Kills the unit from the inspector's menu; the volume its death is heard at, whether its death burst emits.</summary>
        static (float, bool) Die(Unit unit)
        {
            var heard = Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying && a.clip.name == "SFX_Unit_Death").ToList();
            Menu(unit.Health, "Kill");
            PlayerLoop.RunFrames(20);
            AudioSource death = Object.FindObjectsOfType<AudioSource>().Single(a => a.isPlaying && a.clip.name == "SFX_Unit_Death" && !heard.Contains(a));
            return (death.volume, unit.transform.Find("UnitDeathExplosion(Clone)").GetComponent<ParticleSystem>().emission.enabled);
        }

        /// <summary>The unit was seen off the cells' centres between them, facing the next cell of its path; returns the path.</summary>
        List<Cell> AssertMovedAlongThePath(Cell start, Cell target)
        {
            List<Cell> path = _seen.Select(s => s.cell).Distinct().ToList();
            Assert.Equal(new[] { start, target }, new[] { path[0], path.Last() });
            var between = _seen.Where(s => s.cell != start && s.cell != target && Vector3.Distance(s.position, s.cell.Position) > 4f).ToList();
            Assert.NotEmpty(between); // moved smoothly through the cells, not set from centre to centre
            foreach (var s in between)
            {
                Vector3 ahead = (path[path.IndexOf(s.cell) + 1].Position - s.cell.Position).WithY(0f); // the way on, whatever the ground's slope
                Assert.True(Vector3.Angle(s.forward.WithY(0f), ahead) < 30f, $"faces {s.forward} on the way to {ahead}");
            }
            return path;
        }

        /// <summary>Notes where the unit is and faces once a frame (after the game's updates) while its order runs.</summary>
        void Watch(Unit unit, System.Action also = null)
        {
            new GameObject("Watch").AddComponent<Watcher>().Frame = () =>
            {
                _seen.Add((unit.Cell, unit.transform.position, unit.transform.forward));
                also?.Invoke();
            };
        }

        class Watcher : MonoBehaviour
        {
            public System.Action Frame;

            void LateUpdate()
            {
                Frame();
            }
        }
    }
}
