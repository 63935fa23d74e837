using System.Collections.Generic;

/// <summary>What a cell object defends itself with when it is attacked.</summary>
public interface IDefenderAction
{
    CellObject CellObject { get; }
    Health Health { get; }
    DirectCombatAction Combatant { get; }
    List<ICombatStrengthModifier> CombatStrengthModifiers { get; }

    float GetCombatStrength();
}
