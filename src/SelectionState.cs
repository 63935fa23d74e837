/// <summary>What the SelectionManager currently has selected.</summary>
public enum SelectionState
{
    NothingSelected,
    ObjectSelected,
    UnitActionSelected,
    PlayerAbilitySelected
}
