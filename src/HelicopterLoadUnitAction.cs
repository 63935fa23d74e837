/*
 * Limits a load-unit action so that a helicopter only loads from cells where it can land. The
 * same-cell and adjacent-cell checks add landing tests on top of the base rules, and adjacent
 * loading is refused for structures that have a garrison. Highlighting, target lookup and path
 * calculation all reuse these checks. CalculatePath stores in _order the cheapest valid order to a
 * landable cell next to the target. _helicopterLanding is cached in PreCellRegistration, so that
 * call must come before the other methods.
 */
using UnityEngine;
using System.Collections.Generic;
using Retro.Collections;

[RequireComponent(typeof(HelicopterLanding))]
public class HelicopterLoadUnitAction : LoadUnitAction
{
	/// <summary>
	/// Set in PreCellRegistration and null until then.
	/// </summary>
	private HelicopterLanding _helicopterLanding;

	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);
		_helicopterLanding = GetComponent<HelicopterLanding>();
	}

	public override bool CanPerformFromSameCell(Cell targetCell)
	{
		return base.CanPerformFromSameCell(targetCell) && _helicopterLanding.CanLandOnCell(targetCell);
	}
	public override bool CanPerformFromAdjacentCells(Cell targetCell)
	{
		List<Cell> neighbours = new List<Cell>();
        CellManager.Instance.GetNeighbours(targetCell, neighbours);

		// Garrisoned structures are refused here, so GetTargetAtCell returns them first through
		// GetTargetableGarrison, and CalculatePath sends Structure targets straight to their own
		// cell.
		if(targetCell.HasStructure && targetCell.Structure.HasGarrison) { return false; }

		for (int n = 0; n < neighbours.Count; ++n)
		{
			// At least one neighbour must let the helicopter both land and stop; the base check
			// looks only at the target, so it gives the same answer for every neighbour.
			if(CanLandOnCell(neighbours[n]) && base.CanPerformFromAdjacentCells(targetCell))
			{
				return true;
			}
		}

		return false;
	}

	public override void HighlightCells()
	{
		List<Cell> reachable = ListPool<Cell>.Get();
		// Reachable cells are filtered by CanPerformFromAdjacentCells; the pooled list goes back
		// to the pool at the end.
		Pathfinder.Instance.GetReachableCells(_moveAction, true, CanPerformFromAdjacentCells, reachable);

		if(GetTargetAtCell(_unit.Cell) != null)
        {
            GameCamera.Instance.HighlightWorld.AddMarker(_unit.Cell, CellMarkerType.Target);
		}

		List<Cell> neighbours = new List<Cell>();

		for (int i = 0; i < reachable.Count; ++i)
		{
			CellManager.Instance.GetNeighbours(reachable[i], neighbours);
			if (GetTargetAtCell(reachable[i]) != null)
			{
				// Marks the cell when any neighbour allows landing or the cell itself does; stop
				// rules are not checked here.
				if(!neighbours.TrueForAll((n) => { return !_helicopterLanding.CanLandOnCell(n); }) || _helicopterLanding.CanLandOnCell(reachable[i]))
				{
                    GameCamera.Instance.HighlightWorld.AddMarker(reachable[i], CellMarkerType.Target);
				}
			}
		}

		ListPool<Cell>.Release(reachable);
	}
	public override ITargetable GetTargetAtCell(Cell targetCell)
	{
		// A targetable garrison is returned before any landing test runs.
		Structure associatedStructure = GetTargetableGarrison(targetCell);
		if (associatedStructure != null)
			return associatedStructure;

		if(CanPerformFromAdjacentCells(targetCell))
        {
            bool canLandOnLoadCell = false;

            Cell[] neighbours = CellManager.Instance.GetNeighbours(targetCell);
            for (int n = 0; n < neighbours.Length; ++n)
            {
                if(_helicopterLanding.CanLandOnCell(neighbours[n]))
                {
                    canLandOnLoadCell = true;
                    break;
                }
            }

            if(!canLandOnLoadCell)
            {
                return null;
            }
        }

        return base.GetTargetAtCell(targetCell);
	}
	private bool CanLandOnCell(Cell cell)
	{
		return _helicopterLanding.CanLandOnCell(cell) && _unit.MoveAction.CanStopOnCell(cell);
	}

	/// <summary>
	/// Returns true only when _order ends up valid; otherwise _order may be null or an invalid
	/// order.
	/// </summary>
	public override bool CalculatePath(ITargetable target)
	{
		List<Cell> neighbours = new List<Cell>();
		CellManager.Instance.GetNeighbours(target.GetCell(), neighbours);

        if (!CanPerformFromAdjacentCells(target.GetCell()))
        {
			if (target is Structure)
			{
				_order = new UnitOrder(this, _unit.Cell, target.GetCell(), target, false, false);
				return _order.IsValid;
			}
			
            return false;
        }

		List<UnitOrder> validOrders = new List<UnitOrder>();

		for (int n = 0; n < neighbours.Count; ++n)
		{
			if(CanLandOnCell(neighbours[n]))
			{
				UnitOrder order = new UnitOrder(this, _unit.Cell, neighbours[n], target, false, false);
				if (order.IsValid)
				{
					validOrders.Add(order);
				}
			}
		}

		_order = null;

		float bestDistance = float.PositiveInfinity;
		for (int n = 0; n < validOrders.Count; ++n)
		{
			// Strict less-than keeps the first of equal costs, so costs 5, 3, 3 select the second
			// order.
			if (validOrders[n].TotalTraversalCost < bestDistance)
			{
				_order = validOrders[n];
				bestDistance = validOrders[n].TotalTraversalCost;
			}
		}

		return _order != null && _order.IsValid;
	}
}
