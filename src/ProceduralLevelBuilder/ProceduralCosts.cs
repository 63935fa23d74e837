/*
 * Tunable weights for the level pathfinder: flat turn and out-of-bounds penalties, a multiplier on
 * each cell's noise cost, and per-cell-type movement and adjacency costs indexed by the type's
 * integer value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProceduralLevelBuilder
{
    [Serializable]
    public class ProceduralCosts
    {
        [Delayed]
        public float turnCost;
        [Delayed]
        public float outOfBoundsCost;
        [Delayed]
        public float additionalCostFactor;
        [EnumIndexed(typeof(ProceduralCellType))]
        public List<float> costs;
        [EnumIndexed(typeof(ProceduralCellType))]
        public List<float> adjacencyCosts;

        public ProceduralCosts()
        {
            // Each list starts with a single entry, so only type index 0 has a cost until more
            // entries are added.
            costs = new List<float> { 0 };
            adjacencyCosts = new List<float> { 0 };
        }
    }
}
