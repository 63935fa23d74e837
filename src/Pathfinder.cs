/*
 * Finds paths and movement ranges for units with best-first searches over per-cell score arrays.
 * Initialize sizes the arrays from the scenario grid and has to run before any query. Each query
 * calls ResetScores, seeds the origin, then keeps taking the lowest-priority cell from a sorted
 * queue whose comparer reads the shared f-score array. GetPath runs an A*-style search toward one
 * cell and rebuilds the route from predecessor links, and GetCompoundPath chains GetPath through
 * waypoints. The reachability methods flood outward within the unit's action points. Terrain costs
 * and traversability are cached per cell for the length of one query.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pathfinder : SingletonBehaviour<Pathfinder>, IInitializable
{
    public enum DebugMode
    {
        Off,
        Paths,
        Reachability,
    }

    /// <summary>
    /// Unchecked is the enum's default value, so a freshly allocated array starts with every cell
    /// unevaluated; Traverable is the only value CheckTraversable reports as passable.
    /// </summary>
    public enum Traversability
    {
        Unchecked,
        Traverable,
        NotTraversable,
    }

    [SerializeField]
    private DebugMode _debugMode;

    [SerializeField]
    private bool _clearRemainderAP;

    public bool ClearRemainderAP
    {
        get { return _clearRemainderAP; }
    }

    private int _gridWidth;

    private int _gridHeight;

    /// <summary>
    /// Best known cost from the origin to each cell, indexed by column and row; a cleared entry has
    /// infinite action points, so the first finite candidate always replaces it.
    /// </summary>
    private TraversalCost[,] _gScores;

    /// <summary>
    /// Queue priority per cell: in GetPath the g-score plus the scaled heuristic, in the
    /// reachability search just the g-score; this same array object is handed to CellComparer.
    /// </summary>
    private TraversalCost[,] _fScores;

    /// <summary>
    /// Per-query cache of each cell's terrain cost, where -1 marks an entry not yet fetched.
    /// </summary>
    private float[,] _terrainCosts;

    private Traversability[,] _traversabilities;

    /// <summary>
    /// Predecessor of each cell on its best known route, read backwards to rebuild a path and read
    /// in GetTraversalCost to detect a change of direction.
    /// </summary>
    private Cell[,] _cameFrom;

    private SortedList<Cell> _uncheckedCells;

    /// <summary>
    /// Scratch lists refilled on each reachability query and then copied into the caller's lists.
    /// </summary>
    private List<Cell> _reachableCells = new List<Cell>();

    private List<Cell> _attackableCells = new List<Cell>();

    public override void Awake()
    {
        base.Awake();
        // Initialize is deferred to the initializer, so the grid arrays don't exist until it has
        // run.
        Initializer.Register(this, InitializerOrder.TempDefault);
    }

    public void Initialize()
    {
        // The arrays get one column more than the scenario's grid width; every column and row that
        // CellManager returns has to index inside these bounds.
        _gridWidth = Scenario.Instance.GridWidth + 1;
        _gridHeight = Scenario.Instance.GridHeight;
        _gScores = new TraversalCost[_gridWidth, _gridHeight];
        _fScores = new TraversalCost[_gridWidth, _gridHeight];
        _terrainCosts = new float[_gridWidth, _gridHeight];
        _traversabilities = new Traversability[_gridWidth, _gridHeight];
        _cameFrom = new Cell[_gridWidth, _gridHeight];
        // The comparer holds the same _fScores array, so scores written later during a search are
        // what the queue orders by.
        _uncheckedCells = new SortedList<Cell>(new CellComparer(_fScores));
    }

    /// <summary>
    /// Returns null when the destination is blocked and not a valid direct-combat target, or when
    /// the queue empties without reaching it; with allowAdjacentDestination the destination is
    /// dropped from the returned cells so the path ends next to it.
    /// </summary>
    public UnitPath GetPath(Cell source, Cell destination, Unit unit, bool allowAdjacentDestination, bool allowDirectCombat)
    {
        var sourceColumn = CellManager.Instance.GetCellColumn(source);
        var sourceRow = CellManager.Instance.GetCellRow(source);
        var column = CellManager.Instance.GetCellColumn(destination);
        var row = CellManager.Instance.GetCellRow(destination);

        // Check if the unit is invulnerable to mines
        var mineResistance = unit.GetComponent<MineResistance>();
        // This flag lets CheckTraversable accept cells holding detected mines for units that take
        // no mine damage or disarm detected mines.
        var isInvulnerableToMines = mineResistance != null
            && (mineResistance.TakesNoDamage || mineResistance.DisarmDetected);

        // Scales the distance heuristic into action points: if the cheapest traversable terrain
        // costs 0.5, a cell 4 away is estimated at 2.
        var heuristicModifier = CalculateHeuristicModifier(unit);

        // If we're pathing to an adjacent square, then the destination doesn't have to be traversable
        if (!allowAdjacentDestination && !CheckTraversable(destination, unit, column, row, isInvulnerableToMines))
        {
            _traversabilities[column, row] = Traversability.Unchecked;

            // If this is a destination for direct combat, then we're done
            if (!allowDirectCombat || !CheckDirectCombatTarget(destination, unit))
            {
                return null;
            }
        }

        // Filled only for adjacent or combat targets; after filtering it holds the destination's
        // neighbours the unit cannot stop on, and the search skips them, so the last step into the
        // destination never comes from one of them.
        var destinations = new List<Cell>();
        if (allowDirectCombat || allowAdjacentDestination)
        {
            CellManager.Instance.GetNeighbours(destination, destinations);

            // Keep only the cells the unit cannot stop on
            destinations.RemoveAll(c => unit.MoveAction.CanStopOnCell(c));
        }

        // Edge-case paths from self to self
        if (source == destination)
        {
            // This same-cell case is reached only after the traversability test above, so a
            // blocked destination equal to the source can still return null.
            return new UnitPath(unit, new List<Cell> { source }, new List<TraversalCost>());
        }

        // Must come before seeding: it sets every g-score to infinity and empties the terrain and
        // traversability caches, while f-scores and predecessors are overwritten when a cell is
        // first improved.
        ResetScores();
        _gScores[sourceColumn, sourceRow].ActionPointCost = 0;
        _fScores[sourceColumn, sourceRow].ActionPointCost = GetHeuristic(source, destination) * heuristicModifier;

        _uncheckedCells.Clear();
        _uncheckedCells.Enqueue(source);

        int counter = 0; // Debug counter so we don't pathfind endlessly if something goes wrong
        var neighbours = new List<Cell>();

        while (_uncheckedCells.Count > 0)
        {
            counter++;
            // The cap counts dequeues, not distinct cells, because Enqueue is called every time a
            // cell's score improves; exceeding it throws instead of returning null.
            if (counter > 500000)
            {
                throw new UnityException("PATHFINDING TOOK TOO LONG");
            }

            // CellComparer makes this the queued cell with the lowest f TotalCost.
            var cell = _uncheckedCells.Dequeue();
            var cellColumn = CellManager.Instance.GetCellColumn(cell);
            var cellRow = CellManager.Instance.GetCellRow(cell);
            CellManager.Instance.GetNeighbours(cell, neighbours);

            for (int i = 0; i < neighbours.Count; i++)
            {
                var neighbour = neighbours[i];
                var neighbourColumn = CellManager.Instance.GetCellColumn(neighbour);
                var neighbourRow = CellManager.Instance.GetCellRow(neighbour);

                // Skip all the destinations that don't qualify
                if (destinations.Contains(neighbour))
                {
                    continue;
                }

                // If we've found the destination, then we're done
                if (neighbour == destination)
                {
                    // The search returns as soon as the destination appears as a neighbour, with
                    // the cell being expanded as its predecessor; the destination itself is never
                    // enqueued.
                    var gScore = _gScores[cellColumn, cellRow];

                    // The final step's cost, with turn penalty, is counted only for a plain move;
                    // an adjacent stop or a direct-combat target adds nothing for the destination
                    // cell.
                    if (!allowAdjacentDestination && !CheckDirectCombatTarget(neighbour, unit))
                    {
                        gScore += GetTraversalCost(cell, neighbour, unit, true, neighbourColumn, neighbourRow);
                    }

                    // Set scores and record the last visited cell so we can rebuild the path
                    _gScores[neighbourColumn, neighbourRow] = gScore;
                    _fScores[neighbourColumn, neighbourRow].ActionPointCost = gScore.ActionPointCost + GetHeuristic(neighbour, destination) * heuristicModifier;
                    _fScores[neighbourColumn, neighbourRow].LogicalCost = gScore.LogicalCost;
                    _cameFrom[neighbourColumn, neighbourRow] = cell;

                    // Rebuild the path using our history through _cameFrom
                    var cells = new List<Cell> { source };
                    cell = neighbour;
                    while (!cell.Equals(source))
                    {
                        // Inserting at index 1 keeps the source first while walking backwards: for
                        // S→A→B→D the list goes [S,D], then [S,B,D], then [S,A,B,D].
                        cells.Insert(1, cell);
                        cell = _cameFrom[
                            CellManager.Instance.GetCellColumn(cell),
                            CellManager.Instance.GetCellRow(cell)];
                    }

                    if (allowAdjacentDestination)
                    {
                        // Drops the destination so the unit stops on the cell before it.
                        cells.RemoveAt(cells.Count - 1);
                    }

                    var traversalCosts = new List<TraversalCost>();
                    // One cost per step, so traversalCosts has one entry fewer than cells.
                    for (var j = 0; j < cells.Count - 1; j++)
                    {
                        var nextColumn = CellManager.Instance.GetCellColumn(cells[j + 1]);
                        var nextRow = CellManager.Instance.GetCellRow(cells[j + 1]);
                        // Forces a fresh terrain lookup for this cell; with no turn penalty, each
                        // returned step cost carries zero logical cost.
                        _terrainCosts[nextColumn, nextRow] = -1;
                        traversalCosts.Add(GetTraversalCost(cells[j], cells[j + 1], unit, false, nextColumn, nextRow));
                    }

                    return new UnitPath(unit, cells, traversalCosts);
                }

                // Cells blocked by occupancy or by a detected mine are never expanded.
                if (CheckTraversable(neighbour, unit, neighbourColumn, neighbourRow, isInvulnerableToMines))
                {
                    var gScore = _gScores[cellColumn, cellRow];
                    if (!allowAdjacentDestination || neighbour != destination)
                    {
                        // Adds the neighbour's terrain cost plus any turn or base-entry penalty.
                        gScore += GetTraversalCost(cell, neighbour, unit, true, neighbourColumn, neighbourRow);
                    }

                    // Comparing TotalCost lets the small logical penalties decide between routes
                    // of equal action points, e.g. 3 straight beats 3 with a turn (3.1).
                    if (gScore.TotalCost < _gScores[neighbourColumn, neighbourRow].TotalCost)
                    {
                        _gScores[neighbourColumn, neighbourRow] = gScore;
                        // Action points of g plus the scaled heuristic, with logical cost carried
                        // unchanged, so the queue favours cheaper and then straighter routes.
                        _fScores[neighbourColumn, neighbourRow].ActionPointCost = gScore.ActionPointCost + GetHeuristic(neighbour, destination) * heuristicModifier;
                        _fScores[neighbourColumn, neighbourRow].LogicalCost = gScore.LogicalCost;
                        _cameFrom[neighbourColumn, neighbourRow] = cell;
                        _uncheckedCells.Enqueue(neighbour);
                    }
                }
            }
        }

        // The queue emptied without touching the destination.
        return null;
    }

    /// <summary>
    /// Attackable cells are not collected here; additionalActionPointCost is taken off the unit's
    /// available points before the flood.
    /// </summary>
    public void GetReachableCells(MoveAction moveAction, bool allowMultipleTurns, AdjacencyTest allowAdjacentDestination, List<Cell> reachableCells, int additionalActionPointCost = 0)
    {
        GetReachableAndAttackableCells(moveAction, allowMultipleTurns, allowAdjacentDestination, reachableCells, null, additionalActionPointCost);
    }

    /// <summary>
    /// Passes no AdjacencyTest, so reachable cells are not widened with neighbours, and no extra
    /// action-point cost.
    /// </summary>
    public void GetReachableAndAttackableCells(MoveAction moveAction, bool allowMultipleTurns, List<Cell> reachableCells, List<Cell> attackableCells)
    {
        GetReachableAndAttackableCells(moveAction, allowMultipleTurns, null, reachableCells, attackableCells);
    }

    /// <summary>
    /// A Dijkstra-like flood with no heuristic; reachableCells is always cleared, and
    /// attackableCells is replaced only when it is not null.
    /// </summary>
    public void GetReachableAndAttackableCells(MoveAction moveAction, bool allowMultipleTurns, AdjacencyTest allowAdjacentDestination, List<Cell> reachableCells, List<Cell> attackableCells, int additionalActionPointCost = 0)
    {
        var unit = moveAction.Unit;
        var originCell = unit.Cell;

        _reachableCells.Clear();
        _attackableCells.Clear();
        reachableCells.Clear();
        ResetScores();

        if (originCell == null)
        {
            // With no origin cell, reachableCells stays empty and any attackableCells list is left
            // as it was.
            Debug.Log("!@#$!@#$");
            return;
        }

        var cellManager = CellManager.Instance;
        var mineResistance = unit.GetComponent<MineResistance>();
        var isInvulnerableToMines = mineResistance != null
            && (mineResistance.TakesNoDamage || mineResistance.DisarmDetected);

        var column = cellManager.GetCellColumn(originCell);
        var row = cellManager.GetCellRow(originCell);

        var unitsActionPoints = moveAction.Unit.ActionPoints.AvailablePoints;
        // E.g. 5 available with an extra cost of 2 leaves 3 for movement.
        unitsActionPoints -= additionalActionPointCost;
        var maxActionPointCost = 0f;

        _gScores[column, row].ActionPointCost = 0;
        _fScores[column, row].ActionPointCost = allowMultipleTurns ? float.PositiveInfinity : unitsActionPoints;

        _uncheckedCells.Clear();
        _uncheckedCells.Enqueue(originCell);

        var counter = 0; // Debug counter so we don't pathfind endlessly if something goes wrong
        var neighbours = new List<Cell>();

        while (_uncheckedCells.Count > 0)
        {
            counter++;
            if (counter > 500000)
            {
                throw new UnityException("PATHFINDING TOOK TOO LONG");
            }

            var cell = _uncheckedCells.Dequeue();
            var cellColumn = cellManager.GetCellColumn(cell);
            var cellRow = cellManager.GetCellRow(cell);
            cellManager.GetNeighbours(cell, neighbours);

            for (var i = 0; i < neighbours.Count; i++)
            {
                var neighbour = neighbours[i];
                var neighbourColumn = cellManager.GetCellColumn(neighbour);
                var neighbourRow = cellManager.GetCellRow(neighbour);

                // Direct-combat targets are recorded and never expanded; a cell next to several
                // expanded cells is added once per expansion.
                if (CheckDirectCombatTarget(neighbour, unit))
                {
                    // The neighbour is not traversable (since it has some other unit on it), but still attackable.
                    _attackableCells.Add(neighbour);
                    continue;
                }

                if (CheckTraversable(neighbour, unit, neighbourColumn, neighbourRow, isInvulnerableToMines))
                {
                    // No turn penalty here, so every g-score keeps zero logical cost and TotalCost
                    // equals action points.
                    var gScore = _gScores[cellColumn, cellRow] + GetTraversalCost(cell, neighbour, unit, false, neighbourColumn, neighbourRow);
                    // Kept only if cheaper than the best so far and, unless multiple turns are
                    // allowed, within the points left after rounding up: with 3 points, 2.5 rounds
                    // to 3 and is kept, 3.2 rounds to 4 and is dropped.
                    if (gScore.TotalCost < _gScores[neighbourColumn, neighbourRow].TotalCost)
                    {
                        // Prevent paths that require 2 turns to reach the destination because of ActionPointCost
                        if (allowMultipleTurns || Mathf.Ceil(gScore.ActionPointCost) <= unitsActionPoints)
                        {
                            maxActionPointCost = Mathf.Max(maxActionPointCost, gScore.ActionPointCost);

                            _gScores[neighbourColumn, neighbourRow] = gScore;
                            _fScores[neighbourColumn, neighbourRow] = gScore;
                            _cameFrom[neighbourColumn, neighbourRow] = cell;
                            // A cell is appended every time its score improves, so it can appear
                            // more than once here.
                            _reachableCells.Add(neighbour);
                            _uncheckedCells.Enqueue(neighbour);
                        }
                    }
                }
            }
        } // while(_uncheckedCells.Count > 0)

        // Add attackable cells
        if (allowAdjacentDestination != null)
        {
            // The set merges reachable cells with the neighbours of every cell the AdjacencyTest
            // accepts and drops repeats; the caller receives them in set enumeration order, not
            // search order.
            var attackableCellsUnion = new HashSet<Cell>(_reachableCells);

            // Include origin cell
            if (allowAdjacentDestination(originCell))
            {
                cellManager.GetNeighbours(originCell, neighbours);
                for (var i = 0; i < neighbours.Count; i++)
                {
                    attackableCellsUnion.Add(neighbours[i]);
                }
            }

            for (int i = 0; i < _reachableCells.Count; i++)
            {
                if (allowAdjacentDestination(_reachableCells[i]))
                {
                    cellManager.GetNeighbours(_reachableCells[i], neighbours);
                    for (int j = 0; j < neighbours.Count; j++)
                    {
                        attackableCellsUnion.Add(neighbours[j]);
                    }
                }
            }

            reachableCells.AddRange(attackableCellsUnion);
        }
        else
        {
            // Without a test, the result is the flood's list as it stands.
            reachableCells.AddRange(_reachableCells);
        }

        if (attackableCells != null)
        {
            attackableCells.Clear();
            attackableCells.AddRange(_attackableCells);
        }
    }

    public UnitPath GetCompoundPath(Cell source, IList<Cell> destinations, Unit unit)
    {
        // Every leg is a plain move with neither adjacent stop nor direct combat; destinations
        // must hold at least one cell, since the first is read unconditionally.
        var path = GetPath(source, destinations[0], unit, false, false);
        if (path == null)
        {
            return null;
        }

        // Each leg starts at the previous waypoint and its GetPath call resets the shared scores,
        // so legs are searched independently; any failed leg discards the whole route.
        for (int i = 1; i < destinations.Count; i++)
        {
            var p = GetPath(destinations[i - 1], destinations[i], unit, false, false);
            if (p == null)
            {
                return null;
            }
            path.AppendPath(p);
        }

        return path;
    }

    private float GetHeuristic(Cell source, Cell destination)
    {
        // Unscaled coordinate distance; GetPath multiplies it by the heuristic modifier.
        return source.Coordinate.DistanceTo(destination.Coordinate);
    }

    /// Returns the lowest positive terrain cost among the terrains the unit can traverse.
    ///
    /// This is used to scale the heuristic.
    private float CalculateHeuristicModifier(Unit unit)
    {
        // If no traversable terrain has a positive cost, this starting value is what the method
        // returns.
        var minActionPointCost = 1000f;

        for (var i = 0; i < EnumCount.TerrainType; i++)
        {
            // Account for negative values
            if (unit.MoveAction.CanTraverseTerrain((TerrainType)i))
            {
                var terrainCost = unit.MoveAction.GetTerrainTraversalCost((TerrainType)i);
                // Zero and negative costs are ignored so they cannot make the heuristic zero or
                // negative.
                if (terrainCost < minActionPointCost && terrainCost > 0)
                {
                    minActionPointCost = terrainCost;
                }
            }
        }

        return minActionPointCost;
    }

    /// <summary>
    /// x and y are the destination's column and row and key the terrain cache; penalties only raise
    /// LogicalCost, so a 1-point step that turns costs 1 action point and 1.1 in total.
    /// </summary>
    private TraversalCost GetTraversalCost(Cell source, Cell destination, Unit unit, bool applyTurnPenalty, int x, int y)
    {
        if (_terrainCosts[x, y] == -1)
        {
            _terrainCosts[x, y] = unit.MoveAction.GetTerrainTraversalCost(destination.TerrainType);
        }

        var cost = new TraversalCost(_terrainCosts[x, y]);
        if (applyTurnPenalty)
        {
            // Add the turn penalty
            var cameFrom = _cameFrom[
                            CellManager.Instance.GetCellColumn(source),
                            CellManager.Instance.GetCellRow(source)];
            // A null predecessor means there is no previous direction, so no turn penalty applies.
            if (cameFrom != null)
            {
                // if this direction is different from the previous one
                var movedFrom = cameFrom.Coordinate.DirectionTo(source.Coordinate);
                var movedTo = source.Coordinate.DirectionTo(destination.Coordinate);
                if (movedFrom != movedTo)
                {
                    cost.LogicalCost += 0.1f;
                }
            }

            // Human units: penalize moving onto a base from outside it
            if (unit.PlayerType == PlayerType.Human && source.TerrainType != TerrainType.Base && destination.TerrainType == TerrainType.Base)
            {
                cost.LogicalCost += 0.1f;
            }
        }

        return cost;
    }

    /// <summary>
    /// Both searches treat a true result as a cell to attack rather than walk through.
    /// </summary>
    private bool CheckDirectCombatTarget(Cell cell, Unit unit)
    {
        return unit.MoveAction.CanAttackCellWithDirectCombat(cell);
    }

    private bool CheckTraversable(Cell cell, Unit unit, int x, int y, bool isInvulnerableToMines)
    {
        // Evaluated once per cell per query; later calls read the cached verdict.
        if (_traversabilities[x, y] == Traversability.Unchecked)
        {
            // NOTE: The result of CanOccupyCell() is cached
            if (unit.MoveAction.CanOccupyCell(cell, ignoreOccupancy: false))
            {
                // A mine the unit's player has detected blocks the cell, unless the unit is invulnerable to mines
                if (!isInvulnerableToMines && cell.HasMine && cell.Mine.Detectable.IsDetectedBy(unit.Player))
                {
                    _traversabilities[x, y] = Traversability.NotTraversable;
                }
                else
                {
                    _traversabilities[x, y] = Traversability.Traverable;
                }
            }
            else
            {
                _traversabilities[x, y] = Traversability.NotTraversable;
            }
        }

        return _traversabilities[x, y] == Traversability.Traverable;
    }

    private void ResetScores()
    {
        // Covers the whole allocated grid, extra column included.
        for (int x = 0; x < _gridWidth; x++)
        {
            for (int y = 0; y < _gridHeight; y++)
            {
                _gScores[x, y].Clear();
                _terrainCosts[x, y] = -1;
                _traversabilities[x, y] = Traversability.Unchecked;
            }
        }
    }

    /// <summary>
    /// Reads f TotalCost at comparison time from the shared array, so the order reflects scores as
    /// they stand when the queue compares; equal totals compare as 0.
    /// </summary>
    private class CellComparer : IComparer<Cell>
    {
        private TraversalCost[,] _fScores;

        private CellManager _cellManager;

        public CellComparer(TraversalCost[,] fScores)
        {
            _fScores = fScores;
            // CellManager's instance is taken when Initialize builds the comparer, so it has to
            // exist by then.
            _cellManager = CellManager.Instance;
        }

        public int Compare(Cell cell1, Cell cell2)
        {
            TraversalCost c1 = _fScores[_cellManager.GetCellColumn(cell1), _cellManager.GetCellRow(cell1)];
            TraversalCost c2 = _fScores[_cellManager.GetCellColumn(cell2), _cellManager.GetCellRow(cell2)];

            if (c1.TotalCost == c2.TotalCost)
            {
                return 0;
            }
            else if (c1.TotalCost > c2.TotalCost)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
