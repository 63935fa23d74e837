/*
 * Scenario action that places copies of a structure prefab on randomly ordered cells of a zone. On
 * execute it gathers the zone's coordinates once and samples the spawn count from the
 * AdjustmentValue. For each spawn, FindFirstOpenCell takes the first usable coordinate from that
 * shared list and removes it so it cannot be picked again. Each new structure gets the prefab's
 * name and the configured objective groups, plus a formatted title when a name is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class SpawnStructuresInZone : ScenarioActionBehaviour
    {
        [SerializeField] private Zone _zone;
        [SerializeField] private Structure _structurePrefab;
        [SerializeField] private AdjustmentValue _count;
        
        [Tooltip("The name of the structure.\nReplaces # with a usage count or @ with the equivalent phonetic alphabet word")]
        [SerializeField] private OptionalString _setName;
        
        [SerializeField, BitField] private int _objectiveGroups;

        public override void OnMyScenarioEventExecute()
        {
            List<HexCoordinate> spawnLocations = GetSpawnLocations();

            // Passing true applies the operation's sign, so a count of zero or less spawns
            // nothing.
            int count = _count.SampleInteger(true);
            for (int i = 0; i < count; ++i)
            {
                Cell cell = FindFirstOpenCell(spawnLocations);
                if (cell == null)
                {
                    // When no open cell remains, the spawn is skipped, so fewer structures than
                    // count can appear.
                    continue;
                }

                Structure structure = Instantiate(_structurePrefab.gameObject, cell.Position, Quaternion.identity).GetComponent<Structure>();
                if (structure != null)
                {
                    // Instantiate gives the copy a "(Clone)" suffix, and this line replaces that
                    // name with the prefab's name.
                    structure.name = _structurePrefab.gameObject.name;
                    structure.transform.position = cell.Position;

                    structure.AddToGroups(_objectiveGroups);

                    if (_setName.IsValid)
                    {
                        structure.FormatTitle(_setName.Value);
                    }
                }
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        private List<HexCoordinate> GetSpawnLocations()
        {
            List<HexCoordinate> spawnLocations = new List<HexCoordinate>();
            // With no zone the list stays empty, so FindFirstOpenCell returns null for every spawn
            // and nothing is placed.
            if (_zone == null)
            {
                Debug.LogErrorFormat("No Zone specified for {0}", name);
                return spawnLocations;
            }

            _zone.GetRandomHexCoordinates(spawnLocations);
            return spawnLocations;
        }

        /// <summary>
        /// Coordinates with no cell or with a structure are dropped for good. Cells blocked by a
        /// ground unit that cannot traverse the prefab are skipped but kept in the list.
        /// </summary>
        private Cell FindFirstOpenCell(List<HexCoordinate> spawnLocations)
        {
            for (int i = 0; i < spawnLocations.Count; ++i)
            {
                Cell cell = CellManager.Instance.GetCellAtPosition(spawnLocations[i]);
                // The i-- after RemoveAt makes the loop revisit index i, which now holds the
                // element that shifted down.
                if (cell == null || cell.HasStructure)
                {
                    // Remove invalid cell coordinates
                    spawnLocations.RemoveAt(i--);
                    continue;
                }

                // Ensure that this cell is not occupied by a unit that cannot traverse the structure
                Unit unit = cell.GetUnit(OccupancyType.Ground);
                if (unit != null && !_structurePrefab.AllowsTraversal(unit.UnitCategory))
                {
                    continue;
                }

                // Removing the chosen coordinate keeps the next spawn in the loop from landing on
                // the same cell.
                spawnLocations.RemoveAt(i);
                return cell;
            }

            return null;
        }
    }
}
