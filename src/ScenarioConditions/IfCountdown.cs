/*
 * Condition whose serialized counter drops by one on each check and passes once it reaches zero;
 * every later check passes too. For example, a start of 3 fails twice and then passes.
 */
using UnityEngine;

namespace ScenarioConditions
{
    public class IfCountdown : ScenarioConditionBehaviour
    {
        [SerializeField] private int _count;
        
        public override bool ScenarioEventCanExecute()
        {
            return Evaluate();
        }

        private bool Evaluate()
        {
            if (_count <= 0)
            {
                return true;
            }

            _count -= 1;
            return _count <= 0;
        }
    }
}
