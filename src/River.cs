/// <summary>
/// Simple rivers which units may only move across by following the river's paths.
/// </summary>
public class River : Junction
{
    public override JunctionType Type { get { return JunctionType.River; } }
}
