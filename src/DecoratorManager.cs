/*
 * Builds a hex grid of DecoratorCell objects from the Scenario's width, height and offset, plus a
 * second grid that caches each cell's neighbours as an array, and keeps a list of spawned
 * Decorator instances. Decorators made through Create are registered and set a dirty flag. Update
 * then calls UpdateDecorator on every registered decorator once and clears the flag, but only
 * after Initialize has run. Junction links are found by checking the six neighbouring cells
 * against group bitmasks, which gives either a connection type for one direction or a six-bit
 * adjacency mask. Initialize must be called before any lookup, because both grids are unset until
 * then.
 */
using System.Collections.Generic;
using UnityEngine;

/***************************************************************
*
* CLASS: DecoratorManager
*
* DESCRIPTION: Holds the decorators grid
*              Instanciates decorators
*
* **************************************************************/

public class DecoratorManager : SingletonBehaviour<DecoratorManager>
{
    private HexGrid<DecoratorCell>      _grid;
    /// <summary>
    /// Holds a neighbour array for each cell at the same coordinate, filled once in Initialize so
    /// later lookups don't recompute neighbours.
    /// </summary>
    private HexGrid<DecoratorCell[]>    _neighbourGrid;

    private int                         _gridWidth;
    private int                         _gridHeight;

    /// <summary>
    /// Flat list of every created cell, used to walk the grid when the neighbours are cached.
    /// </summary>
    private List<DecoratorCell>         _allCells = new List<DecoratorCell>();
    private List<Decorator>             _decorators = new List<Decorator>();

    /// <summary>
    /// Set by Create or MarkDirty and cleared once Update has refreshed the decorators; flags set
    /// before Initialize stay pending until it runs.
    /// </summary>
    private bool                        _decoratorsAreDirty = false;
    private bool                        _initialized = false;

    public void Initialize()
    {
        _gridWidth = Scenario.Instance.GridWidth;
        _gridHeight = Scenario.Instance.GridHeight;

        _grid = new HexGrid<DecoratorCell>(_gridWidth, _gridHeight, Scenario.Instance.GridOffset);
        _neighbourGrid = new HexGrid<DecoratorCell[]>(_gridWidth, _gridHeight, Scenario.Instance.GridOffset);
        
        for (int i = 0; i < _gridWidth; ++i)
        {
            for (int j = 0; j < _gridHeight; ++j)
            {
                if (i < _gridWidth + (j & 0x1) && j < _gridHeight)
                {
                    HexCoordinate coordinate = _grid.GetCoordinate(i, j);

                    DecoratorCell cell = new DecoratorCell(coordinate);
                    _grid.SetCell(coordinate, cell);

                    _allCells.Add(cell);
                }
            }
        }

        // Cache the neighbours
        List<DecoratorCell> neighbours = new List<DecoratorCell>(6);
        for (int i = 0; i < _allCells.Count; ++i)
        {
            _grid.GetNeighbours(_allCells[i].Coordinate, neighbours);
            // ToArray copies the shared list, so each cell keeps its own array even though the
            // list is refilled on the next pass.
            _neighbourGrid.SetCell(_allCells[i].Coordinate, neighbours.ToArray());
        }

        _initialized = true;
    }

    public void GetNeighbours(DecoratorCell cell, List<DecoratorCell> neighbours)
    {
        neighbours.Clear();

        // The caller's list is cleared first, so it ends up holding only this cell's cached
        // neighbours.
        neighbours.AddRange(_neighbourGrid.GetCell(cell.Coordinate));
    }

    public DecoratorCell GetCellAtPosition(HexCoordinate coordinate)
    {
        return _grid.GetCell(coordinate);
    }

    public DecoratorCell GetCellAtPosition(Vector3 position)
    {
        return _grid.GetCell(HexCoordinate.FromCartesian(position));
    }

    public DecoratorCell GetCellInDirection(DecoratorCell cell, HexCoordinate direction)
    {
        return _grid.GetCell(cell.Coordinate + direction);
    }

    public DecoratorCell GetCellInDirection(HexCoordinate coordinate, HexCoordinate direction)
    {
        return _grid.GetCell(coordinate + direction);
    }

