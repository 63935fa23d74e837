/*
 * Scenario action that spawns a sampled number of human-player units on open cells of a zone,
 * spreading the work over frames in a coroutine. Each unit is waited on until it leaves the
 * Initializing state, and only then are its supply, health, groups and title applied. The
 * component disables itself when the coroutine ends, and execution is ignored while it is
 * disabled, so it runs once unless re-enabled. It also exposes a save key built from its object,
 * type and prefab names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class SpawnHumanUnitsInZone : ScenarioActionBehaviour, ISavable
    {
        [SerializeField] private Zone _zone;
        [SerializeField] private Unit _unitPrefab;
        [SerializeField] private AdjustmentValue _count;
        [SerializeField, Tooltip("The name of the unit.\nReplaces # with a usage count or @ with the equivalent phonetic alphabet word")] private OptionalString _setName;
        [SerializeField, BitField] private int _addToGroups;
        [SerializeField] private HexCoordinate.Direction _startingDirection;
        [SerializeField] private OptionalInterval _remainingSupply;
        [SerializeField] private OptionalInterval _startingHealth;

        /// <summary>
        /// The format puts the object name first: object Wave1 with prefab Rifleman gives
        /// Wave1.SpawnHumanUnitsInZone.Rifleman.
        /// </summary>
        public string SaveClassName => string.Format("{2}.{1}.{0}", _unitPrefab.name, GetType().Name, name);

        private void OnEnable()
        {
        }

        public override void OnMyScenarioEventExecute()
        {
            // Guards against repeated runs; the coroutine clears enabled when it finishes.
            if (!enabled)
                return;

            StartCoroutine(ExecuteRoutine());
        }

        /// <summary>
        /// Spawn locations are fetched once and consumed by successive FindFirstOpenCell calls, so
        /// each unit gets a distinct cell. A null result skips that unit, so fewer than count can
        /// spawn.
        /// </summary>
        private System.Collections.IEnumerator ExecuteRoutine()
        {
            List<HexCoordinate> spawnLocations = GetSpawnLocations();

            int count = _count.SampleInteger(true);

            Vector3 cameraPosition = Vector3.zero;
            for (int i = 0; i < count; ++i)
            {
                Cell targetCell = FindFirstOpenCell(spawnLocations);
                if (targetCell == null)
                {
                    continue;
                }

                var rotation = HexCoordinate.GetRotation(_startingDirection);
                GameObject obj = GameObject.Instantiate(_unitPrefab.gameObject, targetCell.Position, rotation);
                var unit = obj.GetComponent<Unit>();
                obj.transform.rotation = rotation;

                // Wait until unit is spawned, even after a frame the unit can still be spawning
                while (unit.State == CellObjectState.Initializing)
                {
                    yield return null;
                }

                cameraPosition += targetCell.Position;
                if (unit != null)
                {
                    unit.name = _unitPrefab.gameObject.name;
                    // Supply and health are set only when their interval is configured and the
                    // component exists. Each is sampled per unit.
                    if (_remainingSupply.UseValue)
                    {
                        GoodsConsumer unitSupply = unit.GetComponent<GoodsConsumer>();
                        if (unitSupply != null)
                        {
                            unitSupply.SetStockAmount(_remainingSupply.Value.SampleInteger());
                        }
                    }

                    if (_startingHealth.UseValue)
                    {
                        Health health = unit.GetComponent<Health>();
                        if (health != null)
                        {
                            health.SetStartingHealth(_startingHealth.Value.SampleInteger());
                        }
                    }

                    // Groups and title are applied after the unit finishes initializing, like the
                    // stock and health values above.
                    unit.AddToGroups(_addToGroups);
                    if (_setName.IsValid)
                    {
                        unit.FormatTitle(_setName.Value);
                    }
                }
            }

            // Reached only after every requested unit has been handled. Disabling here makes the
            // next OnMyScenarioEventExecute return without doing anything.
            this.enabled = false;
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        /// <summary>
        /// Returns an empty list, so no unit spawns, when no zone is assigned.
        /// </summary>
        private List<HexCoordinate> GetSpawnLocations()
        {

            List<HexCoordinate> spawnLocations = new List<HexCoordinate>();
            if (_zone == null)
            {
                Debug.LogErrorFormat("No Zone specified for {0}", name);
                return spawnLocations;
            }

            _zone.GetRandomHexCoordinates(spawnLocations);
            return spawnLocations;
        }

        /// <summary>
        /// Works like the enemy spawner's search. It drops coordinates with no cell or a blocking
        /// structure, keeps those that fail only on terrain or occupancy, and removes the one it
        /// returns.
        /// </summary>
        private Cell FindFirstOpenCell(List<HexCoordinate> spawnLocations)
        {
            for (int i = 0; i < spawnLocations.Count; ++i)
            {
                Cell cell = SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(spawnLocations[i]);
                if (cell == null)
                {
                    spawnLocations.RemoveAt(i--);
                    continue;
                }

                if (cell.HasStructure && !cell.Structure.AllowsTraversal(_unitPrefab.UnitCategory))
                {
                    spawnLocations.RemoveAt(i--);
                    continue;
                }

                MoveAction moveAction = _unitPrefab.GetComponent<MoveAction>();
                if (moveAction.CanTraverseTerrain(cell.TerrainType) && !cell.HasUnit(_unitPrefab.CurrentOccupancyType))
                {
                    spawnLocations.RemoveAt(i);
                    return cell;
                }
            }
            return null;
        }

        /// <summary>
        /// Editor check that logs an error when the assigned prefab is not a human-player unit.
        /// </summary>
        private void OnValidate()
        {
            if (_unitPrefab != null && _unitPrefab.PlayerType != PlayerType.Human)
            {
                Debug.LogErrorFormat("Invalid unit type set for {0} on {1}.", GetType().Name, name);
            }
        }
    }
}
