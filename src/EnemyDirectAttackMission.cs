/*
 * Queues one DirectCombatAction against the target and registers target and mission as primary on
 * the unit's EnemyUnitAI. On completion an assault starts.
 */
using UnityEngine;

public class EnemyDirectAttackMission : UnitMission
{
	public EnemyDirectAttackMission(Unit unit, ITargetable target) : base(unit)
	{
		AddCommand(new TargetableUnitActionCommand(unit.GetComponent<DirectCombatAction>(), target));

		(_unit.AI as EnemyUnitAI).SetPrimaryTarget(target);
		(_unit.AI as EnemyUnitAI).SetPrimaryMission(this);
	}

	protected override void OnCompletion()
	{
		(_unit.AI as EnemyUnitAI).StartAssault();
	}
}
