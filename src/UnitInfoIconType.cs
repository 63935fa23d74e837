/// <summary>The stat icons of the unit info panel, held by IconManager.</summary>
public enum UnitInfoIconType
{
    MovementPoints,
    DirectCombatStrength,
    IndirectCombatRange,
    FogRevealRange,
    MovementCost
}
