/*
 * Base class for actions whose target may be away from the unit, so the unit may have to walk to
 * it first. The adjacency rule decides whether the unit may act from the target's own cell, from a
 * neighbouring cell, or from both. CalculatePath stores a UnitOrder in _order, and OnTargetClicked
 * and Order read that stored value, so CalculatePath must run before them. HighlightCells asks the
 * pathfinder for reachable cells using the MoveAction fetched in PreCellRegistration.
 */
using Retro.Collections;
using UnityEngine;

public abstract class PathedUnitAction : TargetableUnitAction
{
    [Tooltip("Affects whether or not this action can be performed on a target that is on the same cell as the unit, and whether it can be performed from a cell adjacent to the targeted cell.")]
    [SerializeField, ExposeIf("ShowButton")]
    protected AdjacencyRule _adjacencyRule = AdjacencyRule.None;

    protected MoveAction _moveAction;
    protected UnitOrder _order;

    public virtual bool CanPerformFromSameCell(Cell targetCell)
    {
		return BaseCanPerformFromSameCell;
	}

	public virtual bool CanPerformFromAdjacentCells(Cell targetCell)
	{
		return BaseCanPerformFromAdjacentCells;
	}

	/// <summary>
	/// None allows the same cell only, NeighbouringCellsOnly allows adjacent cells only, and
	/// SameCellOrNeighbouringCell allows both.
	/// </summary>
	public bool BaseCanPerformFromSameCell
	{
		get { return _adjacencyRule == AdjacencyRule.None || _adjacencyRule == AdjacencyRule.SameCellOrNeighbouringCell; }
	}

	public bool BaseCanPerformFromAdjacentCells
	{
		get { return _adjacencyRule == AdjacencyRule.NeighbouringCellsOnly || _adjacencyRule == AdjacencyRule.SameCellOrNeighbouringCell; }
	}

    public UnitOrder Order
    {
        get { return _order; }
    }

	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);
		// The result is null if the object has no MoveAction, and HighlightCells passes it to the
		// pathfinder as it is.
		_moveAction = GetComponent<MoveAction>();
	}

	public override bool CanBePerformedNow()
    {
        // This replaces the base action-point check: it only requires that the unit has no health
        // component or is not broken down.
        return !_unit.HasHealth || !_unit.Health.IsBrokenDown;
    }

	public virtual void DrawPath(Cell targetCell)
	{
		SingletonBehaviour<UIManager>.Instance.PathDrawer.AddPath(_order, SingletonBehaviour<InkPot>.Instance.CurrentPathColor);
	}

	public override void HighlightCells()
	{
		// Pooled list; it is released at the end of the method and must not be kept.
		var oneCostCells = ListPool<Cell>.Get();
		// The adjacency test is wrapped in a delegate, so subclass overrides of
		// CanPerformFromAdjacentCells shape which cells are reached.
		SingletonBehaviour<Pathfinder>.Instance.GetReachableCells(_moveAction, true, new AdjacencyTest(CanPerformFromAdjacentCells), oneCostCells, 0);

		// Highlight the start cell (which is considered a neighbour)
		if (GetTargetAtCell(_unit.Cell) != null)
		{
			SingletonBehaviour<GameCamera>.Instance.HighlightWorld.AddMarker(_unit.Cell, CellMarkerType.Target);
		}

		for (int i = 0; i < oneCostCells.Count; i++)
		{
			if (GetTargetAtCell(oneCostCells[i]) != null)
			{
				SingletonBehaviour<GameCamera>.Instance.HighlightWorld.AddMarker(oneCostCells[i], CellMarkerType.Target);
			}
		}

		ListPool<Cell>.Release(oneCostCells);
	}

    public virtual bool CalculatePath(ITargetable target)
    {
        // Builds the order from the unit's current cell to the target's cell; the result stays in
        // _order for later calls.
        _order = new UnitOrder(this, Unit.Cell, target.GetCell(), target);
        return _order.IsValid;
    }

	public override void OnTargetClicked(ITargetable target)
	{
        // The command runs at once only when the order covers a single cell and the unit either
        // has no action points or can pay the cost. A multi-cell order, or a single-cell order the
        // unit can't pay for, becomes a mission run by the unit's AI instead.
        if (_order.IsSingleCell && (_unit.HasActionPoints == false || _unit.ActionPoints.CanSpendPoints(_actionPointCost)))
        {
			SingletonBehaviour<CommandManager>.Instance.AddCommand(new TargetableUnitActionCommand(this, target), _unit.Player);
        }
        else
        {
			UnitMission mission = new UnitMission(_unit);
			mission.AddCommand(new TargetableUnitActionCommand(this, target));
			_unit.AI.StartMission(mission);
        }
	}

    /// <summary>
    /// Defaults to the per-target political cost; subclasses can override it to add more.
    /// </summary>
    public virtual int GetTotalPoliticalPointCost(ITargetable target)
    {
        return GetPoliticalPointsCost(target);
    }
}
