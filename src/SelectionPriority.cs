/// <summary>How a selectable object competes with others on the same cell when the cell is clicked.</summary>
public enum SelectionPriority
{
    Normal,
    Low,
    High,
    Disabled
}