    public T Create<T>(T _decorator, Vector3 position) where T : Decorator
    {
        // Parenting to this manager's transform keeps spawned decorators under one object in the
        // hierarchy.
        T decorator = Instantiate(_decorator, position, Quaternion.identity, transform);
        decorator.OnSpawn();
        _decorators.Add(decorator);
        // Every decorator, not just the new one, gets UpdateDecorator on the next Update, so
        // existing neighbours can react to the newcomer.
        MarkDirty();
        return decorator;
    }

    public void Remove(Decorator decorator)
    {
        // Removing a decorator does not set the dirty flag by itself.
        _decorators.Remove(decorator);
    }

    public void MarkDirty()
    {
        _decoratorsAreDirty = true;
    }

    public int GetCellAdjacency(JunctionDecorator sourceJunction, DecoratorCell cell)
    {
        int adjacency = 0;

        // Loop through every neighboring cell, and increment the adjacency to the next bit
        // if that cell is a valid connection
        adjacency |= (IsCellValid(sourceJunction, cell, HexCoordinate.Direction.East)       != JunctionConnectionType.None) ? 0x1 : 0x0; 
        adjacency |= (IsCellValid(sourceJunction, cell, HexCoordinate.Direction.NorthEast)  != JunctionConnectionType.None) ? 0x2 : 0x0; 
        adjacency |= (IsCellValid(sourceJunction, cell, HexCoordinate.Direction.NorthWest)  != JunctionConnectionType.None) ? 0x4 : 0x0; 
        adjacency |= (IsCellValid(sourceJunction, cell, HexCoordinate.Direction.West)       != JunctionConnectionType.None) ? 0x8 : 0x0;
        adjacency |= (IsCellValid(sourceJunction, cell, HexCoordinate.Direction.SouthWest)  != JunctionConnectionType.None) ? 0x10 : 0x0; 
        adjacency |= (IsCellValid(sourceJunction, cell, HexCoordinate.Direction.SouthEast)  != JunctionConnectionType.None) ? 0x20 : 0x0;

        // Each direction owns one bit, from East at 0x1 to SouthEast at 0x20; for example, valid
        // links East and West only give 0x1 | 0x8 = 9.
        return adjacency;
    }

    public JunctionConnectionType IsCellValid(JunctionDecorator sourceJunction, DecoratorCell originalCell, HexCoordinate.Direction direction)
    {
        // Get the neighbouring cell based upon direction
        DecoratorCell cell = GetCellAtPosition(originalCell.Coordinate.GetCoordinateInDirection(direction));

        // Early out if we can't find it
        // This should never happen, but adding checks for robustness
        if (cell == null)
        {
            return JunctionConnectionType.None;
        }

        // See if the is a decorator on the cell that matches our connection group
        Decorator decorator = null;
        // Group values are bitmasks, and a match needs one shared bit; for example, a
        // ConnectToGroup of 0b011 matches a decorator with Group 0b010.
        if (cell.TryGetDecorator<Decorator>((d) => (sourceJunction.ConnectToGroup & d.Group) != 0, out decorator))
        {
            JunctionDecorator junction = decorator as JunctionDecorator;

            // Bi-directional so if our target can accepts us
            bool isBidirectional = junction != null && (sourceJunction.Group & junction.ConnectToGroup) != 0;

            // Two-way
            if (isBidirectional)
            {
                // The neighbour is a junction whose own ConnectToGroup includes the source's
                // Group, so each side accepts the other.
                return JunctionConnectionType.TwoWay;
            }

            // One-way
            return JunctionConnectionType.OneWay;
        }
        
        // No valid connection
        return JunctionConnectionType.None;
    }

    public void GetDecorators(List<Decorator> decorators)
    {
        decorators.Clear();
        decorators.AddRange(_decorators);
    }

    public void GetDecorators<T>(List<T> decorators) where T : Decorator
    {
        decorators.Clear();

        foreach (Decorator decorator in _decorators)
        {
            if(decorator is T)
            {
                // Keeps only decorators of type T, in the order they were created, after the
                // caller's list is cleared.
                decorators.Add(decorator as T);
            }
        }
    }

    void Update()
    {
        // Only update if we have been initialized and we are dirty
        if (_decoratorsAreDirty && _initialized)
        {
            foreach (Decorator decorator in _decorators)
            {
                decorator.UpdateDecorator();
            }

            // The flag is cleared only after the whole pass, so updates run at most once per frame
            // no matter how many MarkDirty calls came in.
            _decoratorsAreDirty = false;
        }
    }
}
