/// <summary>
/// Simple junction which prevents movement.
/// </summary>
public class Lake : Junction
{
    public override JunctionType Type { get { return JunctionType.Lake; } }
}
