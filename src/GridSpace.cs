using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buckets points into a regular grid over their bounds, to find the points near a point quickly.
/// </summary>
public class GridSpace
{
    private readonly Vector3[] _points;
    private readonly Vector3 _min;
    private readonly Vector3 _cellSize;
    private readonly int _divisions;
    private readonly Dictionary<int, List<int>> _cells = new Dictionary<int, List<int>>();

    public GridSpace(Bounds bounds, Vector3[] points, int divisions)
    {
        _points = points;
        _min = bounds.min;
        _divisions = divisions;
        _cellSize = new Vector3(
            Mathf.Max(bounds.size.x / divisions, BBDecalBase.epsilon),
            Mathf.Max(bounds.size.y / divisions, BBDecalBase.epsilon),
            Mathf.Max(bounds.size.z / divisions, BBDecalBase.epsilon));

        for (int i = 0; i < points.Length; i++)
        {
            int x, y, z;
            GetCell(points[i], out x, out y, out z);
            int key = GetKey(x, y, z);
            List<int> indices;
            if (!_cells.TryGetValue(key, out indices))
            {
                indices = new List<int>();
                _cells.Add(key, indices);
            }
            indices.Add(i);
        }
    }

    /// <summary>Fills the result with the indices of the points in the grid cell of the point at index, and in the cells around it.</summary>
    public void GetIndices(int index, List<int> result)
    {
        result.Clear();
        int cellX, cellY, cellZ;
        GetCell(_points[index], out cellX, out cellY, out cellZ);
        for (int x = cellX - 1; x <= cellX + 1; x++)
        {
            for (int y = cellY - 1; y <= cellY + 1; y++)
            {
                for (int z = cellZ - 1; z <= cellZ + 1; z++)
                {
                    List<int> indices;
                    if (_cells.TryGetValue(GetKey(x, y, z), out indices))
                    {
                        result.AddRange(indices);
                    }
                }
            }
        }
    }

    private void GetCell(Vector3 point, out int x, out int y, out int z)
    {
        x = Mathf.Clamp(Mathf.FloorToInt((point.x - _min.x) / _cellSize.x), 0, _divisions - 1);
        y = Mathf.Clamp(Mathf.FloorToInt((point.y - _min.y) / _cellSize.y), 0, _divisions - 1);
        z = Mathf.Clamp(Mathf.FloorToInt((point.z - _min.z) / _cellSize.z), 0, _divisions - 1);
    }

    private int GetKey(int x, int y, int z)
    {
        return ((x + 1) * (_divisions + 2) + y + 1) * (_divisions + 2) + z + 1;
    }
}
