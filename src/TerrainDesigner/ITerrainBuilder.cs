namespace TerrainDesigner
{
    /// <summary>
    /// A builder that runs the terrain modifiers on its object over a map.
    /// </summary>
    public interface ITerrainBuilder
    {
        int Seed { get; }

        void UpdateModifiers();
    }
}
