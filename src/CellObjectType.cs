/// <summary>The kinds of cell object.</summary>
public enum CellObjectType
{
    Unit,
    Structure,
    Mine
}
