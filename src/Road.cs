/// <summary>
/// Basic Road which vehicles can move across more efficiently.
/// </summary>
public class Road : Junction
{
    public override JunctionType Type { get { return JunctionType.Road; } }

    public bool IsHighway { get { return Type == JunctionType.Highway || Type == JunctionType.BridgeHighway; } }
}
