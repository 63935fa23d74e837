/*
 * Holds the decoration state of one hex. This is its coordinate, its ground-level position, the
 * world cell there if one exists, and the decorators registered on it. Terrain type comes from the
 * world cell when present, otherwise from the value given to SetTerrainType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DecoratorCell
{
    private HexCoordinate _coordinate;
    private Vector3 _position;
    private Cell _worldCell;
    [SerializeField]
    private TerrainType _terrainType;
    private List<Decorator> _decorators = new List<Decorator>();

    public HexCoordinate Coordinate { get { return _coordinate; } }
    public Vector3 Position { get { return _position; } }
    public Cell WorldCell { get { return _worldCell; } }
    public bool HasWorldCell { get { return _worldCell != null; } }
    public bool HasDecorators { get { return _decorators != null && _decorators.Count > 0; } }
    public TerrainType TerrainType { get { return _worldCell != null ? _worldCell.TerrainType : _terrainType; } }

    public DecoratorCell(HexCoordinate coordinate)
    {
        _coordinate = coordinate;
        // May be null when no world cell exists at this coordinate; HasWorldCell reports that
        // case.
        _worldCell = SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(_coordinate);
        _position = coordinate.GetCartesian();
        // Height is replaced by the terrain height at that point, so decorators sit on the ground.
        _position.y = SingletonBehaviour<TerrainManager>.Instance.GetHeightAtPoint(_position);
    }

    public void SetTerrainType(TerrainType terrainType)
    {
        _terrainType = terrainType;
    }

    /// <summary>
    /// Returns the first match only; if that match is not a T, the result is null and no later
    /// decorator is tried.
    /// </summary>
    public T GetDecorator<T>(Func<Decorator,bool> predicate) where T : Decorator
    {
        for (int i = 0; i < _decorators.Count; i++)
        {
            if (predicate.Invoke(_decorators[i]))
                return _decorators[i] as T;
        }

        return null;
    }

    /// <summary>
    /// Scans every decorator and keeps the last match, so a later match that is not a T resets the
    /// result to null.
    /// </summary>
    public bool TryGetDecorator<T>(Func<Decorator, bool> predicate, out T result) where T : Decorator
    {
        result = null;
        for (int i = 0; i < _decorators.Count; i++)
        {
            if (predicate.Invoke(_decorators[i]))
                result = _decorators[i] as T;
        }

        return result != null;
    }

    public void RegisterDecorator(Decorator decorator)
    {
        // Existing decorators are told before the newcomer is added, so it is never notified about
        // itself.
        foreach (var d in _decorators)
            d.OnAddedToMyCell(decorator);

        _decorators.Add(decorator);
    }

    public void UnregisterDecorator(Decorator decorator)
    {
        // Removes every occurrence, including duplicates from repeated registration.
        _decorators.RemoveAll(d => d == decorator);
    }
}
