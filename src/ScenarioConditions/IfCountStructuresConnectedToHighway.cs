/*
 * Count condition that counts the HighwayAccessChain components on filtered objects that report a
 * highway connection, and can publish that count as a keyword.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioConditions
{
    public class IfCountStructuresConnectedToHighway : IfCount
    {
        [SerializeField] private Filter _structureFilter;
        [SerializeField] private SetKeyword _setKeywordForResult = new("structuresConnectedToHighway");

        protected override int EvaluateCount()
        {
            int count = 0;

            List<HighwayAccessChain> components = new List<HighwayAccessChain>();
            // An object with several HighwayAccessChain components contributes each one, and
            // objects with none add nothing.
            _structureFilter.GetCellObjectComponents(components);
            for (int i = 0; i < components.Count; ++i)
            {
                if (components[i].IsConnectedToHighway)
                {
                    count++;
                }
            }
            
            _setKeywordForResult.TrySet(count);
            return count;
        }
    }
}
