/*
 * Adds one sampled integer to one modifier on the Scenario singleton, chosen by the serialized
 * Property value. Each enum member has a case that changes the Scenario member with the same name,
 * and an unmatched value throws IndexOutOfRangeException. Adding a modifier needs three matching
 * changes: an enum member, a case in the switch, and the Scenario member.
 */
using System;
using UnityEngine;

namespace ScenarioActions
{
    public class AdjustScenarioModifier : ScenarioActionBehaviour
    {
        /// <summary>
        /// Unity serializes enum fields by their integer value, so inserting or reordering members
        /// changes which modifier existing assets point to; add new members at the end.
        /// </summary>
        private enum Property
        {
            VisitorHeartsAndMindsBonusModifier,
            VisitorAdditionalChanceToGainIntelModifier,
            AidDeliveryHeartsAndMindsBonusModifier,
            AidDeliveryHeartsAndMindsMaximumModifier,
            WaterworksHeartsAndMindsMaximumModifier,
            WaterworksHeartsAndMindsMinimumModifier,
            WaterworksFailureProbabilityModifier,
            WaterworksBrokenPenaltyModifier,
            HighwayConnectionHeartsAndMindsIncreaseModifier,
            HighwayConnectionHeartsAndMindsMaximumModifier,
            MilitiaSpawnProbabilityModifier,
            MilitiaSpawnAttemptsModifier,
            TalibanSpawnProbabilityModifier,
            TalibanSpawnAttemptsModifier,
            TalibanCaveThresholdModifier,
            TalibanAssaultUnitCountModifier,
            InjuredUnitBasePenaltyModifier,
            InjuredUnitPenaltyIncreaseModifier,
            PoliticalPointsAllocationPerTurnModifier,
            AdditionalTurnsToTrainUnitsModifier,
            SecurityHandoverPenaltyModifier,
            SecurityHandoverBonusModifier,
            HeartsAndMindsDamageRewardModifier,
            PoliticalPointsDamageRewardModifier,
            PoliticalPointsMovementCostModifier,
            EnemyCombatModifier,
            CombatAdditionalChanceToGainIntelModifier
        }

        [SerializeField]
        private Property _property;

        [SerializeField]
        private AdjustmentValue _adjustmentValue;

