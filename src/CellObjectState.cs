/// <summary>The life stages of a cell object.</summary>
public enum CellObjectState
{
    Initializing,
    SummoningFinished,
    Operational,
    Removing
}
