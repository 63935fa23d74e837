/*
 * Command that runs a player ability against a target and waits for it to finish; it is valid
 * while both the ability and the target pass CheckObject.
 */
using System.Collections;

public class UsePlayerAbilityCommand : Command
{
    PlayerAbility _ability;
    ITargetable _target;

    public UsePlayerAbilityCommand(PlayerAbility ability, ITargetable target)
    {
        _ability = ability;
        _target = target;
    }

    public override bool IsValid()
    {
        return CheckObject(_ability) && CheckObject(_target);
    }

    public override IEnumerator ExecutionRoutine()
    {
        yield return _ability.Execute(_target);
    }
}
