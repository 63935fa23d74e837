using System.Collections;

/// <summary>Breaks down a unit (a vehicle out of supplies, for instance).</summary>
public class BreakDownCommand : UnitActionCommand
{
    Health _health;

    public BreakDownCommand(Health health)
    {
        _health = health;
    }

    public override Unit Unit
    {
        get { return _health.Unit; }
    }

    public override bool IsValid()
    {
        return CheckObject(_health);
    }

    public override IEnumerator ExecutionRoutine()
    {
        yield return _health.BreakDown();
    }
}