        /// <summary>
        /// The change stacks with earlier changes, because each case adds to the current value
        /// rather than setting it.
        /// </summary>
        public override void OnMyScenarioEventExecute()
        {
            // The sample is added as it is, so a negative amount lowers the chosen modifier.
            int amount = this._adjustmentValue.SampleInteger(true);
            switch (this._property)
            {
                // Each case changes exactly one Scenario member and returns, so the throw below
                // runs only for unmatched values.
                case Property.VisitorHeartsAndMindsBonusModifier:
                    SingletonBehaviour<Scenario>.Instance.VisitorHeartsAndMindsBonusModifier += amount;
                    return;
                case Property.VisitorAdditionalChanceToGainIntelModifier:
                    SingletonBehaviour<Scenario>.Instance.VisitorAdditionalChanceToGainIntelModifier += amount;
                    return;
                case Property.AidDeliveryHeartsAndMindsBonusModifier:
                    SingletonBehaviour<Scenario>.Instance.AidDeliveryHeartsAndMindsBonusModifier += amount;
                    return;
                case Property.AidDeliveryHeartsAndMindsMaximumModifier:
                    SingletonBehaviour<Scenario>.Instance.AidDeliveryHeartsAndMindsMaximumModifier += amount;
                    return;
                case Property.WaterworksHeartsAndMindsMaximumModifier:
                    SingletonBehaviour<Scenario>.Instance.WaterworksHeartsAndMindsMaximumModifier += amount;
                    return;
                case Property.WaterworksHeartsAndMindsMinimumModifier:
                    SingletonBehaviour<Scenario>.Instance.WaterworksHeartsAndMindsMinimumModifier += amount;
                    return;
                case Property.WaterworksFailureProbabilityModifier:
                    SingletonBehaviour<Scenario>.Instance.WaterworksFailureProbabilityModifier += amount;
                    return;
                case Property.WaterworksBrokenPenaltyModifier:
                    SingletonBehaviour<Scenario>.Instance.WaterworksBrokenPenaltyModifier += amount;
                    return;
                case Property.HighwayConnectionHeartsAndMindsIncreaseModifier:
                    SingletonBehaviour<Scenario>.Instance.HighwayConnectionHeartsAndMindsIncreaseModifier += amount;
                    return;
                case Property.HighwayConnectionHeartsAndMindsMaximumModifier:
                    SingletonBehaviour<Scenario>.Instance.HighwayConnectionHeartsAndMindsMaximumModifier += amount;
                    return;
                // The militia and Taliban spawn cases change either a probability or an attempt
                // count by the same integer amount.
                case Property.MilitiaSpawnProbabilityModifier:
                    SingletonBehaviour<Scenario>.Instance.MilitiaSpawnProbabilityModifier += amount;
                    return;
                case Property.MilitiaSpawnAttemptsModifier:
                    SingletonBehaviour<Scenario>.Instance.MilitiaSpawnAttemptsModifier += amount;
                    return;
                case Property.TalibanSpawnProbabilityModifier:
                    SingletonBehaviour<Scenario>.Instance.TalibanSpawnProbabilityModifier += amount;
                    return;
                case Property.TalibanSpawnAttemptsModifier:
                    SingletonBehaviour<Scenario>.Instance.TalibanSpawnAttemptsModifier += amount;
                    return;
                case Property.TalibanCaveThresholdModifier:
                    SingletonBehaviour<Scenario>.Instance.TalibanCaveThresholdModifier += amount;
                    return;
                case Property.TalibanAssaultUnitCountModifier:
                    SingletonBehaviour<Scenario>.Instance.TalibanAssaultUnitCountModifier += amount;
                    return;
                case Property.InjuredUnitBasePenaltyModifier:
                    SingletonBehaviour<Scenario>.Instance.InjuredUnitBasePenaltyModifier += amount;
                    return;
                case Property.InjuredUnitPenaltyIncreaseModifier:
                    SingletonBehaviour<Scenario>.Instance.InjuredUnitPenaltyIncreaseModifier += amount;
                    return;
                // Political point allocation, training time and security handover modifiers follow
                // the same add-and-return pattern.
                case Property.PoliticalPointsAllocationPerTurnModifier:
                    SingletonBehaviour<Scenario>.Instance.PoliticalPointsAllocationPerTurnModifier += amount;
                    return;
                case Property.AdditionalTurnsToTrainUnitsModifier:
                    SingletonBehaviour<Scenario>.Instance.AdditionalTurnsToTrainUnitsModifier += amount;
                    return;
                case Property.SecurityHandoverPenaltyModifier:
                    SingletonBehaviour<Scenario>.Instance.SecurityHandoverPenaltyModifier += amount;
                    return;
                case Property.SecurityHandoverBonusModifier:
                    SingletonBehaviour<Scenario>.Instance.SecurityHandoverBonusModifier += amount;
                    return;
                case Property.HeartsAndMindsDamageRewardModifier:
                    SingletonBehaviour<Scenario>.Instance.HeartsAndMindsDamageRewardModifier += amount;
                    return;
                case Property.PoliticalPointsDamageRewardModifier:
                    SingletonBehaviour<Scenario>.Instance.PoliticalPointsDamageRewardModifier += amount;
                    return;
                case Property.PoliticalPointsMovementCostModifier:
                    SingletonBehaviour<Scenario>.Instance.PoliticalPointsMovementCostModifier += amount;
                    return;
                case Property.EnemyCombatModifier:
                    SingletonBehaviour<Scenario>.Instance.EnemyCombatModifier += amount;
                    return;
                case Property.CombatAdditionalChanceToGainIntelModifier:
                    SingletonBehaviour<Scenario>.Instance.CombatAdditionalChanceToGainIntelModifier += amount;
                    return;
            }
            // Reached only when _property holds a value with no case, such as a serialized integer
            // outside the enum.
            throw new IndexOutOfRangeException("Unhandled Scenario property value.");
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
