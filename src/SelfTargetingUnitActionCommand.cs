/*
 * Command that runs a unit action with no target. If the unit has no health or is still alive, it
 * tells the owning player the action was issued, signals the start to the unit, waits for the
 * action, and then signals the finish. Otherwise it does nothing.
 */
using System.Collections;


public class SelfTargetingUnitActionCommand : UnitActionCommand
{
    SelfTargetingUnitAction _unitAction;

    public SelfTargetingUnitActionCommand(SelfTargetingUnitAction selfTargetingUnitAction)
    {
        _unitAction = selfTargetingUnitAction;
    }

    public SelfTargetingUnitAction UnitAction
    {
        get { return _unitAction; }

    }

    public override Unit Unit
    {
        get
        {
            return _unitAction.Unit;
        }
    }

    public override bool IsValid()
    {
        return CheckObject(_unitAction);
    }

    public override IEnumerator ExecutionRoutine()
    {
        // HasHealth is tested first, so Health is read only on units that have one.
        if (_unitAction.Unit.HasHealth == false || _unitAction.Unit.Health.IsAlive == true)
        {
            _unitAction.Unit.Player.OnUnitActionCommandIssued(_unitAction);
            _unitAction.Unit.OnUnitActionExecutionStarted(_unitAction);

            yield return _unitAction.Execute();

            _unitAction.Unit.OnUnitActionExecutionFinished(_unitAction);
        }
    }
}
