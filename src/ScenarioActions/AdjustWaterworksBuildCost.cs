/*
 * Changes the political points cost of building waterworks for the human player by one sampled
 * amount. The amount goes to units that already carry the build action and to the buildable
 * prefabs of its structures, so newly built units get the same cost.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class AdjustWaterworksBuildCost : ScenarioActionBehaviour
    {
        [SerializeField]
        private AdjustmentValue _adjustmentValue;

        public override void OnMyScenarioEventExecute()
        {
            // One sample serves both loops: a sample of 5 adds 5 to every live unit and every
            // matching prefab.
            int amount = this._adjustmentValue.SampleInteger(true);
            BuildWaterworksAction[] unitBuildAction = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetUnitBehaviours<BuildWaterworksAction>();
            for (int i = 0; i < unitBuildAction.Length; i++)
            {
                unitBuildAction[i].PoliticalPointsCost += amount;
            }
            UnitBuilder[] builders = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetStructureBehaviours<UnitBuilder>();
            // Tracks prefabs already changed, so a prefab shared by two builders gains the amount
            // once, not twice.
            HashSet<BuildWaterworksAction> adjusted = new HashSet<BuildWaterworksAction>();
            for (int i = 0; i < builders.Length; i++)
            {
                foreach (var p in builders[i].BuildablePrefabs)
                {
                    BuildWaterworksAction bwa = p.GetComponent<BuildWaterworksAction>();
                    if (bwa != null && adjusted.Add(bwa))
                    {
                        bwa.PoliticalPointsCost += amount;
                    }
                }
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {

        }
    }
}
