/*
 * Carves drainage channels into a height map by random downhill walks. CutGullies reads the
 * texture into a [y, x] float grid, then for each gully reseeds Unity's global Random, picks a
 * start cell and keeps asking GetDownSlopeVector for a steep-enough neighbour, recording every
 * visited cell in _gullies. Cells are lowered only after all walks finish, so the walks follow the
 * unmodified heights; the grid is then written back to the same texture. _gullies and
 * _downDirections are reused buffers, cleared before each fill.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TerrainDesigner.Modifiers
{
    [ExecuteInEditMode]
    [System.Serializable]
    public class TerrainGullies : TerrainBuilderModifier
    {
        [SerializeField, Delayed]
        private int _seed = 12345;
        [SerializeField, Delayed]
        private int _gullyCount = 1;
        [SerializeField, Delayed]
        private int _gullyDistance = 1;
        [SerializeField]
        private bool _expandGullies = true;
        [Range(0, 1), SerializeField]
        private float _gullyDepth = 0.2f;
        /// <summary>
        /// Upper bound on neighbour height minus current height for a step; with -0.2, a drop from
        /// 0.8 to 0.5 (-0.3) qualifies but 0.8 to 0.65 (-0.15) does not.
        /// </summary>
        [Range(-1, 0), SerializeField]
        private float _minGullyGrade = -0.2f;

        [SerializeField]
        private float _debug = 25;



        /// <summary>
        /// Immutable integer pair used both for grid cells and for step offsets.
        /// </summary>
        private struct int2
        {
            public int2(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
            public int x { get; private set; }
            public int y { get; private set; }
        }

        List<int2> _downDirections = new List<int2>();
        List<int2> _gullies = new List<int2>();


        public override void ModifyTerrain(ITerrainBuilder builder, RenderTexture targetRenderTexture)
        {
            if(builder is TerrainBuilder)
            {
                CutGullies(targetRenderTexture, builder as TerrainBuilder, _gullyCount);
            }
        }

        private void CutGullies(RenderTexture targetRenderTexture, TerrainBuilder builder, int gullyCount)
        {
            int height = targetRenderTexture.height;
            int width = targetRenderTexture.width;
            float[,] heights = GetHeights(targetRenderTexture, targetRenderTexture.width);

            _gullies.Clear();

            int x, y;
            for (int rep = 0; rep < gullyCount; rep++)
            {
                // Reseeding per gully makes each start cell and walk reproducible from the
                // modifier seed and the builder seed; the direction picks in GetDownSlopeVector
                // draw from this same stream.
                Random.InitState(_seed + (builder.Seed * (rep + 1)));


                x = Mathf.FloorToInt(Random.value * width);
                y = Mathf.FloorToInt(Random.value * height);

                // A cell of exactly zero counts as having nowhere to drain, so this gully adds no
                // cells.
                if(heights[y, x] == 0)
                {
                    //Backwater position.
                    continue;
                }

                int dirX, dirY;

                // The counter drops after each step and the walk stops once it goes negative, so a
                // distance of 1 allows two steps, up to three cells including the start.
                int gulleyLength = _gullyDistance;
                _gullies.Add(new int2(x, y));
                // Each accepted step lowers the height by more than the grade, so the walk never
                // revisits a cell; it ends early when no neighbour is steep enough.
                while (GetDownSlopeVector(heights, x, y, out dirX, out dirY))
                {
                    x += dirX;
                    y += dirY;

                    var xy = new int2(x, y);
                    _gullies.Add(xy);

                    if ((--gulleyLength) < 0)
                    { //Break when we exceed distance.
                        break;
                    }
                }
            }

            // A cell visited by several gullies, or covered by overlapping 3x3 blocks, is lowered
            // once per visit, so junctions cut deeper.
            foreach(var g in _gullies)
            {
                x = g.x;
                y = g.y;

                if (_expandGullies)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if ((y + dy) < 0 || (y + dy) >= height)
                            continue;

                        for (int dx = -1; dx <= 1; dx++)
                        {
                            if ((x + dx) < 0 || (x + dx) >= width)
                                continue;

                            heights[y + dy, x + dx] = Mathf.Clamp01(heights[y + dy, x + dx] - _gullyDepth);
                        }
                    }
                }
                else
                {
                    heights[y, x] = Mathf.Clamp01(heights[y, x] - _gullyDepth);
                }
            }    

            SetHeights(targetRenderTexture, targetRenderTexture.width, heights);
        }

        /// <summary>
        /// Gathers each in-bounds neighbour of the eight whose height difference is below
        /// _minGullyGrade and returns a random one through the out parameters; returns false with a
        /// zero vector when the cell is off the grid or no neighbour qualifies.
        /// </summary>
        private bool GetDownSlopeVector(float[,] heights, int x, int y, out int directionX, out int directionY)
        {
            int height = heights.GetLength(0);
            int width = heights.GetLength(1);

            directionX = 0;
            directionY = 0;

            if (x < 0 || x >= width || y < 0 || y >= height)
            {
                return false; //Stop!
            }


            float deltaHeight = 1;
            float minHeight;
            float s = heights[y, x];


            _downDirections.Clear();

            for (int dx = -1; dx <= 1; dx++)
            {
                if ((x + dx) < 0 || (x + dx) >= width)
                    continue;

                for (int dy = -1; dy <= 1; dy++)
                {
                    if ((y + dy) < 0 || (y + dy) >= height)
                        continue;

                    if (dx == 0 && dy == 0)
                    { //Skip our current position.
                        continue;
                    }

                     minHeight = (heights[y + dy, x + dx] - s);

                    //IF we're going down.
                    if (minHeight < _minGullyGrade)
                    {
                        _downDirections.Add(new int2(dx, dy));
                    }
                }
            }

            if (_debug == 5)
                Debug.LogFormat("====== {0} ({1}, {2}) [{3}, {4}]", deltaHeight, x, y, directionX, directionY);

            if (_downDirections.Count > 0)
            {
                int idx = Random.Range(0, _downDirections.Count);
                directionX = _downDirections[idx].x;
                directionY = _downDirections[idx].y;
                return true;
            }


            return false;
        }
    }
}
