/*
 * Gives every Structure matched by the filter the same title; an invalid filter matches nothing,
 * so nothing is renamed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class ChangeName : ScenarioActionBehaviour
    {
        [SerializeField]
        private OptionalFilter _filter;

        [SerializeField]
        private string _name;

        public override void OnMyScenarioEventExecute()
        {
            List<Structure> list = new List<Structure>();
            this.GetStructures(list);
            for (int i = 0; i < list.Count; i++)
            {
                // All matched structures get the same _name, so selecting several makes them share
                // one title.
                list[i].SetTitle(this._name);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        private void GetStructures(List<Structure> results)
        {
            // The list is cleared first, so it stays empty when the filter is invalid.
            results.Clear();
            if (this._filter.IsValid)
            {
                this._filter.Value.GetCellObjectComponents<Structure>(results);
            }
        }
    }
}
