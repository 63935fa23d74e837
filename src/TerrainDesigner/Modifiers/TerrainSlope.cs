/*
 * Replaces each nonzero height with its approximate distance to the nearest cell below 0.01, then
 * divides by the largest distance so results fall in 0 to 1. SlopeMap samples the texture at
 * _slopeResolution and builds a square-root table; for each cell, Search grows a radius from 1
 * until the ring test finds low ground. Cells of exactly zero stay zero.
 */
using UnityEngine;

namespace TerrainDesigner.Modifiers
{
    [ExecuteInEditMode]
    [System.Serializable]
    public class TerrainSlope : TerrainBuilderModifier
    {
        private int[] _lookUp;

        [SerializeField, Delayed]
        private int _slopeResolution = 64;

        [SerializeField, Delayed]
        private int _slopeDistanceLimit = 100;

        [SerializeField]
        private bool _useLut = true;

        public override void ModifyTerrain(ITerrainBuilder builder, RenderTexture targetRenderTexture)
        {
            SlopeMap(targetRenderTexture, _slopeResolution);

        }
        private void SlopeMap(RenderTexture targetRenderTexture, int resolution)
        {
            int width = resolution;
            int height = resolution;


            float[,] heights = GetHeights(targetRenderTexture, resolution);
            float max = 0;
            // Rounded square roots indexed by distance squared minus dX squared; at resolution 64
            // this is ceil(sqrt(8192) * 20) = 1811 entries.
            _lookUp = new int[Mathf.CeilToInt(Mathf.Sqrt(resolution * resolution + height * height) * 20)];
            for (int i = 0; i < _lookUp.Length; i++)
            {
                _lookUp[i] = Mathf.RoundToInt(Mathf.Sqrt(i));
            }

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (heights[y, x] == 0)
                    {
                        continue;
                    }
                    // Results go into the grid being searched, so a processed cell holds its
                    // radius (at least 1) and no longer counts as low, while zero cells stay low
                    // for every later search.
                    heights[y, x] = Search(heights, width, height, x, y);
                    max = Mathf.Max(max, heights[y, x]);
                }
            }

            if (max > 0)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (heights[y, x] == 0)
                        {
                            continue;
                        }

                        heights[y, x] /= max;
                    }
                }
            }

            SetHeights(targetRenderTexture, resolution, heights);
        }

        private float Search(float[,] heights, int width, int height, int x, int y)
        {
            // At resolution 64 and limit 100 the cap is min(100, 33) = 33: radii 1 to 32 are
            // tried, and 33 is returned when none finds low ground.
            int maxSearchRadius = Mathf.Min(_slopeDistanceLimit, Mathf.Max(width, height) / 2 + 1);

            int i = 1;
            int pX = 0, pY = 0;
            for (; i < maxSearchRadius; i++)
            {
                if (Search(heights, width, height, x, y, i, out pX, out pY))
                {
                    break;
                }
            }

            return (float)i;
        }
        /// <summary>
        /// Keeps the pair with the smallest sum in mX and mY and returns true when min improves; as
        /// min starts at int.MaxValue, the first hit always returns true.
        /// </summary>
        private bool Check(int dX, int dY, ref int min, ref int mX, ref int mY)
        {
            if (dX + dY < min)
            {
                min = dX + dY;
                mX = dX;
                mY = dY;

                return true;
            }
            return false;
        }

        private bool Search(float[,] heights, int width, int height, int x, int y, int distance, out int pX, out int pY)
        {
            int minX = Mathf.Max(x - distance, 0);
            int maxX = Mathf.Min(x + distance, width - 1);
            int min = int.MaxValue;

            bool f = false;
            pX = 0;
            pY = 0;
            {
                int dX, dY, t;
                // Tests, per column up to but not including the clamped right edge, the two circle
                // cells above and below y, stopping at the first column with a low cell.
                for (int ax = minX; ax < maxX; ax++)
                {
                    dX = ax - x;
                    t = distance * distance - dX * dX;
                    // Past the table, as at resolution 256 where t reaches 9801 against 7241
                    // entries, the root is truncated instead of rounded.
                    if (_useLut && t < _lookUp.Length)
                    {
                        dY = _lookUp[t];
                    }
                    else
                    {

                        dY = (int)Mathf.Sqrt(t);
                    }

                    if (y + dY < height && heights[y + dY, ax] < 0.01f)
                    {
                        f |= Check(ax, y + dY, ref min, ref pX, ref pY);
                    }
                    if (y - dY >= 0 && heights[y - dY, ax] < 0.01f)
                    {
                        f |= Check(ax, y - dY, ref min, ref pX, ref pY);
                    }

                    if (f)
                    {
                        break;
                    }
                }
            }

            return f;
        }

        protected override void OnValidate()
        {
            // Capping at 256 bounds the grid and the table.
            if (_slopeResolution > 256)
            {
                _slopeResolution = 256;
            }
            base.OnValidate();
        }
    }
}
