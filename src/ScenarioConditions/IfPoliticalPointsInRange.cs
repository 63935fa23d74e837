/*
 * Condition that passes once the human player's political points have stayed in the target range
 * on more consecutive checks than the minimum. Any out-of-range check resets the streak, and
 * completed executions reset it when configured.
 */
using UnityEngine;

namespace ScenarioConditions
{
    public class IfPoliticalPointsInRange : ScenarioConditionBehaviour, IScenarioEventExecuteListener
    {
        [Tooltip("The condition succeeds if the PP score falls within in this range for the specified number of consecutive turns")]
        [SerializeField] private Interval _targetRange;

        [Tooltip("The minimum number of consecutive turns that the PP should be in the target range before this condition succeeds (0 is immidiate)")]
        [SerializeField, NotNegative] private int _minConsecutiveTurns;

        private int _turnsInRange;

        [SerializeField] private bool _resetCounterAfterExecute = true;

        public override bool ScenarioEventCanExecute()
        {
            if (_targetRange.Contains(PlayerManager.Instance.HumanPlayer.PoliticalPoints))
            {
                // A minimum of 0 passes on the first in-range check, since 1 > 0.
                return ++_turnsInRange > _minConsecutiveTurns;
            }

            _turnsInRange = 0;
            return false;
        }

        public void OnMyScenarioEventExecute()
        {

        }

        public void OnMyScenarioEventExecuteCompleted()
        {
            if (_resetCounterAfterExecute)
            {
                _turnsInRange = 0;
            }
        }
    }
}
