/*
 * Scenario action that asks the elections singleton to spawn a new election. When no such
 * singleton exists, it logs a warning instead.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class SpawnElection : ScenarioActionBehaviour
    {
        public override void OnMyScenarioEventExecute()
        {
            if (SingletonBehaviour<Elections>.HasInstance)
            {
                SingletonBehaviour<Elections>.Instance.SpawnNewElection();
            }
            else
            {
                Debug.LogWarningFormat("No election available to spawn election for {0}", name);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
