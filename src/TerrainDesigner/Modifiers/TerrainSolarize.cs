/*
 * Folds heights above a pivot back down, then rescales so the pivot maps to _height: with pivot
 * 0.5 and height 1, 0.7 becomes 0.3 then 0.6, and 0.4 becomes 0.8.
 */
using UnityEngine;

namespace TerrainDesigner.Modifiers
{
	[ExecuteInEditMode]
	public class TerrainSolarize : TerrainBuilderModifier 
	{
		[SerializeField, Range(0.1f, 1)]
		private float _pivot = 0.5f;

		[SerializeField, Range(0.1f, 1)]
		private float _height = 1;

		public override void ModifyTerrain (ITerrainBuilder builder, RenderTexture targetRenderTexture)
		{
			Solarize(targetRenderTexture);
		}

        private void Solarize(RenderTexture targetRenderTexture)
        {
            int height = targetRenderTexture.height;
            int width = targetRenderTexture.width;

            // The 0.1 floor keeps the division from nearing zero; values above twice the pivot
            // fold below zero.
            float pivot = Mathf.Max(0.1f, _pivot);
            float[,] heights = GetHeights(targetRenderTexture, targetRenderTexture.width);

            for (int y = 0; y < height; y++)
            {
                for(int x = 0; x < width; x++)
                {
                    if(heights[y, x] > pivot)
                    {
                        heights[y, x] = pivot - (heights[y, x] - pivot);
                    }

                    heights[y, x] = (heights[y, x]  / pivot) * _height;
                }
            }

            SetHeights(targetRenderTexture, targetRenderTexture.width, heights);
        }
	}
}
