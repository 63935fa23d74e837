/// <summary>Gives a magnitude the sign of an OperationType.</summary>
public static class OperationTypeExtensions
{
    public static int ApplySign(this OperationType operation, int value)
    {
        return operation == OperationType.Decrease ? -value : value;
    }

    public static float ApplySign(this OperationType operation, float value)
    {
        return operation == OperationType.Decrease ? -value : value;
    }
}
