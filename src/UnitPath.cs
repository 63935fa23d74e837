using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// A path of cells for a unit with the cost of each step; the part the unit can walk with its action points this turn is the next turn path.
/// </summary>
public class UnitPath
{
    private readonly Unit _unit;
    private readonly List<Cell> _cells;
    private readonly List<TraversalCost> _costs;
    private bool _isFree;

    /// <param name="costs">costs[i] is the cost of the step from cells[i] to cells[i + 1]</param>
    public UnitPath(Unit unit, List<Cell> cells, List<TraversalCost> costs)
    {
        _unit = unit;
        _cells = cells;
        _costs = costs;
    }

    public ReadOnlyCollection<Cell> AllCells { get { return _cells.AsReadOnly(); } }

    public int TotalLength { get { return _cells.Count; } }

    public Cell this[int index] { get { return _cells[index]; } }

    public Cell Destination { get { return _cells[_cells.Count - 1]; } }

    public bool IsFree { get { return _isFree; } }

    public bool IsSingleTurn { get { return GetNextTurnLength() == _cells.Count; } }

    /// <summary>Makes the path cost no action points.</summary>
    public void MakeFree()
    {
        _isFree = true;
        for (int i = 0; i < _costs.Count; i++)
        {
            _costs[i] = _costs[i].MakeFree();
        }
    }

    /// <summary>Appends a path that starts at this path's destination.</summary>
    public void AppendPath(UnitPath path)
    {
        for (int i = 1; i < path._cells.Count; i++)
        {
            _cells.Add(path._cells[i]);
        }
        _costs.AddRange(path._costs);
        _isFree = _isFree && path._isFree;
    }

    /// <summary>The cells the unit reaches this turn, starting with the cell it stands on.</summary>
    public List<Cell> GetNextTurnPath()
    {
        return _cells.GetRange(0, GetNextTurnLength());
    }

    /// <summary>The action point cost of entering each cell of the next turn path (0 for the first cell).</summary>
    public List<float> GetNextTurnCosts()
    {
        int length = GetNextTurnLength();
        List<float> costs = new List<float>(length);
        for (int i = 0; i < length; i++)
        {
            costs.Add(i == 0 ? 0f : _costs[i - 1].ActionPointCost);
        }
        return costs;
    }

    private int GetNextTurnLength()
    {
        if (_unit == null || !_unit.HasActionPoints)
        {
            return _cells.Count;
        }

        float available = _unit.ActionPoints.AvailablePoints;
        float spent = 0f;
        int length = 1;
        while (length < _cells.Count && length - 1 < _costs.Count)
        {
            spent += _costs[length - 1].ActionPointCost;
            if (Mathf.Ceil(spent) > available)
            {
                break;
            }
            length++;
        }
        return length;
    }
}
