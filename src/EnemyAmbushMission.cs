/*
 * Queues a move to the target cell followed by this unit's AmbushAction, and registers the cell
 * and the mission as primary on its EnemyUnitAI. On completion the AI is told to wait.
 */
using UnityEngine;

public class EnemyAmbushMission : UnitMission
{
	public EnemyAmbushMission(Unit unit, Cell targetCell) : base(unit)
	{
		AddCommand(new TargetableUnitActionCommand(unit.MoveAction, targetCell));
		AddCommand(new SelfTargetingUnitActionCommand(unit.GetComponent<AmbushAction>()));

		(_unit.AI as EnemyUnitAI).SetPrimaryTarget(targetCell);
		(_unit.AI as EnemyUnitAI).SetPrimaryMission(this);
	}

	protected override void OnCompletion()
	{
		(_unit.AI as EnemyUnitAI).Wait();
	}
}
