/// <summary>Replaces a unit's traversal rates per terrain type (indexed by TerrainType) while it is active.</summary>
public interface ITraversalRateOverride
{
    int[] GetTraversalRatesOverride();
}
