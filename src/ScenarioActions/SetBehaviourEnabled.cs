/*
 * Scenario action that sets the enabled flag of each listed behaviour to one configured value.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class SetBehaviourEnabled : ScenarioActionBehaviour
    {
        [SerializeField] private Behaviour[] _behaviours;
        [SerializeField] private bool _enabled = true;

        public override void OnMyScenarioEventExecute()
        {
            for (int i = 0; i < _behaviours.Length; ++i)
            {
                // Empty slots in the array are skipped rather than dereferenced.
                if (_behaviours[i] != null)
                {
                    _behaviours[i].enabled = _enabled;
                }
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
