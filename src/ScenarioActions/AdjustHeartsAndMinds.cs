/*
 * When its event runs, samples one integer and raises or lowers hearts and minds by that amount on
 * each selected village, passing along the configured cause. Villages come from the filter when it
 * is valid; otherwise every Village structure owned by the neutral player is used.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class AdjustHeartsAndMinds : ScenarioActionBehaviour
    {
        [SerializeField]
        private OptionalFilter _filter;

        [SerializeField]
        private AdjustmentValue _adjustmentValue;

        [SerializeField]
        private HeartsAndMindsCause _cause;

        public override void OnMyScenarioEventExecute()
        {
            List<Village> villages = new List<Village>();
            this.GetVillages(villages);
            // One sample is shared by all villages. Any Operation other than Increase takes the
            // decrease loop below.
            int amount = this._adjustmentValue.SampleInteger(false);
            if (this._adjustmentValue.Operation == OperationType.Increase)
            {
                for (int i = 0; i < villages.Count; i++)
                {
                    villages[i].IncreaseHeartsAndMinds(amount, this._cause);
                }
                return;
            }
            for (int i = 0; i < villages.Count; i++)
            {
                villages[i].DecreaseHeartsAndMinds(amount, this._cause);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        private void GetVillages(List<Village> result)
        {
            // The list is cleared first, so the caller's earlier contents never carry over.
            result.Clear();
            if (this._filter.IsValid)
            {
                this._filter.Value.GetCellObjectComponents<Village>(result);
                return;
            }
            result.AddRange(SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.GetStructureBehaviours<Village>());
        }
    }
}
