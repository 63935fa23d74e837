/*
 * Count condition whose count is the number of objects the assigned Filter currently matches.
 */
using UnityEngine;

namespace ScenarioConditions
{
    public class IfCountFilterObjects : IfCount
    {
        [SerializeField] private Filter _filter;

        protected override int EvaluateCount()
        {
            return _filter.Count;
        }
    }
}
