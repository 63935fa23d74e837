using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A structure or garrison unit with no attack that still has a combat strength for defense when attacked.
/// </summary>
public class IneffectualDefender : CellObjectBehaviour, IDefenderAction
{
    [SerializeField]
    private int _combatStrength = 0;

    private Health _health = null;
    private List<ICombatStrengthModifier> _combatStrengthModifiers = new List<ICombatStrengthModifier>();

    public Health Health => _health;
    public DirectCombatAction Combatant => null;

    public List<ICombatStrengthModifier> CombatStrengthModifiers => _combatStrengthModifiers;

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        _health = GetComponent<Health>();
        GetComponents(_combatStrengthModifiers);
    }

    public float GetCombatStrength()
    {
        return _combatStrength;
    }
}
