// Stand-in for UnityEngine.TerrainData: a real height field ([y, x], 0..1 of size.y), detail layers, trees and prototypes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        int _resolution;
        float[,] _heights;
        Vector3 _size = new Vector3(1000f, 600f, 1000f);
        TreeInstance[] _trees = Array.Empty<TreeInstance>();
        DetailPrototype[] _detailPrototypes = Array.Empty<DetailPrototype>();
        readonly List<int[,]> _detailLayers = new List<int[,]>();

        public TerrainData() { heightmapResolution = 33; }

        public float thickness { get; set; } = 1f;
        public TreePrototype[] treePrototypes { get; set; } = Array.Empty<TreePrototype>();
        public int detailWidth { get; private set; }
        public int detailHeight { get; private set; }
        public int detailResolutionPerPatch { get; private set; } = 8;

        // Setting the resolution starts a flat height field of that size.
        public int heightmapResolution
        {
            get => _resolution;
            set { _resolution = Math.Max(1, value); _heights = new float[_resolution, _resolution]; }
        }

        public Vector3 size { get => _size; set => _size = value; }
        public Vector3 heightmapScale => new Vector3(_size.x / Math.Max(1, _resolution - 1), _size.y, _size.z / Math.Max(1, _resolution - 1));

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = _heights[yBase + y, xBase + x];
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0) && yBase + y < _resolution; y++)
                for (int x = 0; x < heights.GetLength(1) && xBase + x < _resolution; x++)
                    _heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
        }

        // Height in world units at a sample of the height field.
        public float GetHeight(int x, int y)
            => _heights[Mathf.Clamp(y, 0, _resolution - 1), Mathf.Clamp(x, 0, _resolution - 1)] * _size.y;

        // Bilinear height in world units at normalized (x, y) across the terrain.
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (_resolution - 1), fy = Mathf.Clamp01(y) * (_resolution - 1);
            int x0 = Math.Min((int)fx, Math.Max(0, _resolution - 2)), y0 = Math.Min((int)fy, Math.Max(0, _resolution - 2));
            float tx = fx - x0, ty = fy - y0;
            float a = Mathf.Lerp(GetHeight(x0, y0), GetHeight(x0 + 1, y0), tx);
            float b = Mathf.Lerp(GetHeight(x0, y0 + 1), GetHeight(x0 + 1, y0 + 1), tx);
            return Mathf.Lerp(a, b, ty);
        }

        // Normal at a height sample from the slope to its neighbours (one-sided at the edges).
        Vector3 SampleNormal(int x, int y)
        {
            int x0 = Math.Max(x - 1, 0), x1 = Math.Min(x + 1, _resolution - 1), y0 = Math.Max(y - 1, 0), y1 = Math.Min(y + 1, _resolution - 1);
            Vector3 cell = heightmapScale;
            float dx = x1 > x0 ? (GetHeight(x1, y) - GetHeight(x0, y)) / ((x1 - x0) * cell.x) : 0f;
            float dz = y1 > y0 ? (GetHeight(x, y1) - GetHeight(x, y0)) / ((y1 - y0) * cell.z) : 0f;
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        // The sample normals interpolated bilinearly at normalized (x, y).
        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (_resolution - 1), fy = Mathf.Clamp01(y) * (_resolution - 1);
            int x0 = Math.Min((int)fx, Math.Max(0, _resolution - 2)), y0 = Math.Min((int)fy, Math.Max(0, _resolution - 2));
            float tx = fx - x0, ty = fy - y0;
            int x1 = Math.Min(x0 + 1, _resolution - 1), y1 = Math.Min(y0 + 1, _resolution - 1);
            Vector3 a = Vector3.Lerp(SampleNormal(x0, y0), SampleNormal(x1, y0), tx);
            Vector3 b = Vector3.Lerp(SampleNormal(x0, y1), SampleNormal(x1, y1), tx);
            return Vector3.Lerp(a, b, ty).normalized;
        }

        public TreeInstance[] treeInstances { get => (TreeInstance[])_trees.Clone(); set => _trees = (TreeInstance[])value.Clone(); }
        public int treeInstanceCount => _trees.Length;
        public TreeInstance GetTreeInstance(int index) => _trees[index];

        // Setting the prototypes keeps one density layer per prototype.
        public DetailPrototype[] detailPrototypes
        {
            get => (DetailPrototype[])_detailPrototypes.Clone();
            set
            {
                _detailPrototypes = (DetailPrototype[])value.Clone();
                while (_detailLayers.Count < _detailPrototypes.Length) _detailLayers.Add(new int[detailHeight, detailWidth]);
                if (_detailLayers.Count > _detailPrototypes.Length) _detailLayers.RemoveRange(_detailPrototypes.Length, _detailLayers.Count - _detailPrototypes.Length);
            }
        }

        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            detailWidth = detailHeight = detailResolution;
            detailResolutionPerPatch = resolutionPerPatch;
            for (int i = 0; i < _detailLayers.Count; i++) _detailLayers[i] = new int[detailHeight, detailWidth];
        }

        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            var result = new int[height, width];
            if (layer >= _detailLayers.Count) return result;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = _detailLayers[layer][yBase + y, xBase + x];
            return result;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            if (layer >= _detailLayers.Count) return;
            for (int y = 0; y < details.GetLength(0) && yBase + y < detailHeight; y++)
                for (int x = 0; x < details.GetLength(1) && xBase + x < detailWidth; x++)
                    _detailLayers[layer][yBase + y, xBase + x] = details[y, x];
        }
    }
}
