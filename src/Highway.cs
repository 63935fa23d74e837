/// <summary>
/// Basic Highway over which Vehicles will move without cost or restriction.
/// A cell has to contain a Road object to be able to connect to adjacent road tiles.
/// </summary>
public class Highway : Road
{
    public override JunctionType Type
    {
        get { return JunctionType.Highway; }
    }
}
