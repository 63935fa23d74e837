using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A rectangular grid of hex cells in odd-row offset layout (odd rows shifted half a cell east), centered on a world offset
/// and addressed by HexCoordinate.
/// </summary>
[Serializable]
public class HexGrid<T>
{
    [SerializeField]
    private int _width;
    [SerializeField]
    private int _height;
    [SerializeField]
    private HexCoordinate _origin;
    [SerializeField]
    private T[] _cells;

    public HexGrid(int width, int height, Vector2 offset = default(Vector2))
    {
        _width = width;
        _height = height;
        _cells = new T[width * height];

        // The first cell sits so that the grid's center is at the offset: half the rows below it, half the columns west of it.
        int z = -((height - 1) / 2);
        int x = Mathf.RoundToInt(-z * 0.5f - (width - 1) * 0.5f - 0.25f);
        _origin = HexCoordinate.FromCartesian(offset) + new HexCoordinate(x, -x - z, z);
    }

    public int Width { get { return _width; } }
    public int Height { get { return _height; } }

    public int GetCount()
    {
        return _cells == null ? 0 : _cells.Length;
    }

    public HexCoordinate GetCoordinate(int column, int row)
    {
        int x = _origin.X + column - (row - (row & 1)) / 2;
        int z = _origin.Z + row;
        return new HexCoordinate(x, -x - z, z);
    }

    public int GetRow(HexCoordinate coordinate)
    {
        return coordinate.Z - _origin.Z;
    }

    public int GetColumn(HexCoordinate coordinate)
    {
        int row = GetRow(coordinate);
        return coordinate.X - _origin.X + (row - (row & 1)) / 2;
    }

    public bool IsOnGrid(HexCoordinate coordinate)
    {
        int row = GetRow(coordinate);
        int column = GetColumn(coordinate);
        return row >= 0 && row < _height && column >= 0 && column < _width;
    }

    public T GetCell(HexCoordinate coordinate)
    {
        return IsOnGrid(coordinate) ? _cells[GetRow(coordinate) * _width + GetColumn(coordinate)] : default(T);
    }

    public void SetCell(HexCoordinate coordinate, T cell)
    {
        if (IsOnGrid(coordinate))
        {
            _cells[GetRow(coordinate) * _width + GetColumn(coordinate)] = cell;
        }
    }

    public bool IsCellEmpty(HexCoordinate coordinate)
    {
        T cell = GetCell(coordinate);
        IHexGridValidator validator = cell as IHexGridValidator;
        return cell == null || (validator != null && !validator.IsValid());
    }

    public List<T> GetNeighbours(HexCoordinate coordinate)
    {
        List<T> neighbours = new List<T>(6);
        GetNeighbours(coordinate, neighbours);
        return neighbours;
    }

    public void GetNeighbours(HexCoordinate coordinate, List<T> neighbours)
    {
        neighbours.Clear();
        for (int i = 0; i < 6; i++)
        {
            T cell = GetCell(coordinate.GetCoordinateInDirection((HexCoordinate.Direction)i));
            if (cell != null)
            {
                neighbours.Add(cell);
            }
        }
    }

    public List<T> GetCellsInRadius(HexCoordinate coordinate, int radius, bool includeCenterCell = true)
    {
        List<T> cells = new List<T>();
        GetCellsInRadius(cells, coordinate, radius, includeCenterCell);
        return cells;
    }

    public void GetCellsInRadius(List<T> cells, HexCoordinate coordinate, int radius, bool includeCenterCell = true)
    {
        cells.Clear();
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dz = Math.Max(-radius, -dx - radius); dz <= Math.Min(radius, -dx + radius); dz++)
            {
                if (dx == 0 && dz == 0 && !includeCenterCell)
                {
                    continue;
                }

                T cell = GetCell(coordinate + new HexCoordinate(dx, -dx - dz, dz));
                if (cell != null)
                {
                    cells.Add(cell);
                }
            }
        }
    }

    public List<T> GetEdgeCells(Cardinal4 edge)
    {
        List<T> cells = new List<T>();
        bool alongRow = edge == Cardinal4.North || edge == Cardinal4.South;
        int count = alongRow ? _width : _height;
        for (int i = 0; i < count; i++)
        {
            int column = alongRow ? i : (edge == Cardinal4.East ? _width - 1 : 0);
            int row = alongRow ? (edge == Cardinal4.North ? _height - 1 : 0) : i;
            T cell = _cells[row * _width + column];
            if (cell != null)
            {
                cells.Add(cell);
            }
        }
        return cells;
    }
}
