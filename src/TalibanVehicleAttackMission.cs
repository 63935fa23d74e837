/*
 * Moves the unit to an ambush cell, then attacks the target unit with its DirectCombatAction.
 * Target and mission are registered on the EnemyUnitAI, and an assault starts on completion.
 */
using UnityEngine;

public class TalibanVehicleAttackMission : UnitMission
{
	public TalibanVehicleAttackMission(Unit unit, Cell ambushCell, Unit targetUnit) : base(unit)
	{
		AddCommand(new TargetableUnitActionCommand(unit.MoveAction, ambushCell));
		AddCommand(new TargetableUnitActionCommand(unit.GetComponent<DirectCombatAction>(), targetUnit));

		(_unit.AI as EnemyUnitAI).SetPrimaryTarget(targetUnit);
		(_unit.AI as EnemyUnitAI).SetPrimaryMission(this);
	}

	protected override void OnCompletion()
	{
		(_unit.AI as EnemyUnitAI).StartAssault();
	}
}
