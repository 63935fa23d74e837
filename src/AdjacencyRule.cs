/// <summary>Where a unit must stand, relative to its target cell, to perform an action.</summary>
public enum AdjacencyRule
{
    None,
    SameCellOnly,
    NeighbouringCellsOnly,
    SameCellOrNeighbouringCell,
    AnyCell
}
