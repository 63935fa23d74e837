/*
 * Scenario action that orders the enemy player to send infantry on ambush missions, optionally
 * using filtered units and target cells from a zone. The mission count is the number of filtered
 * units, raised to a sampled minimum when one is set. Each mission gets either a target cell from
 * the zone or no target.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ScenarioActions
{
    public class LaunchEnemyAmbushMission : ScenarioActionBehaviour
    {
        [SerializeField] private OptionalFilter _enemyUnitFilter;
        [SerializeField] private OptionalZone _targetZone;
        [SerializeField] private OptionalAdjustmentValue _minMissionCount;

        public override void OnMyScenarioEventExecute()
        {
            List<Unit> units = new List<Unit>();
            if (_enemyUnitFilter.IsValid)
            {
                _enemyUnitFilter.Value.GetCellObjects<Unit>(units);
            }

            int count = units.Count;
            if (_minMissionCount.UseValue)
            {
                // For example, 2 filtered units and a sampled minimum of 4 give 4 missions, the
                // last two with no existing unit.
                count = Mathf.Max(count, _minMissionCount.Value.SampleInteger(true));
            }

            A11EnemyPlayer enemyPlayer = SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer as A11EnemyPlayer;

            List<HexCoordinate> locations = new List<HexCoordinate>();
            if (_targetZone.IsValid)
            {
                _targetZone.Value.GetRandomHexCoordinates(locations);
            }

            int coordIndex = 0;
            for (int i = 0; i < count; ++i)
            {
                // Missions beyond the filtered units get a null unit. It is passed by ref, so the
                // enemy player call may assign one.
                Unit unit = i < units.Count ? units[i] : null;
                if (locations.Count > 0)
                {
                    Cell target = SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(locations[coordIndex]);
                    // Target coordinates are reused round-robin, so with 3 locations and 5
                    // missions the indices go 0, 1, 2, 0, 1.
                    if (++coordIndex >= locations.Count)
                    {
                        coordIndex = 0;
                    }

                    enemyPlayer.SendTalibanInfantryToAmbush(ref unit, target);
                }
                else
                {
                    // Without a valid zone, or when the zone yields no coordinates, the mission is
                    // sent without a target cell.
                    enemyPlayer.SendTalibanInfantryToAmbush(ref unit);
                }
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
