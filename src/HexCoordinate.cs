using System;
using UnityEngine;

/// <summary>
/// Cube coordinate of a pointy-top hex cell (X + Y + Z = 0): X runs east, Z runs north along world Z.
/// </summary>
[Serializable]
public struct HexCoordinate : IEquatable<HexCoordinate>
{
    public enum Direction
    {
        East,
        NorthEast,
        NorthWest,
        West,
        SouthWest,
        SouthEast
    }

    private const float Radius = 7.5f;
    private const float CellWidth = 12.990379f;
    private const float RowHeight = 11.25f;

    private static readonly int[] DirectionX = { 1, 0, -1, -1, 0, 1 };
    private static readonly int[] DirectionZ = { 0, 1, 1, 0, -1, -1 };

    [SerializeField]
    private int _x;
    [SerializeField]
    private int _y;
    [SerializeField]
    private int _z;

    public HexCoordinate(int x, int y, int z)
    {
        _x = x;
        _y = y;
        _z = z;
    }

    public int X { get { return _x; } }
    public int Z { get { return _z; } }

    public static HexCoordinate FromCartesian(Vector3 position)
    {
        float q = (position.x * 0.57735027f - position.z / 3f) / Radius;
        float r = position.z * 2f / 3f / Radius;
        return Round(q, -q - r, r);
    }

    public static HexCoordinate FromCartesian(Vector2 position)
    {
        return FromCartesian(new Vector3(position.x, 0f, position.y));
    }

    public static Vector3 GetNearestHexPosition(Vector3 position)
    {
        return FromCartesian(position).GetCartesian();
    }

    public static int Compare(HexCoordinate a, HexCoordinate b)
    {
        return a._z != b._z ? a._z.CompareTo(b._z) : a._x.CompareTo(b._x);
    }

    public static Direction Opposite(Direction direction)
    {
        return (Direction)(((int)direction + 3) % 6);
    }

    public static Quaternion GetRotation(Direction direction)
    {
        return Quaternion.Euler(0f, 90f - 60f * (int)direction, 0f);
    }

    public Vector3 GetCartesian()
    {
        return new Vector3(CellWidth * (_x + _z * 0.5f), 0f, RowHeight * _z);
    }

    public int DistanceTo(HexCoordinate other)
    {
        return (Math.Abs(_x - other._x) + Math.Abs(_y - other._y) + Math.Abs(_z - other._z)) / 2;
    }

    public HexCoordinate GetCoordinateInDirection(Direction direction)
    {
        int dx = DirectionX[(int)direction];
        int dz = DirectionZ[(int)direction];
        return new HexCoordinate(_x + dx, _y - dx - dz, _z + dz);
    }

    public Direction DirectionTo(HexCoordinate other)
    {
        Vector3 difference = other.GetCartesian() - GetCartesian();
        float angle = Mathf.Atan2(difference.z, difference.x) * Mathf.Rad2Deg;
        return (Direction)(((Mathf.RoundToInt(angle / 60f) % 6) + 6) % 6);
    }

    /// <summary>
    /// Rotates this coordinate about the center by steps of 60 degrees (positive steps turn counter-clockwise seen from above).
    /// </summary>
    public HexCoordinate RotatedAround(HexCoordinate center, int steps)
    {
        int x = _x - center._x;
        int y = _y - center._y;
        int z = _z - center._z;
        int turns = ((steps % 6) + 6) % 6;
        for (int i = 0; i < turns; i++)
        {
            int oldX = x;
            x = -z;
            z = -y;
            y = -oldX;
        }
        return new HexCoordinate(center._x + x, center._y + y, center._z + z);
    }

    private static HexCoordinate Round(float x, float y, float z)
    {
        int rx = Mathf.RoundToInt(x);
        int ry = Mathf.RoundToInt(y);
        int rz = Mathf.RoundToInt(z);
        float dx = Mathf.Abs(rx - x);
        float dy = Mathf.Abs(ry - y);
        float dz = Mathf.Abs(rz - z);

        if (dx > dy && dx > dz)
        {
            rx = -ry - rz;
        }
        else if (dy > dz)
        {
            ry = -rx - rz;
        }
        else
        {
            rz = -rx - ry;
        }
        return new HexCoordinate(rx, ry, rz);
    }

    public static HexCoordinate operator +(HexCoordinate a, HexCoordinate b)
    {
        return new HexCoordinate(a._x + b._x, a._y + b._y, a._z + b._z);
    }

    public static bool operator ==(HexCoordinate a, HexCoordinate b)
    {
        return a._x == b._x && a._z == b._z;
    }

    public static bool operator !=(HexCoordinate a, HexCoordinate b)
    {
        return !(a == b);
    }

    public bool Equals(HexCoordinate other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is HexCoordinate && this == (HexCoordinate)obj;
    }

    public override int GetHashCode()
    {
        return (_x * 397) ^ _z;
    }

    public override string ToString()
    {
        return string.Format("({0}, {1}, {2})", _x, _y, _z);
    }
}
