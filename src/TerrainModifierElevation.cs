/// <summary>How a terrain modifier's elevation applies: as an absolute height or relative to the terrain.</summary>
public enum TerrainModifierElevation
{
    Absolute,
    Relative
}
