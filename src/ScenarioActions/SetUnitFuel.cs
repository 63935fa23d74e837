/*
 * When its scenario event executes, collects the fuel consumers selected by a filter and, if the
 * stock amount is enabled, sets each one's stock to an integer drawn from that interval.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class SetUnitFuel : ScenarioActionBehaviour
    {
        [SerializeField] private Filter _unitFilter;
        [SerializeField] private OptionalInterval _stockAmount;

        public override void OnMyScenarioEventExecute()
        {
            // Without a filter it logs a warning and changes nothing.
            if (_unitFilter == null)
            {
                Debug.LogFormat("Warning {0} needs filter for SetUnitFuel", name);
                return;
            }

            List<FuelConsumer> fuelConsumers = new List<FuelConsumer>();
            _unitFilter.GetCellObjectComponents(fuelConsumers);
            if (_stockAmount.UseValue)
            {
                for (int i = 0; i < fuelConsumers.Count; ++i)
                {
                    // The interval is sampled again for each consumer rather than once for all of
                    // them.
                    fuelConsumers[i].SetStockAmount(_stockAmount.Value.SampleInteger());
                }
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
