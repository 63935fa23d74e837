/*
 * Command that applies a hit of a given amount from a source to a Health component and waits for
 * TakeHit to finish. Its Unit is the one that owns that Health, and the command is valid only
 * while the Health passes CheckObject.
 */
using System.Collections;

public class DamageCommand : UnitActionCommand
{
    Health _health;
    int _amount;
    CellObject _source;

    public DamageCommand(Health health, int amount, CellObject source)
    {
        _health = health;
        _amount = amount;
        _source = source;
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
        yield return _health.TakeHit(_amount, _source);
    }
}
