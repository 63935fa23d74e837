/*
 * Count condition that counts units from one filter whose current storage belongs to an object in
 * a second filter, and can publish the count as a keyword.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioConditions
{
    public class IfCountUnitsInStorage : IfCount
    {
        [SerializeField] private Filter _unitFilter;
        [SerializeField] private Filter _storageFilter;
        [SerializeField] private SetKeyword _setKeywordForResult = new("unitsInStorage");

        protected override int EvaluateCount()
        {
            int count = 0;

            List<Unit> units = new List<Unit>();
            _unitFilter.GetCellObjects(units);
            for (int i = 0; i < units.Count; ++i)
            {
                UnitStorage unitStorage = units[i].CurrentStorage;
                // Units outside any storage are skipped; the storage filter builds its cache on
                // its first Contains call.
                if (unitStorage != null && _storageFilter.Contains(unitStorage.CellObject))
                {
                    ++count;
                }
            }

            _setKeywordForResult.TrySet(count);
            return count;
        }
    }
}
