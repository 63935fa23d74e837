/*
 * Command that runs a unit action against a target. It is valid only while the target, the action
 * and the action's GameObject all pass CheckObject. When it runs, the unit must be alive; the
 * player and unit are notified as the action starts, and the command waits for the action to
 * finish.
 */
using System.Collections;

public class TargetableUnitActionCommand : UnitActionCommand
{
    TargetableUnitAction _unitAction;
    ITargetable _target;

    public TargetableUnitActionCommand(TargetableUnitAction targetableUnitAction, ITargetable target)
    {
        _unitAction = targetableUnitAction;
        _target = target;
    }

    public TargetableUnitAction UnitAction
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

    public ITargetable Target
    {
        get { return _target; }
    }

    public override bool IsValid()
    {
        return CheckObject(_target) && CheckObject(_unitAction) && CheckObject(_unitAction.gameObject);
    }

    public override IEnumerator ExecutionRoutine()
    {
        if (_unitAction.Unit.HasHealth == false || _unitAction.Unit.Health.IsAlive == true)
        {
            // A second liveness test, on the unit itself rather than its Health; both tests must
            // pass.
            if (_unitAction.Unit.IsAlive)
            {
                _unitAction.Unit.Player.OnUnitActionCommandIssued(_unitAction);
                _unitAction.Unit.OnUnitActionExecutionStarted(_unitAction);

                yield return _unitAction.Execute(_target);

                // The finish callback is sent only if the unit still has a cell after the action,
                // so a unit whose Cell became null during the action gets none.
                if (_unitAction.Unit.Cell != null)
                {
                    _unitAction.Unit.OnUnitActionExecutionFinished(_unitAction);
                }
            }
        }
    }

    public override string ToString()
    {
        // Combines both objects' own ToString output, e.g. "Action -> Target", for logs.
        return _unitAction + " -> " + _target;
    }

    bool CheckValidity()
    {
        return true;
    }
}
