/// <summary>Whether an adjustment adds to or takes from a value.</summary>
public enum OperationType
{
    Increase,
    Decrease
}
