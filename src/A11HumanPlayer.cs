/*
 * Extends the human player with a per-turn political point allowance, an end-of-turn penalty for
 * damaged military units, an optional intel map at turn start and a chance to gain intel when
 * enemies are defeated. Each tunable value is an inspector base plus a modifier read from the
 * Scenario singleton, recomputed on every property read. OnTurnStart shows the player controls,
 * queues the intel map, applies the allowance and only then runs the base turn start.
 * OnTurnFinalize runs the base logic first, then charges the injury penalty, and finally hands the
 * screen over to the enemy turn display.
 */
using System;
using UnityEngine;

public class A11HumanPlayer : HumanPlayer
{
    [Tooltip( "Political Points allowance per turn." )]
    [SerializeField] int _politicalPointsAllocationPerTurn;
    /// <summary>
    /// Default defers to GameSettings.showIntelMapAtTurnStart, while True and False force the
    /// result regardless of that setting.
    /// </summary>
    OverrideBoolType _showIntelMapOnTurnStartOverride;

    public int ModifiedPoliticalPointsAllocationPerTurn
    {
        // Not clamped, so a large negative scenario modifier makes this negative, and OnTurnStart
        // then turns it into a loss of points.
        get { return SingletonBehaviour<Scenario>.Instance.PoliticalPointsAllocationPerTurnModifier + _politicalPointsAllocationPerTurn; }
    }

    [Tooltip( "Base political points penalty for each player unit that ends the turn while damaged." )]
    [SerializeField, NotNegative] int _injuredUnitBasePenalty = 5;
    public int ModifiedInjuredUnitBasePenalty
    {
        // Clamped at zero so a scenario modifier cannot turn the penalty into a reward, e.g. base
        // 5 with modifier -8 gives 0.
        get { return Mathf.Max( SingletonBehaviour<Scenario>.Instance.InjuredUnitBasePenaltyModifier + _injuredUnitBasePenalty, 0 ); }
    }

    [Tooltip( "The amount that the political points penalty increases for each turn that a unit is damaged." )]
    [SerializeField, NotNegative] int _injuredUnitPenaltyIncrease = 5;
    public int ModifiedInjuredUnitPenaltyIncrease
    {
        get { return Mathf.Max( SingletonBehaviour<Scenario>.Instance.InjuredUnitPenaltyIncreaseModifier + _injuredUnitPenaltyIncrease, 0 ); }
    }

    public OverrideBoolType ShowIntelMapOnTurnStartOverride
    {
        get { return _showIntelMapOnTurnStartOverride; }
        set { _showIntelMapOnTurnStartOverride = value; }
    }

    public bool ShowIntelMapOnTurnStart
    {
        get
        {
            // An enum value outside the three handled cases throws rather than guessing a default.
            switch ( _showIntelMapOnTurnStartOverride )
            {
                case OverrideBoolType.Default:
                    return GameSettings.showIntelMapAtTurnStart;
                case OverrideBoolType.True:
                    return true;
                case OverrideBoolType.False:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public static bool HasInstance
    {
        // Checks that PlayerManager exists before reading it, which Instance below does not, so
        // callers should test this first.
        get { return SingletonBehaviour<PlayerManager>.HasInstance && SingletonBehaviour<PlayerManager>.Instance.HumanPlayer is A11HumanPlayer; }
    }

    public static A11HumanPlayer Instance
    {
        // The as-cast yields null when the human player is some other HumanPlayer subtype.
        get { return SingletonBehaviour<PlayerManager>.Instance.HumanPlayer as A11HumanPlayer; }
    }

    public Headquarters Headquaters
    {
        get { return _structureBehavioursByType.GetFirstInstance<Headquarters>( true ); }
    }

    protected override void OnTurnStart()
    {
        SingletonBehaviour<UIManager>.Instance.ShowPlayerControls();
        SingletonBehaviour<UIManager>.Instance.EnemyTurnDisplay.Hide();

        if ( ShowIntelMapOnTurnStart )
        {
            SingletonBehaviour<UIManager>.Instance.IntelMap.AddToQueue();
        }

        // The sign picks the call: e.g. -3 becomes LosePoliticalPoints(3), while 0 makes neither
        // call.
        int pointsDifference = ModifiedPoliticalPointsAllocationPerTurn;

        if ( pointsDifference > 0 )
        {
            GainPoliticalPoints( pointsDifference, PoliticalPointsCause.Political );
        }
        else if ( pointsDifference < 0 )
        {
            LosePoliticalPoints( -pointsDifference, PoliticalPointsCause.Political );
        }

        base.OnTurnStart();
    }

    protected override void OnTurnFinalize()
    {
        base.OnTurnFinalize();

        // tally injured unit penalty
        int penaltySum = 0;
        int injuredUnitCount = 0;
        // Only military units that have health and are currently damaged are counted; every other
        // unit is skipped.
        for ( int i = 0; i < _allUnits.Count; i++ )
        {
            Unit unit = _allUnits[i];
            if ( unit.UnitCategory != UnitCategory.Military )
                continue;

            if ( !unit.HasHealth || !unit.Health.IsDamaged )
                continue;

            injuredUnitCount++;
            // The penalty grows with each turn a unit has stayed damaged, e.g. base 5 and increase
            // 5 for a unit damaged since turn 3, finalized on turn 5, gives 5 + 2*5 = 15; damaged
            // this turn gives just 5.
            penaltySum += ModifiedInjuredUnitBasePenalty + ( CurrentTurn - unit.Health.DamagedSinceTurn ) * ModifiedInjuredUnitPenaltyIncrease;
        }

        // apply penalty
        if ( penaltySum > 0 )
        {
            // Nothing is charged or logged when no unit qualifies, and the log message reports
            // both the unit count and the total.
            LosePoliticalPoints( penaltySum, PoliticalPointsCause.Medical );
            SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage(
                "Injured Unit Penalty!",
                "Injured Units:\t" + injuredUnitCount + "\nPenalty:\t" + penaltySum + " " + Symbol.PP
            );
        }

        SingletonBehaviour<UIManager>.Instance.HidePlayerControls();
        SingletonBehaviour<UIManager>.Instance.EnemyTurnDisplay.Show();
    }

    public override void OnEnemyDefeated( Unit enemyUnit, ICombatAction playerCombatAction )
    {
        // handling for AWESOME moment
        if ( enemyUnit.HasHealth && enemyUnit.Health.IsDead )
            VoiceOverManager.PushVO( "Bark_Enemy_Destroyed" );

        // handling for gaining intel
        base.OnEnemyDefeated( enemyUnit, playerCombatAction );
        // The average hearts and minds value is scaled by 0.01 before the scenario's extra chance
        // is added; only direct combat against an enemy player's unit can roll for intel.
        if ( enemyUnit.Player.IsEnemy && playerCombatAction is DirectCombatAction && RandomUtils.Chance( _averageHeartsAndMinds * 0.01f + SingletonBehaviour<Scenario>.Instance.CombatAdditionalChanceToGainIntelModifier ) )
        {
            // Militia and non-militia defeats pass different flags to TryAccquireIntel, and only
            // the non-militia call names ArmyType.Taliban.
            if ( enemyUnit.Army == ArmyType.Militia )
            {
                TryAccquireIntel( false, true, enemyUnit.Cell );
            }
            else
            {
                TryAccquireIntel( true, false, enemyUnit.Cell, ArmyType.Taliban );
            }
        }
    }
}
