/*
 * Scenario action that sets the goods held by each supply storage found through a filter, when a
 * stock interval is configured.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class SetFOBSupply : ScenarioActionBehaviour
    {
        [SerializeField] private Filter _FOBFilter;
        [SerializeField] private OptionalInterval _stockAmount;

        public override void OnMyScenarioEventExecute()
        {
            if (_FOBFilter == null)
            {
                // With no filter assigned, a warning is logged and no storage changes.
                Debug.LogFormat("Warning {0} needs filter for SetFOBShipment", name);
                return;
            }

            List<SupplyStorage> supplies = new List<SupplyStorage>();
            _FOBFilter.GetCellObjectComponents(supplies);
            // With no interval set, the storages are collected but left unchanged.
            if (_stockAmount.UseValue)
            {
                for (int i = 0; i < supplies.Count; ++i)
                {
                    // The interval is sampled once per storage, so each storage can get a
                    // different amount.
                    supplies[i].SetCurrentGoodsAmount(_stockAmount.Value.SampleInteger());
                }
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
