/*
 * Samples one amount and passes it to the scenario's build cost modifier for each listed unit
 * type; an empty array does nothing.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class AdjustHumanUnitBuildCost : ScenarioActionBehaviour
    {
        [SerializeField]
        private UnitType[] _units;

        [SerializeField]
        private AdjustmentValue _adjustmentValue;

        public override void OnMyScenarioEventExecute()
        {
            // The same sample applies to every unit type in the array.
            int amount = this._adjustmentValue.SampleInteger(true);
            for (int i = 0; i < this._units.Length; i++)
            {
                SingletonBehaviour<Scenario>.Instance.AdjustBuildCostModifier(this._units[i], amount);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {

        }
    }
}
