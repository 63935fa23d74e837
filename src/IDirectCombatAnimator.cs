using System.Collections;

/// <summary>Animates a unit's direct attack on a target.</summary>
public interface IDirectCombatAnimator
{
    IEnumerator PlayDirectAttackAnimation(ITargetable target, bool victory);
}
