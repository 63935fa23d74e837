/*
 * Command that makes a unit leave its stance and waits for the unit's ExitStance routine. It is
 * valid while the unit passes CheckObject, which for a unit means while it is alive.
 */
using System.Collections;

public class ExitStanceCommand : UnitActionCommand
{
    Unit _unit;

    public ExitStanceCommand(Unit unit)
    {
        _unit = unit;
    }

    public override Unit Unit
    {
        get { return _unit; }
    }

    public override bool IsValid()
    {
        return CheckObject(_unit);
    }

    public override IEnumerator ExecutionRoutine()
    {
        yield return _unit.ExitStance();
    }
}
