/*
 * Restricts unloading to cells where the helicopter can land. GetTargetAtCell returns nothing when
 * adjacent unloading applies but no neighbour is landable. Otherwise it uses the base target.
 * CalculatePath builds an order to each landable neighbour and keeps the cheapest, falling back to
 * the target cell itself when same-cell unloading is allowed.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(HelicopterLanding))]
public class HelicopterUnloadUnitAction : UnloadUnitAction
{
	private HelicopterLanding _helicopterLanding;

	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);
		_helicopterLanding = GetComponent<HelicopterLanding>();
	}

	public override ITargetable GetTargetAtCell(Cell cell)
	{
		if (CanPerformFromAdjacentCells(cell))
		{
			List<Cell> neighbours = new List<Cell>();
			CellManager.Instance.GetNeighbours(cell, neighbours);

			neighbours.RemoveAll((Cell n) => { return !_helicopterLanding.CanLandOnCell(n); });

			if (neighbours.Count == 0)
				return null;
		}
		if (CanPerformFromSameCell(cell) && _helicopterLanding.CanLandOnCell(cell))
		{
			return base.GetTargetAtCell(cell);
		}

		return base.GetTargetAtCell(cell);
	}

	public override bool CalculatePath(ITargetable target)
	{
		// Structures, and targets that cannot be unloaded from adjacent cells, are ordered
		// straight to the target cell.
		if (!CanPerformFromAdjacentCells(target.GetCell()) || target is Structure)
		{
			_order = new UnitOrder(this, _unit.Cell, target.GetCell(), target, false, false);
			return _order.IsValid;
		}

		List<Cell> neighbours = new List<Cell>();
		
		CellManager.Instance.GetNeighbours(target.GetCell(), neighbours);

		neighbours.RemoveAll((Cell n) => { return !_helicopterLanding.CanLandOnCell(n); });

		List<UnitOrder> orderList = new List<UnitOrder>();

		for (int n = 0; n < neighbours.Count; ++n)
		{
			UnitOrder order = new UnitOrder(this, _unit.Cell, neighbours[n], target, false, false);
			if (order != null && order.IsValid)
				orderList.Add(order);
		}

		_order = null;

		// Keeps the lowest TotalTraversalCost, and because the comparison is strict, a tie keeps
		// the earlier neighbour.
		if (orderList.Count > 0)
		{
			float bestDistance = float.PositiveInfinity;
			for (int n = 0; n < orderList.Count; ++n)
			{
				if (orderList[n].TotalTraversalCost < bestDistance)
				{
					_order = orderList[n];
					bestDistance = orderList[n].TotalTraversalCost;
				}
			}

			return _order != null && _order.IsValid;
		}

		if (CanPerformFromSameCell(target.GetCell()))
		{
			_order = new UnitOrder(this, _unit.Cell, target.GetCell(), target, false, false);
			return _order.IsValid;
		}

		return false;
	}
}
