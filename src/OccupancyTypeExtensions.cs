/// <summary>Helpers on OccupancyType values.</summary>
public static class OccupancyTypeExtensions
{
    /// <summary>The slot a unit falls back to when its own slot in a cell is taken: ground and air swap.</summary>
    public static OccupancyType GetAlternateType(this OccupancyType occupancyType)
    {
        switch (occupancyType)
        {
            case OccupancyType.Ground:
                return OccupancyType.Air;
            case OccupancyType.Air:
                return OccupancyType.Ground;
            default:
                return occupancyType;
        }
    }
}
