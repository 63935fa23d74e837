using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit's plan for one or more pathed actions: the path to each, as steps (the cell the unit stands on, the action it
/// performs there and its target; moves are MoveAction steps aimed at their own cell), split into turns by action points.
/// </summary>
public class UnitOrder
{
    public class OrderCell
    {
        public OrderCell(Cell cell, PathedUnitAction action, ITargetable target)
        {
            Cell = cell;
            Action = action;
            Target = target;
        }

        public Cell Cell { get; }
        public PathedUnitAction Action { get; }
        public ITargetable Target { get; }
    }

    public class OrderAction
    {
        public OrderAction(PathedUnitAction action, ITargetable target, UnitPath path)
        {
            Action = action;
            Target = target;
            Path = path;
        }

        public PathedUnitAction Action { get; }
        public ITargetable Target { get; }
        public UnitPath Path { get; }
    }

    public class OrderTurn
    {
        private List<OrderCell> _cells = new List<OrderCell>();
        private List<Cell> _path = new List<Cell>();

        public List<OrderCell> Cells { get { return _cells; } }
        public List<Cell> Path { get { return _path; } }
        public int Count { get { return _cells.Count; } }
    }

    private Unit _unit;
    private bool _isValid = true;
    private List<OrderAction> _actions = new List<OrderAction>();
    private List<OrderTurn> _turns = new List<OrderTurn>();
    private List<Cell> _pathCells = new List<Cell>();
    private float _totalTraversalCost;
    private float _turnCost;
    private float _turnPoints;

    // Unless told, the path may stop beside the target when the action can be performed from a neighbouring cell.
    public UnitOrder(PathedUnitAction action, Cell fromCell, Cell toCell, ITargetable target, bool allowDirectCombat = false, bool? allowAdjacentDestination = null)
    {
        _unit = action.Unit;
        Add(action, fromCell, toCell, target, allowAdjacentDestination ?? (toCell == target.GetCell() && action.CanPerformFromAdjacentCells(toCell)), allowDirectCombat);
    }

    public UnitOrder(PathedUnitAction action, ITargetable target, bool allowAdjacentDestination, bool allowDirectCombat)
    {
        _unit = action.Unit;
        Add(action, _unit.Cell, target.GetCell(), target, allowAdjacentDestination, allowDirectCombat);
    }

    public Unit Unit { get { return _unit; } }
    public bool IsValid { get { return _isValid; } }
    public List<OrderAction> Actions { get { return _actions; } }
    public bool HasActions { get { return _actions.Count > 0; } }
    public OrderAction CurrentAction { get { return _actions[0]; } }
    public ITargetable Target { get { return HasActions ? _actions[_actions.Count - 1].Target : null; } }
    public List<OrderTurn> Turns { get { return _turns; } }
    public int TotalTurns { get { return _turns.Count; } }
    public List<Cell> PathCells { get { return _pathCells; } }
    public int TotalLength { get { return _pathCells.Count; } }
    public bool IsSingleCell { get { return _pathCells.Count <= 1; } }
    public float TotalTraversalCost { get { return _totalTraversalCost; } }

    public Cell this[int index] { get { return _pathCells[index]; } }

    /// <summary>Appends an action performed after the ones already ordered, pathed from where they leave the unit.</summary>
    public void AddAction(PathedUnitAction action, ITargetable target, bool allowAdjacentDestination, bool allowDirectCombat)
    {
        Cell fromCell = _pathCells.Count > 0 ? _pathCells[_pathCells.Count - 1] : _unit.Cell;
        Add(action, fromCell, target.GetCell(), target, allowAdjacentDestination, allowDirectCombat);
    }

    /// <summary>The cells the unit enters during the given turn.</summary>
    public List<Cell> GetTurnPath(int turn)
    {
        return _turns[turn].Path;
    }

    /// <summary>The cell the unit has reached at the end of the given turn, or null if it does not move that turn.</summary>
    public Cell GetTurnPathEndCell(int turn)
    {
        List<Cell> path = _turns[turn].Path;
        return path.Count > 0 ? path[path.Count - 1] : null;
    }

    /// <summary>A step of the given turn counted from its end (-1 is the last step).</summary>
    public OrderCell GetTurnPathEndOrderCell(int turn, int offsetFromEnd = -1)
    {
        return _turns[turn].Cells[_turns[turn].Count + offsetFromEnd];
    }

    private void Add(PathedUnitAction action, Cell fromCell, Cell toCell, ITargetable target, bool allowAdjacentDestination, bool allowDirectCombat)
    {
        if (!_isValid)
        {
            return;
        }

        UnitPath path = SingletonBehaviour<Pathfinder>.Instance.GetPath(fromCell, toCell, _unit, allowAdjacentDestination, allowDirectCombat);
        if (path == null)
        {
            _isValid = false;
            return;
        }

        _actions.Add(new OrderAction(action, target, path));

        var cells = path.AllCells;
        if (_pathCells.Count == 0)
        {
            _pathCells.Add(cells[0]);
        }

        for (int i = 1; i < cells.Count; i++)
        {
            _pathCells.Add(cells[i]);
            AddStep(new OrderCell(cells[i], _unit.MoveAction, cells[i]), _unit.MoveAction.GetTerrainTraversalCost(cells[i].TerrainType), true);
        }

        AddStep(new OrderCell(_pathCells[_pathCells.Count - 1], action, target), 0f, false);
    }

    // Steps go into the current turn while their action points fit; the first turn uses what the unit has left.
    private void AddStep(OrderCell step, float cost, bool entersCell)
    {
        if (_turns.Count == 0)
        {
            StartTurn(_unit.HasActionPoints ? _unit.ActionPoints.AvailablePoints : float.PositiveInfinity);
        }

        if (cost > 0f && Mathf.Ceil(_turnCost + cost) > _turnPoints && (_turns[_turns.Count - 1].Count > 0 || _turns.Count == 1))
        {
            StartTurn(_unit.HasActionPoints ? _unit.ActionPoints.StartingPoints : float.PositiveInfinity);
        }

        OrderTurn turn = _turns[_turns.Count - 1];
        turn.Cells.Add(step);
        if (entersCell)
        {
            turn.Path.Add(step.Cell);
        }

        _turnCost += cost;
        _totalTraversalCost += cost;
    }

    private void StartTurn(float points)
    {
        _turns.Add(new OrderTurn());
        _turnPoints = points;
        _turnCost = 0f;
    }
}
