/*
 * Scenario action that sets the ration stock of every ration consumer found through a filter.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ScenarioActions
{
    public class SetUnitRations : ScenarioActionBehaviour
    {
        [SerializeField] private Filter _unitFilter;
        [SerializeField] private AdjustmentValue _stockAmount;

        public override void OnMyScenarioEventExecute()
        {
            if (_unitFilter == null)
            {
                // With no filter assigned, a warning is logged and no stock is changed.
                Debug.LogFormat("Warning {0} needs filter for SetUnitSupply", name);
                return;
            }

            List<RationConsumer> rationConsumers = new List<RationConsumer>();
            _unitFilter.GetCellObjectComponents(rationConsumers);
            // Sampled once before the loop, so every consumer receives the same amount. The fuel
            // and supply actions instead sample once per item.
            int stockAmount = _stockAmount.SampleInteger(true);
            for (int i = 0; i < rationConsumers.Count; ++i)
            {
                rationConsumers[i].SetStockAmount(stockAmount);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
