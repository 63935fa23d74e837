/*
 * Scenario action that lays a sampled number of mines on zone cells that the mine prefab accepts,
 * adding each mine to the configured groups. The zone's coordinate list is consumed from the front
 * as the search proceeds.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ScenarioActions
{
    public class SpawnMinesInZone : ScenarioActionBehaviour
    {
        [SerializeField] private Zone _zone;
        [SerializeField] private Mine _minePrefab;
        [SerializeField] private AdjustmentValue _count;
        [SerializeField, BitField] private int _objectiveGroups;

        public override void OnMyScenarioEventExecute()
        {
            List<HexCoordinate> spawnLocations = GetSpawnLocations();

            int count = _count.SampleInteger(true);
            // Stops once enough mines are placed or the coordinates run out. For example, a count
            // of 4 with only 2 usable cells places 2.
            while (count > 0 && spawnLocations.Count > 0)
            {
                Cell targetCell = FindFirstOpenCell(spawnLocations);
                if (targetCell == null)
                {
                    // FindFirstOpenCell returns null only after emptying the list, so this
                    // continue leads straight to the loop's exit.
                    continue;
                }

                Mine mine = GameObject.Instantiate(_minePrefab, targetCell.Position, Quaternion.identity);
                mine.name = _minePrefab.gameObject.name;
                mine.AddToGroups(_objectiveGroups);
                --count;
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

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
        /// Every coordinate it examines is removed, whether accepted or not, so each coordinate is
        /// tried at most once per execution.
        /// </summary>
        private Cell FindFirstOpenCell(List<HexCoordinate> spawnLocations)
        {
            while (spawnLocations.Count > 0)
            {
                Cell cell = SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(spawnLocations[0]);
                if (cell != null && _minePrefab.CanPlaceMineOnCell(cell))
                {
                    spawnLocations.RemoveAt(0);
                    return cell;
                }
                spawnLocations.RemoveAt(0);
            }
            return null;
        }
    }
}
