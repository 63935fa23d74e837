/// <summary>Whether an action can be performed on a cell from a cell next to it.</summary>
public delegate bool AdjacencyTest(Cell cell);
