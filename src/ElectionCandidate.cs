/*
 * Inspector-authored data for one election candidate: display text, a policy, a score, four titled
 * effect slots with army-type flags, newspaper headlines, and a set of optional numeric modifiers.
 * ApplyEffects adds each enabled modifier to a matching value on the Scenario singleton, or to the
 * cooldown of one of the human player's abilities. RemoveEffects subtracts the same values from
 * the same targets. The shared values only return to where they were if each Apply is undone by
 * exactly one Remove while the asset's settings stay unchanged. Nothing here records whether the
 * effects are currently applied.
 */
using UnityEngine;

[CreateAssetMenu]
public class ElectionCandidate : ScriptableObject
{
    [SerializeField] private string _displayName;

    [SerializeField] private Policy _policy;

    [SerializeField] private string _biography;

    [SerializeField] private int _conservativeScore;

    /// <summary>
    /// Four parallel display slots, each holding a title, a text line and an ArmyType flag, exposed
    /// as one property per field rather than as an array.
    /// </summary>
    [Header("Effect details")]
    [SerializeField] private string _effectTitle1;
    [SerializeField] private string _effectLine1;
    [SerializeField] private ArmyType _effectFlag1;   
    [SerializeField] private string _effectTitle2;
    [SerializeField] private string _effectLine2;
    [SerializeField] private ArmyType _effectFlag2;
    [SerializeField] private string _effectTitle3;
    [SerializeField] private string _effectLine3;
    [SerializeField] private ArmyType _effectFlag3;
    [SerializeField] private string _effectTitle4;
    [SerializeField] private string _effectLine4;
    [SerializeField] private ArmyType _effectFlag4;

    [Header("Newspaper details")]

    [SerializeField] private string _electedHeadline;

    [SerializeField] private string _electedSubHeadline;

    /// <summary>
    /// Each effect is an OptionalOperationValue. Only those with UseValue set are applied or
    /// removed, using their SignedIntegerValue, so a negative value lowers its target.
    /// </summary>
    [Header("Effects")]

    [SerializeField] private OptionalOperationValue _modifySecurityHandoverPenalty;

    [SerializeField] private OptionalOperationValue _modifyTalSpawnProbablity;

    [SerializeField] private OptionalOperationValue _modifyChanceToGainIntelFromVillages;

    [SerializeField] private OptionalOperationValue _modifyHmDamageReward;

    [SerializeField] private OptionalOperationValue _modifyPpDamageReward;

    [SerializeField] private OptionalOperationValue _modifyTurnsToTrainUnits;

    [SerializeField] private OptionalOperationValue _modifyPpMovementCost;

    [SerializeField] private OptionalOperationValue _modifyPpAllocationPerTurn;

    [SerializeField] private OptionalOperationValue _modifyAirstrikeCooldown;

    [SerializeField] private OptionalOperationValue _modifyDroneReconCooldown;

    [SerializeField] private OptionalOperationValue _modifySupplyDropCooldown;

    /// <summary>
    /// Runtime-only: Unity does not serialize an auto-property, so the portrait is null until code
    /// assigns it.
    /// </summary>
    public Sprite Portrait
    {
        get;
        set;
    }

    public string DisplayName
    {
        get
        {
            return _displayName;
        }
    }

    public Policy Policy
    {
        get
        {
            return _policy;
        }
    }

    public string Biography
    {
        get
        {
            return _biography;
        }
    }

    public int ConservativeScore
    {
        get
        {
            return _conservativeScore;
        }
    }

    public string EffectTitle1
    {
        get
        {
            return _effectTitle1;
        }
    }

    public string EffectLine1
    {
        get
        {
            return _effectLine1;
        }
    }

    public ArmyType EffectFlag1
    {
        get 
        {
            return _effectFlag1;
        }
    }

    public string EffectTitle2
    {
        get
        {
            return _effectTitle2;
        }
    }

    public string EffectLine2
    {
        get
        {
            return _effectLine2;
        }
    }

    public ArmyType EffectFlag2
    {
        get 
        {
            return _effectFlag2;
        }
    }

    public string EffectTitle3
    {
        get
        {
            return _effectTitle3;
        }
    }

    public string EffectLine3
    {
        get
        {
            return _effectLine3;
        }
    }

    public ArmyType EffectFlag3
    {
        get 
        {
            return _effectFlag3;
        }
    }

    public string EffectTitle4
    {
        get
        {
            return _effectTitle4;
        }
    }

    public string EffectLine4
    {
        get
        {
            return _effectLine4;
        }
    }

    public ArmyType EffectFlag4
    {
        get 
        {
            return _effectFlag4;
        }
    }

    public string ElectedHeadline
    {
        get
        {
            return _electedHeadline;
        }
    }

    public string ElectedSubHeadline
    {
        get
        {
            return _electedSubHeadline;
        }
    }

