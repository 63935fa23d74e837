/*
 * Looks up a scenario objective by key when the event runs and sets its status after a delay. The
 * delay runs as a coroutine on this behaviour. A missing key only logs a warning.
 */
using System.Collections;
using UnityEngine;

namespace ScenarioActions
{
    public class SetObjectiveStatus : ScenarioActionBehaviour
    {
        [SerializeField] private float _delayTime;
        [SerializeField, ObjectiveKey("< Nothing >")] private string _objectiveKey;
        [SerializeField] private ScenarioStatus _status = ScenarioStatus.Pending;

        public override void OnMyScenarioEventExecute()
        {
            ScenarioObjective objective = SingletonBehaviour<Scenario>.Instance.GetObjective(_objectiveKey);
            if (objective != null)
            {
                // The objective is looked up now, so the delayed change applies to this instance
                // even if the key changes later.
                StartCoroutine(DelayedSetStatus(_status, objective));
            }
            else
            {
                Debug.LogWarningFormat("Failed to set objective status for {0}, objective key {1} not found.", name,
                                       _objectiveKey);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        /// <summary>
        /// WaitForSeconds uses scaled game time, and the status is set only if this behaviour's
        /// coroutine runs to the end.
        /// </summary>
        private IEnumerator DelayedSetStatus(ScenarioStatus status, ScenarioObjective objective)
        {
            yield return new WaitForSeconds(_delayTime);
            objective.SetStatus(status);
        }
    }
}
