using UnityEngine;

namespace ScenarioConditions
{
    public class IfTestProbability : ScenarioConditionBehaviour, IScenarioEventExecuteListener
    {
        [SerializeField, Clamp(0f, 1f)] private float _startingProbabilty;

        [SerializeField, Clamp(0f, 1f)] private float _stepProbability;

        private float _probability;

        [SerializeField] private bool _resetProbabilityAfterExecute = true;

        public float StartingProbability => _startingProbabilty;
        public float StepProbability => _stepProbability;

        public override bool ScenarioEventCanExecute()
        {
            // If the cumulative probability roll succeeds, let the event execute immediately
            if (RandomUtils.Chance(_probability))
            {
                return true;
            }

            // Otherwise, update the probabilty by adding the step probability to the previous probability
            // Cap the maximum probability at 100%
            _probability = Mathf.Min(1f, _probability + _stepProbability);
            return false;
        }

        private void Start()
        {
            _probability = _startingProbabilty;
        }

        public void OnMyScenarioEventExecute()
        {

        }

        public void OnMyScenarioEventExecuteCompleted()
        {
            if(_resetProbabilityAfterExecute)
            {
                _probability = _startingProbabilty;
            }
        }
    }
}
