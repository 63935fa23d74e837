/*
 * Scenario action that asks the Weather singleton to spawn a new storm on execute. If no Weather
 * instance exists, it logs a warning naming this object instead; completion does nothing.
 */
using ScenarioEvents;
using UnityEngine;

namespace ScenarioActions
{
    public class SpawnStorm : ScenarioActionBehaviour
    {
        public override void OnMyScenarioEventExecute()
        {
            if (Weather.HasInstance)
            {
                Weather.Instance.SpawnNewStorm();
            }
            else
            {
                Debug.LogWarningFormat("No Weather component available to spawn storm for {0}", name);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
