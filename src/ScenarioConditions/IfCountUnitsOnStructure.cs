/*
 * Counts units picked by one filter whose cell holds a structure picked by another filter. It
 * stores that count under a keyword, then returns it to the IfCount base for comparison.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioConditions
{
    public class IfCountUnitsOnStructure : IfCount
    {
        [SerializeField] private Filter _unitFilter;
        [SerializeField] private Filter _structureFilter;
        [SerializeField] private SetKeyword _setKeywordForResult = new("unitsInStorage");

        protected override int EvaluateCount()
        {
            int count = 0;

            List<Unit> units = new List<Unit>();
            _unitFilter.GetCellObjects(units);
            List<Structure> structures = new List<Structure>();
            _structureFilter.GetCellObjects(structures);
            for (int i = 0; i < units.Count; ++i)
            {
                Structure structure = units[i].GetCell().Structure;
                // Units standing on cells with no structure, or with a structure outside the
                // filtered list, add nothing to the count.
                if (structure != null && structures.Contains(structure))
                {
                    ++count;
                }
            }

            // The keyword is set on every evaluation, so it holds zero when no unit matches.
            _setKeywordForResult.TrySet(count);
            return count;
        }
    }
}
