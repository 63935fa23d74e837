/*
 * Scenario action that places a sampled number of copies of an enemy unit prefab on random open
 * cells of a zone. The zone's coordinates are fetched once and shared by all spawns in one
 * execution. Each search consumes the chosen coordinate, so two units never get the same cell, and
 * it discards coordinates that can never work. Spawned units join the configured objective groups
 * and can get a sampled starting health.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class SpawnEnemyUnitsInZone : ScenarioActionBehaviour
    {
        [SerializeField, BitField] private int _objectiveGroups;
        [SerializeField] private Zone _zone;
        [SerializeField] private AdjustmentValue _count;
        [SerializeField] private OptionalInterval _setHealth;
        [SerializeField] private Unit _unitPrefab;

        public override void OnMyScenarioEventExecute()
        {
            List<HexCoordinate> spawnLocations = GetSpawnLocations();
            int count = _count.SampleInteger(true);
            for (int i = 0; i < count; ++i)
            {
                Cell targetCell = FindFirstOpenCell(_unitPrefab.gameObject, spawnLocations);
                if (targetCell == null)
                {
                    // When no open cell remains, the iteration is skipped, so fewer than count
                    // units can appear.
                    continue;
                }

                GameObject obj = GameObject.Instantiate(_unitPrefab.gameObject, targetCell.Position, Quaternion.identity);
                Unit unit = obj.GetComponent<Unit>();
                if (unit != null)
                {
                    unit.name = _unitPrefab.gameObject.name;
                    unit.AddToGroups(_objectiveGroups);
                    // Health is set only when an interval is configured and the unit has health.
                    // It is sampled separately for each unit.
                    if (_setHealth.UseValue && unit.HasHealth)
                    {
                        unit.Health.SetStartingHealth(_setHealth.Value.SampleInteger());
                    }
                }
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        /// <summary>
        /// Returns an empty list, so nothing spawns, when no zone is assigned.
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
        /// Scans coordinates in list order. It returns the first cell whose terrain the prefab's
        /// MoveAction can cross and which holds no unit of the prefab's occupancy type.
        /// </summary>
        private Cell FindFirstOpenCell(GameObject gameObjectPrefab, List<HexCoordinate> spawnLocations)
        {
            for (int i = 0; i < spawnLocations.Count; ++i)
            {
                Cell cell = SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(spawnLocations[i]);
                if (cell == null)
                {
                    // Coordinates without a cell, or with a structure the unit category cannot
                    // pass, are dropped for good. The i-- keeps the element that slides into slot
                    // i from being skipped.
                    spawnLocations.RemoveAt(i--);
                    continue;
                }

                Unit unit = gameObjectPrefab.GetComponent<Unit>();
                if (cell.HasStructure && !cell.Structure.AllowsTraversal(unit.UnitCategory))
                {
                    spawnLocations.RemoveAt(i--);
                    continue;
                }

                MoveAction moveAction = gameObjectPrefab.GetComponent<MoveAction>();
                if (moveAction.CanTraverseTerrain(cell.TerrainType) && !cell.HasUnit(unit.CurrentOccupancyType))
                {
                    // Removing the chosen coordinate stops a later spawn from picking the same
                    // cell. Coordinates rejected only for terrain or occupancy stay in the list
                    // and are checked again on the next call.
                    spawnLocations.RemoveAt(i);
                    return cell;
                }
            }
            return null;
        }

        /// <summary>
        /// Editor check that logs an error when the assigned prefab is not an enemy unit.
        /// </summary>
        private void OnValidate()
        {
            if (_unitPrefab != null && _unitPrefab.PlayerType != PlayerType.Enemy)
            {
                Debug.LogErrorFormat("Invalid unit type set for {0} on {1}.", GetType().Name, name);
            }
        }
    }
}
