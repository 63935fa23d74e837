/*
 * Sends a human player's unit back to its headquarters by handing its AI a move mission aimed at
 * the headquarters structure. PreCellRegistration caches the required MoveAction.
 * CanBePerformedNow checks the player type, whether the unit can move, whether a headquarters
 * exists and the cell the unit stands on.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MoveAction))]
public class MoveToHQAction : SelfTargetingUnitAction
{
    private MoveAction _moveAction;

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _moveAction = GetComponent<MoveAction>();
    }

    public override string GetTooltipText()
    {
        return ("Return to Head Quarters");
    } 

    public override bool CanBePerformedNow()
    {
        if (!(_unit.Player is A11HumanPlayer))
            return false;

        MoveAction moveAction = _unit.GetComponent<MoveAction>();
        if (moveAction == null || !moveAction.CanBePerformedNow() || (_unit.Player as A11HumanPlayer).Headquaters == null)
        {
            return false;
        }

        var cell = CellManager.Instance.GetCellAtPosition(_unit.transform.position);
        // Fails when the unit's position maps to no cell; otherwise it is allowed unless that
        // cell's structure is a Headquarters, so a unit already at its headquarters cannot use it.
        return cell != null && (!cell.HasStructure || !cell.Structure.HasComponent<Headquarters>());
    }

    protected override IEnumerator ExecutionRoutine()
    {
        var mission = new UnitMission(_unit);
        mission.AddCommand(new TargetableUnitActionCommand(_moveAction, (_unit.Player as A11HumanPlayer).Headquaters.Structure));
        // The AI mission carries out the move; this routine yields one frame and does not wait for
        // the unit to arrive.
        _unit.AI.StartMission(mission);
        yield return null;
    }
}
