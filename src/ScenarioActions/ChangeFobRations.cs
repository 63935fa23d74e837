/*
 * Sets or clears infinite ration storage on forward operating bases selected by the filter. An
 * invalid filter selects no bases, so nothing changes; there is no fallback set of bases.
 */
using System.Collections.Generic;
using UnityEngine;


namespace ScenarioActions
{
    public class ChangeFobRations : ScenarioActionBehaviour
    {
        [SerializeField]
        private OptionalFilter _filter;

        [SerializeField]
        private bool _infiniteStorage;

        public override void OnMyScenarioEventExecute()
        {
            List<ForwardOperatingBase> fobBases = new List<ForwardOperatingBase>();
            this.GetFobs(fobBases);
            for (int i = 0; i < fobBases.Count; i++)
            {
                // Each selected base must carry a RationStorage component, otherwise GetComponent
                // returns null and this call throws.
                fobBases[i].GetComponent<RationStorage>().SetInfiniteStorage(this._infiniteStorage);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        private void GetFobs(List<ForwardOperatingBase> results)
        {
            results.Clear();
            // The list was cleared above, so an invalid filter leaves it empty.
            if (!this._filter.IsValid)
            {
                return;
            }
            this._filter.Value.GetCellObjectComponents<ForwardOperatingBase>(results);
        }
    }
}
