using System.Collections;

/// <summary>Animates a transport around loading and unloading a unit.</summary>
public interface IUnitTransportAnimator
{
    IEnumerator PlayPreLoadAnimation(Unit unit, ITargetable target);
    IEnumerator PlayPostLoadAnimation(Unit unit);
    IEnumerator PlayPreUnloadAnimation(Unit unit, ITargetable target);
    IEnumerator PlayPostUnloadAnimation(Unit unit);
}
