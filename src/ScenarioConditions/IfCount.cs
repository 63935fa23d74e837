/*
 * Abstract condition that passes when the count from a subclass's EvaluateCount lies inside the
 * configured interval.
 */
using UnityEngine;

namespace ScenarioConditions
{
    public abstract class IfCount : ScenarioConditionBehaviour
    {
        [SerializeField] private Interval _triggerOnCount;
        
        protected abstract int EvaluateCount();

        public override bool ScenarioEventCanExecute()
        {
            return _triggerOnCount.Contains(EvaluateCount());
        }
    }
}
