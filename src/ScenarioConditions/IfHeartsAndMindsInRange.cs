/*
 * Condition that passes once the hearts-and-minds score has been in the target range on more
 * consecutive checks than the minimum. The score is the integer average over villages from the
 * optional filter. It falls back to the human player's average when the filter is unused or yields
 * no villages. Each check either extends or resets the streak, and completing the event resets it
 * again when configured.
 */
using UnityEngine;

namespace ScenarioConditions
{
    public class IfHeartsAndMindsInRange : ScenarioConditionBehaviour, IScenarioEventExecuteListener
    {
        [Tooltip("The condition succeeds if the H&M score falls within in this range for the specified number of consecutive turns")]
        [SerializeField] private Interval _targetRange;
        
        [Tooltip("The minimum number of consecutive turns that the H&M should be in the target range before this condition succeeds (0 is immidiate)")]
        [SerializeField, NotNegative] private int _minConsecutiveTurns;

        [Tooltip("An optional filter that specifies which villages to inculde in the calculation")]
        [SerializeField] private OptionalFilter _filter;
        
        /// <summary>
        /// Number of consecutive in-range checks; it carries over between checks and is zeroed by
        /// any miss.
        /// </summary>
        private int _turnsInRange;

        [SerializeField] private bool _resetCounterAfterExecute = true;

        public override bool ScenarioEventCanExecute()
        {
            if(_targetRange.Contains(CalculateHeartsAndMinds()))
            {
                // With a minimum of 2, the third consecutive in-range check is the first to pass,
                // since 3 > 2.
                return ++_turnsInRange > _minConsecutiveTurns;
            }
            
            _turnsInRange = 0;
            return false;
        }

        private int CalculateHeartsAndMinds()
        {
            if(_filter.IsValid)
            {
                var villages = new System.Collections.Generic.List<Village>();

                _filter.Value.GetCellObjectComponents(villages);

                if(villages.Count > 0)
                {
                    int hearts = 0;

                    for (int i = 0; i < villages.Count; ++i)
                    {
                        hearts += villages[i].HeartsAndMinds;
                    }

                    // Integer division truncates: villages at 50 and 55 average to 52.
                    return hearts /villages.Count;
                }
            }

            return PlayerManager.Instance.HumanPlayer.AverageHeartsAndMinds;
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
