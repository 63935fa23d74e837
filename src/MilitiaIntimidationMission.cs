/*
 * Chooses a cell the unit can occupy, 2 to 4 steps from the village's structure and closest to the
 * unit. It then queues a move there followed by an IntimidateAction on the structure. If no such
 * cell exists, it logs a message and queues nothing, and no AI targets are set.
 */
using UnityEngine;
using System.Collections.Generic;

public class MilitiaIntimidationMission : UnitMission
{
	private Village _targetVillage;

	public MilitiaIntimidationMission(Unit unit, Village targetVillage) : base(unit)
	{
		_targetVillage = targetVillage;
		// The unit's world position is converted to a hex coordinate so that distances can be
		// measured against the cells.
		HexCoordinate pos = HexCoordinate.FromCartesian(_unit.transform.position);
		Cell closestCell = null;
		List<Cell> ring = new List<Cell>();
		int dist = int.MaxValue;
		// Rings are searched from distance 2 outward, and the first ring with any usable cell
		// wins. A ring-2 cell 6 steps from the unit beats a ring-3 cell 1 step away.
		for (int i = 2; i < 5; i++)
		{
			SingletonBehaviour<CellManager>.Instance.GetCellsAtDistance(ring, _targetVillage.Structure.Cell, i);
			foreach (Cell cell in ring)
			{
				if (!unit.MoveAction.CanOccupyCell(cell, false))
					continue;
				int distance = cell.Coordinate.DistanceTo(pos);
				if (distance < dist)
				{
					closestCell = cell;
					dist = distance;
				}
			}
			if (closestCell != null)
				break;
		}
		if (closestCell == null)
		{
			Debug.Log("NO CELL");
			return;
		}

		AddCommand(new TargetableUnitActionCommand(unit.GetComponent<MoveAction>(), closestCell));
		AddCommand(new TargetableUnitActionCommand(unit.GetComponent<IntimidateAction>(), targetVillage.Structure));

		(_unit.AI as EnemyUnitAI).SetPrimaryTarget(targetVillage.Structure);
		(_unit.AI as EnemyUnitAI).SetPrimaryMission(this);
	}

	public Village TargetVillage
	{
		get { return _targetVillage; }
	}

	protected override void OnCompletion()
	{
	}
}
