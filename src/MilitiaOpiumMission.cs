/*
 * Queues one build action on the target cell and registers the cell and the mission as primary on
 * the unit's EnemyUnitAI.
 */
using System.Collections.Generic;
using UnityEngine;

public class MilitiaOpiumMission : UnitMission
{
	public MilitiaOpiumMission(Unit unit, Cell targetCell) : base(unit)
	{
		var actions = new List<BuildCellObjectAction>();
		unit.GetComponents(actions);

		// The first BuildCellObjectAction whose prefab has an OpiumCrop is chosen, relying on
		// Unity's implicit object-to-bool conversion.
		var buildAction = actions.Find(s => s.Prefab.GetComponent<OpiumCrop>());
		AddCommand(new TargetableUnitActionCommand(buildAction, targetCell));

		(_unit.AI as EnemyUnitAI).SetPrimaryTarget(targetCell);
		(_unit.AI as EnemyUnitAI).SetPrimaryMission(this);
	}

	protected override void OnCompletion()
	{
	}
}
