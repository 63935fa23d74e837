/*
 * Scenario action that kills units gathered by a filter, up to a sampled count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class KillHumanUnits : ScenarioActionBehaviour
    {
        [SerializeField] private Filter _filter;
        [SerializeField] private AdjustmentValue _count;

        public override void OnMyScenarioEventExecute()
        {
            // With no filter assigned, a warning is logged and nothing is killed.
            if (_filter == null)
            {
                Debug.LogFormat("Warning {0} needs filter for KillHumanUnits", name);
                return;
            }

            List<Unit> units = new List<Unit>();
            _filter.GetCellObjects(units);
            // Kills the first N units in the order the filter returned them. For example, 5 units
            // found with a sample of 3 kills units 0 to 2, while a sample above 5 kills all five.
            int executeCount = Mathf.Min(units.Count, _count.SampleInteger(true));
            for (int i = 0; i < executeCount; ++i)
            {
                units[i].Kill();
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
