/*
 * Tracks a unit's rank from the initial rank up to the maximum and turns it into a combat strength
 * bonus. The rank is reset to the initial value on post cell registration. It rises by one per
 * IncreaseRank call until it reaches the maximum. As an always-active combat modifier, the
 * component adds a flat bonus for each rank above the first.
 */
using UnityEngine;

public class UnitPromotion : UnitBehaviour, ICombatStrengthModifier
{
    [Tooltip("This unit gets promoted even when it loses a conflict.")]
    [SerializeField]
    bool _allowPromotionOnLoss;

    [Tooltip("The maximum rank that this unit can acheive.\nA value of 4 means the unit can be promoted 3 times.")]
    [SerializeField, MinValue(2)]
    int _maxRank = 5;

    [Tooltip("The maximum rank that this unit can acheive.\nA value of 4 means the unit can be promoted 3 times.")]
    [SerializeField, MinValue(1)]
    int _initialRank = 1;

    [Tooltip("A combat strength bonus that is added to the units combat strength for every promotion it achieves.")]
    [SerializeField, NotNegative]
    private float _combatStrengthIncreasePerRank = 0.05f;

    /// <summary>
    /// Persisted through SaveValue; PostCellRegistration overwrites it with the initial rank.
    /// </summary>
    [SaveValue]
    int _currentRank = 1;

    /// <summary>
    /// The modifier is always applied; rank 1 simply contributes nothing.
    /// </summary>
    public bool Active
    {
        get
        {
            return true;
        }
    }

    public Sprite CombatStatusIcon
    {
        get
        {
            return SingletonBehaviour<InkPot>.Instance.GetRankIcon(Unit.Army, CurrentRank);
        }
    }

    public Color CombatStatusColor
    {
        get
        {
            return Color.white;
        }
    }

    public int MaximumRank
    {
        get
        { 
            return _maxRank;
        }
    }

    public bool IsMaximumRank
    {
        get
        {
            // True only when the current rank equals the maximum, which is where IncreaseRank
            // stops.
            return _currentRank == _maxRank;
        }
    }

    public int InitialRank
    {
        get
        {
            return _initialRank;
        }
    }

    public bool AllowPromotionOnLoss
    {
        get
        {
            return _allowPromotionOnLoss;
        }
    }

    public int CurrentRank
    {
        get
        {
            return _currentRank;
        }
    }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();
        _currentRank = _initialRank;
    }

    [ContextMenu("Promote")]
    public void IncreaseRank()
    {
        // Does nothing at the maximum, so extra promotions are ignored.
        if (_currentRank < _maxRank)
        {
            _currentRank++;
        }
    }

    public float ModifyCombatStrength(float inputStrength)
    {
        // The bonus is additive, not multiplicative: at rank 3 with 0.05 per rank, an input of 1.0
        // becomes 1.0 + 2 * 0.05 = 1.1.
        return inputStrength + (_currentRank - 1) * _combatStrengthIncreasePerRank;
    }
}
