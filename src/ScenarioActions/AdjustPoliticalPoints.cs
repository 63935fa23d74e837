/*
 * Gives or takes the human player's political points by one sampled amount, with the Political
 * cause and no source object.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class AdjustPoliticalPoints : ScenarioActionBehaviour
    {
        [SerializeField]
        private AdjustmentValue _adjustmentValue;

        public override void OnMyScenarioEventExecute()
        {
            int amount = this._adjustmentValue.SampleInteger(false);
            // Any Operation other than Increase removes points.
            if (this._adjustmentValue.Operation == OperationType.Increase)
            {
                SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GainPoliticalPoints(amount, PoliticalPointsCause.Political, null);
                return;
            }
            SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.LosePoliticalPoints(amount, PoliticalPointsCause.Political, null);
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
