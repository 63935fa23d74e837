/*
 * Raises or lowers the chance that the human player's units of one configured type avoid mine
 * damage. One sampled amount goes both to units that already exist and to the prefabs its
 * structures can build, so units built later carry the change too.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class AdjustUnitMineResistanceProbability : ScenarioActionBehaviour
    {
        [SerializeField]
        private UnitType _unitType;

        [SerializeField]
        private AdjustmentValue _adjustmentValue;

        public override void OnMyScenarioEventExecute()
        {
            // Sampled once so existing units and prefabs all get the same amount.
            int amount = this._adjustmentValue.SampleInteger(true);
            MineResistance[] mineResistance = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetUnitBehaviours<MineResistance>();
            for (int i = 0; i < mineResistance.Length; i++)
            {
                if (mineResistance[i].Unit.UnitType == this._unitType)
                {
                    mineResistance[i].AvoidDamageProbability += amount;
                }
            }
            UnitBuilder[] builders = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetStructureBehaviours<UnitBuilder>();
            // Several builders can list the same prefab. Add returns false for a prefab already
            // seen, so each prefab is adjusted only once.
            HashSet<MineResistance> adjusted = new HashSet<MineResistance>();
            for (int j = 0; j < builders.Length; j++)
            {
                foreach (var p in builders[j].BuildablePrefabs)
                {
                    MineResistance mr = p.GetComponent<MineResistance>();
                    if (mr != null && mr.GetComponent<Unit>().UnitType == this._unitType && adjusted.Add(mr))
                    {
                        mr.AvoidDamageProbability += amount;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing to finish here, since all the work happens in OnMyScenarioEventExecute.
        /// </summary>
        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
