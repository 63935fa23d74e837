/*
 * Scenario action that stores an override on the human player, deciding whether the intel map
 * opens at the start of each turn.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class SetShowIntelMapOnTurnStart : ScenarioActionBehaviour
    {
        [SerializeField] private OverrideBoolType _showIntelMap;

        public override void OnMyScenarioEventExecute()
        {
            A11HumanPlayer.Instance.ShowIntelMapOnTurnStartOverride = _showIntelMap;
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
