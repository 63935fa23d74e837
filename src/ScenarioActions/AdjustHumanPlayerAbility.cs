/*
 * Adds a sampled amount to one numeric property of one human-player ability. GetPlayerAbility maps
 * the chosen Ability to a concrete PlayerAbility class and returns the first ability in
 * HumanPlayer.Abilities with exactly that runtime type. When none matches, the action does
 * nothing.
 */
using System;
using UnityEngine;

namespace ScenarioActions
{
    public class AdjustHumanPlayerAbility : ScenarioActionBehaviour
    {
        /// <summary>
        /// Each member maps to one PlayerAbility class in GetPlayerAbility; a new member needs a
        /// case there or lookup throws.
        /// </summary>
        public enum Ability
        {
            Airstrike,
            DroneRecon,
            SupplyDrop,
        }

        public enum Property
        {
            Cost,
            Cooldown,
            FreeForTurns,
            UnavailableForTurns,
        }

        [SerializeField]
        private Ability _ability;

        [SerializeField]
        private Property _property;

        [SerializeField]
        private AdjustmentValue _adjustmentValue;

        public override void OnMyScenarioEventExecute()
        {
            // The amount is added as it is, so a negative sample lowers the chosen property.
            int amount = this._adjustmentValue.SampleInteger(true);
            PlayerAbility playerAbility = this.GetPlayerAbility(this._ability);
            if (playerAbility != null)
            {
                switch (this._property)
                {
                    case Property.Cost:
                        playerAbility.PoliticalPointsCost += amount;
                        return;
                    // Cooldown changes two values by the same amount: AddCooledDownTime is called
                    // first, then CooldownTurns is adjusted.
                    case Property.Cooldown:
                        playerAbility.AddCooledDownTime(amount);
                        playerAbility.CooldownTurns += amount;
                        return;
                    case Property.FreeForTurns:
                        playerAbility.FreeForTurns += amount;
                        return;
                    case Property.UnavailableForTurns:
                        playerAbility.UnavailableForTurns += amount;
                        return;
                }
                // Reached only for a Property value outside the four handled cases.
                throw new ArgumentOutOfRangeException();
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        private PlayerAbility GetPlayerAbility(Ability ability)
        {
            Type type;
            switch (ability)
            {
                case Ability.Airstrike:
                    type = typeof(AirstrikePlayerAbility);
                    break;
                case Ability.DroneRecon:
                    type = typeof(DroneReconPlayerAbility);
                    break;
                case Ability.SupplyDrop:
                    type = typeof(SupplyDropPlayerAbility);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            var abilityList = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.Abilities;
            foreach (var ab in abilityList)
            {
                // Exact type comparison, so a subclass of the target ability type does not match.
                if (ab.GetType() == type)
                {
                    return ab;
                }
            }
            return null;
        }
    }
}
