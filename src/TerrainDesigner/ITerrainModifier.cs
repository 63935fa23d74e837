namespace TerrainDesigner
{
    using UnityEngine;

    /// <summary>
    /// A step of a terrain builder that changes the map in place.
    /// </summary>
    public interface ITerrainModifier
    {
        bool IsEnabled { get; }

        void ModifyTerrain(ITerrainBuilder builder, RenderTexture targetRenderTexture);
    }
}
