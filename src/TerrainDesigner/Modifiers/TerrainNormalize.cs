/*
 * Stretches the height map linearly so its lowest value becomes 0 and its highest 1: the texture
 * is read into a grid, scanned for its extremes, remapped and written back.
 */
using UnityEngine;

namespace TerrainDesigner.Modifiers
{
    [ExecuteInEditMode]
    [System.Serializable]
    public class TerrainNormalize : TerrainBuilderModifier
    {
        public override void ModifyTerrain(ITerrainBuilder builder, RenderTexture targetRenderTexture)
        {
            if(builder is TerrainBuilder)
            {
                Normalize(targetRenderTexture, builder as TerrainBuilder);
            }
        }

        private void Normalize(RenderTexture targetRenderTexture, TerrainBuilder builder)
        {
            float[,] heights = GetHeights(targetRenderTexture, targetRenderTexture.width);

            float max = 0;
            float min = 1000;
            for (int y = 0; y < heights.GetLength(0); y++)
            {
                for (int x = 0; x < heights.GetLength(1); x++)
                {
                    max = Mathf.Max(heights[y, x], max);
                    min = Mathf.Min(heights[y, x], min);
                }
            }

            // Skipped when the map is flat or has no positive value, leaving heights as read; e.g.
            // min 0.2 and max 0.6 give a range of 0.4 and map 0.4 to 0.5.
            if (max > 0 && max > min)
            {
                max -= min;
                for (int y = 0; y < heights.GetLength(0); y++)
                {
                    for (int x = 0; x < heights.GetLength(1); x++)
                    {
                        heights[y, x] = (heights[y, x] - min) / max;
                    }
                }
            }
            SetHeights(targetRenderTexture, targetRenderTexture.width, heights);
        }

    }
}
