/*
 * Holds the neutral (village) player's tuning for visitors, aid, waterworks and highway
 * connections and maps a hearts and minds score to an army allegiance. Each tunable is an
 * inspector base plus a Scenario singleton modifier, clamped on every read to 0..100, except the
 * waterworks political point reward, which only has a floor of zero. Allegiance comes from walking
 * per-army minimum scores in enum order, and each army has a matching flag texture. Both arrays
 * are indexed by the integer value of ArmyType, so they need an entry for every army.
 */
using System;
using UnityEngine;

public class A11NeutralPlayer : NeutralPlayer
{
    [HeaderAttribute( "Allegiance" )]
    [Tooltip( "The flag textures for each army." )]
    [SerializeField, EnumIndexed( typeof( ArmyType ) )]
    Texture2D[] _allegianceFlags = null;
    [Tooltip( "Minimum hearts and minds required to change army types." )]
    [SerializeField, EnumIndexed( typeof( ArmyType ) )]
    int[] _allegianceRanges = null;

    [Header( "Visitors" )]
    [Tooltip( "The hearts and minds bonuns that is awarded to a village when it is visited." )]
    [SerializeField, Clamp( 0, 100 )]
    int _visitorHeartsAndMindsBonus = 1;
    public int ModifiedVisitorHeartsAndMindsBonus
    {
        // Clamped after adding the modifier, e.g. base 1 with modifier -3 gives 0 and base 1 with
        // modifier 120 gives 100.
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.VisitorHeartsAndMindsBonusModifier + _visitorHeartsAndMindsBonus, 0, 100 ); }
    }

    [Tooltip( "The hearts and minds bonuns that is awarded to a village when it is visited." )]
    [SerializeField, Clamp( 0, 100 )]
    int _visitorAdditionalChanceToGainIntel = 1;
    public int ModifiedVisitorAdditionalChanceToGainIntel
    {
        // Kept within 0..100 like the other percentage-style values, whatever the scenario
        // modifier adds.
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.VisitorAdditionalChanceToGainIntelModifier + _visitorAdditionalChanceToGainIntel, 0, 100 ); }
    }

    [Header( "Aid" )]
    [Tooltip( "The H&M bonus a village recieves when AID is delivered." )]
    [SerializeField, Clamp( 0, 100 )]
    int _aidDeliveryHeartsAndMindsBonus = 1;
    public int ModifiedAidDeliveryHeartsAndMindsBonus
    {
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.AidDeliveryHeartsAndMindsBonusModifier + _aidDeliveryHeartsAndMindsBonus, 0, 100 ); }
    }

    [Tooltip( "Delivering aid will not increase a village's H&M score beyond this value." )]
    [SerializeField, Clamp( 0, 100 )]
    int _aidDeliveryHeartsAndMindsMaximum = 60;
    public int ModifiedAidDeliveryHeartsAndMindsMaximum
    {
        // This cap and the waterworks and highway caps below are separate values, so each source
        // of hearts and minds can stop at its own ceiling.
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.AidDeliveryHeartsAndMindsMaximumModifier + _aidDeliveryHeartsAndMindsMaximum, 0, 100 ); }
    }

    [Header( "Waterworks" )]
    [Tooltip( "An operational waterworks will not increase a village's H&M score beyond this value." )]
    [SerializeField, Clamp( 0, 100 )]
    int _waterworksHeartsAndMindsMaximum = 60;
    public int ModifiedWaterworksHeartsAndMindsMaximum
    {
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.WaterworksHeartsAndMindsMaximumModifier + _waterworksHeartsAndMindsMaximum, 0, 100 ); }
    }

    [Tooltip( "A broken waterworks will not decrease a village's H&M score below this value." )]
    [SerializeField, Clamp( 0, 100 )]
    int _waterworksHeartsAndMindsMinimum = 40;
    public int ModifiedWaterworksHeartsAndMindsMinimum
    {
        // A floor rather than a cap: the value a broken waterworks cannot push a village below.
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.WaterworksHeartsAndMindsMinimumModifier + _waterworksHeartsAndMindsMinimum, 0, 100 ); }
    }

    [Tooltip( "Probability that a waterworks will breakdown per turn." )]
    [SerializeField, Clamp( 0, 100 )]
    int _waterworksFailureProbability = 10;
    public int ModifiedWaterworksFailureProbability
    {
        // Clamped to 0..100 so a scenario modifier cannot yield a negative chance or one above
        // 100.
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.WaterworksFailureProbabilityModifier + _waterworksFailureProbability, 0, 100 ); }
    }

    [Tooltip( "PP reward for each turn that a village has a functional waterworks." )]
    [SerializeField, MinValue( 0 )]
    int _waterworksPoliticalPointsReward = 250;
    public int ModifiedWaterworksPoliticalPointsReward
    {
        // Only floored at zero, since this is a political point amount rather than a percentage,
        // e.g. 250 with modifier -300 gives 0.
        get { return Mathf.Max( SingletonBehaviour<Scenario>.Instance.WaterworksPoliticalPointsRewardModifier + _waterworksPoliticalPointsReward, 0 ); }
    }

    [Tooltip( "H&M penalty for each turn that a village has a broken down waterworks." )]
    [SerializeField, Clamp( 0, 100 )]
    int _waterworksBrokenPenalty = 1;
    public int ModifiedWaterworksBrokenPenalty
    {
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.WaterworksBrokenPenaltyModifier + _waterworksBrokenPenalty, 0, 100 ); }
    }

    [Header( "Highway" )]
    [Tooltip( "A village that is connected to the highway (via roads) recieves this H&M bonus every turn." )]
    [SerializeField, Clamp( 0, 100 )]
    int _highwayConnectionHeartsAndMindsIncrease = 2;
    public int ModifiedHighwayConnectionHeartsAndMindsIncrease
    {
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.HighwayConnectionHeartsAndMindsIncreaseModifier + _highwayConnectionHeartsAndMindsIncrease, 0, 100 ); }
    }

    [Tooltip( "A highway connection will not increase a village's H&M score beyond this value." )]
    [SerializeField, Clamp( 0, 100 )]
    int _highwayConnectionHeartsAndMindsMaximum = 60;
    public int ModifiedHighwayConnectionHeartsAndMindsMaximum
    {
        get { return Mathf.Clamp( SingletonBehaviour<Scenario>.Instance.HighwayConnectionHeartsAndMindsMaximumModifier + _highwayConnectionHeartsAndMindsMaximum, 0, 100 ); }
    }

    public static bool HasInstance
    {
        // Checks PlayerManager exists and that its neutral player is this subtype; Instance below
        // skips the first check and returns null on a type mismatch.
        get { return SingletonBehaviour<PlayerManager>.HasInstance && SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer is A11NeutralPlayer; }
    }

    public static A11NeutralPlayer Instance
    {
        get { return SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer as A11NeutralPlayer; }
    }

    public override ArmyType GetAllegiance( int heartsAndMinds )
    {
        // The loop runs once per ArmyType value, so _allegianceRanges must have at least that many
        // entries or the indexing throws.
        int numArmies = Enum.GetValues( typeof( ArmyType ) ).Length;
        for ( int allegianceIndex = 0; allegianceIndex < numArmies; allegianceIndex++ )
        {
            // A score equal to the threshold counts as meeting it.
            if ( heartsAndMinds >= _allegianceRanges[allegianceIndex] )
                return (ArmyType)allegianceIndex;
        }

        // Reached only when the score is below every threshold.
        return ArmyType.Neutral;
    }

    public override Texture2D GetAllegianceFlag( ArmyType allegiance )
    {
        return _allegianceFlags[(int)allegiance];
    }
}
