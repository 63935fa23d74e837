/*
 * Scenario action that changes the title of one scenario objective, looked up by its key.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class SetObjectiveTitle : ScenarioActionBehaviour
    {
        [SerializeField, ObjectiveKey("< Nothing >")] private string _objectiveKey;
        [SerializeField] private string _text;

        public override void OnMyScenarioEventExecute()
        {
            ScenarioObjective objective = SingletonBehaviour<Scenario>.Instance.GetObjective(_objectiveKey);
            if (objective != null)
            {
                objective.SetTitle(_text);
            }
            else
            {
                // A key that matches no objective is logged as a warning, and no title changes.
                Debug.LogWarningFormat("Failed to set text for {0}, objective key {1} not found.", name, _objectiveKey);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