    /// <summary>
    /// Changes enabled modifiers in place with +=, so calling this twice without RemoveEffects
    /// doubles every enabled effect. The Scenario modifiers are independent sums, so the order of
    /// these blocks does not change the result.
    /// </summary>
    public void ApplyEffects()
    {
        // For example, a SignedIntegerValue of -1 here adds -1 to SecurityHandoverPenaltyModifier,
        // and RemoveEffects later subtracts that same -1.
        if (_modifySecurityHandoverPenalty.UseValue)
        {
            // Scenario.Instance is read again on each line, so it resolves to whichever Scenario
            // singleton is current when this runs.
            SingletonBehaviour<Scenario>.Instance.SecurityHandoverPenaltyModifier += _modifySecurityHandoverPenalty.SignedIntegerValue;
        }

        if (_modifyTalSpawnProbablity.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.TalibanSpawnProbabilityModifier += _modifyTalSpawnProbablity.SignedIntegerValue;
        }

        if (_modifyChanceToGainIntelFromVillages.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.VisitorAdditionalChanceToGainIntelModifier += _modifyChanceToGainIntelFromVillages.SignedIntegerValue;
        }
            
        if (_modifyHmDamageReward.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.HeartsAndMindsDamageRewardModifier += _modifyHmDamageReward.SignedIntegerValue;
        }

        if (_modifyTurnsToTrainUnits.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.AdditionalTurnsToTrainUnitsModifier += _modifyTurnsToTrainUnits.SignedIntegerValue;
        }

        if (_modifyPpMovementCost.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.PoliticalPointsMovementCostModifier += _modifyPpMovementCost.SignedIntegerValue;
        }

        if (_modifyPpAllocationPerTurn.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.PoliticalPointsAllocationPerTurnModifier += _modifyPpAllocationPerTurn.SignedIntegerValue;
        }

        // The PP damage reward is applied after the per-turn allocation here, unlike the field
        // order; the two touch different modifiers, so this has no effect on the result.
        if (_modifyPpDamageReward.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.PoliticalPointsDamageRewardModifier += _modifyPpDamageReward.SignedIntegerValue;
        }

        // Fetched unconditionally, so the PlayerManager singleton must exist whenever this runs,
        // even if no cooldown effect is enabled.
        HumanPlayer humanPlayer = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer;

        if (_modifyAirstrikeCooldown.UseValue)
        {
            // A null result, checked below, makes this cooldown effect a silent no-op.
            AirstrikePlayerAbility playerAbility = humanPlayer.GetAbility<AirstrikePlayerAbility>();

            if (playerAbility != null)
            {
                // CooldownTurns is shifted relative to its current value, not set, so this
                // combines with any other change already made to it.
                playerAbility.CooldownTurns += _modifyAirstrikeCooldown.SignedIntegerValue;
            }
        }

        if (_modifyDroneReconCooldown.UseValue)
        {
            DroneReconPlayerAbility playerAbility = humanPlayer.GetAbility<DroneReconPlayerAbility>();

            if (playerAbility != null)
            {
                playerAbility.CooldownTurns += _modifyDroneReconCooldown.SignedIntegerValue;
            }
        }

        // The supply drop cooldown follows the same null-checked pattern as the airstrike and
        // drone recon cooldowns.
        if (_modifySupplyDropCooldown.UseValue)
        {
            SupplyDropPlayerAbility playerAbility = humanPlayer.GetAbility<SupplyDropPlayerAbility>();

            if (playerAbility != null)
            {
                playerAbility.CooldownTurns += _modifySupplyDropCooldown.SignedIntegerValue;
            }
        }
    }

    /// <summary>
    /// Mirror of ApplyEffects, using -= on the same targets behind the same gates. When adding an
    /// effect, change both methods together, or a removal will leave a residue.
    /// </summary>
    public void RemoveEffects()
    {
        // UseValue and SignedIntegerValue are read again at this point, so changing them between
        // apply and remove leaves the targets offset by the difference.
        if (_modifySecurityHandoverPenalty.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.SecurityHandoverPenaltyModifier -= _modifySecurityHandoverPenalty.SignedIntegerValue;
        }

        if (_modifyTalSpawnProbablity.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.TalibanSpawnProbabilityModifier -= _modifyTalSpawnProbablity.SignedIntegerValue;
        }

        if (_modifyChanceToGainIntelFromVillages.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.VisitorAdditionalChanceToGainIntelModifier -= _modifyChanceToGainIntelFromVillages.SignedIntegerValue;
        }

        if (_modifyHmDamageReward.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.HeartsAndMindsDamageRewardModifier -= _modifyHmDamageReward.SignedIntegerValue;
        }

        if (_modifyTurnsToTrainUnits.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.AdditionalTurnsToTrainUnitsModifier -= _modifyTurnsToTrainUnits.SignedIntegerValue;
        }

        if (_modifyPpMovementCost.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.PoliticalPointsMovementCostModifier -= _modifyPpMovementCost.SignedIntegerValue;
        }

        if (_modifyPpAllocationPerTurn.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.PoliticalPointsAllocationPerTurnModifier -= _modifyPpAllocationPerTurn.SignedIntegerValue;
        }

        if (_modifyPpDamageReward.UseValue)
        {
            SingletonBehaviour<Scenario>.Instance.PoliticalPointsDamageRewardModifier -= _modifyPpDamageReward.SignedIntegerValue;
        }

        // As in ApplyEffects, PlayerManager must be available here regardless of which effects are
        // enabled.
        HumanPlayer humanPlayer = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer;

        if (_modifyAirstrikeCooldown.UseValue)
        {
            // The subtraction only happens if the ability exists now, so the apply and remove
            // calls must see the same abilities for the cooldown to return to its earlier value.
            AirstrikePlayerAbility playerAbility = humanPlayer.GetAbility<AirstrikePlayerAbility>();

            if (playerAbility != null)
            {
                playerAbility.CooldownTurns -= _modifyAirstrikeCooldown.SignedIntegerValue;
            }
        }

        if (_modifyDroneReconCooldown.UseValue)
        {
            DroneReconPlayerAbility playerAbility = humanPlayer.GetAbility<DroneReconPlayerAbility>();

            if (playerAbility != null)
            {
                playerAbility.CooldownTurns -= _modifyDroneReconCooldown.SignedIntegerValue;
            }
        }

        if (_modifySupplyDropCooldown.UseValue)
        {
            SupplyDropPlayerAbility playerAbility = humanPlayer.GetAbility<SupplyDropPlayerAbility>();

            if (playerAbility != null)
            {
                playerAbility.CooldownTurns -= _modifySupplyDropCooldown.SignedIntegerValue;
            }
        }
    }
}
