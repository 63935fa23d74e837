using System.Collections;

/// <summary>Animates a unit taking damage.</summary>
public interface ITakeDamageAnimator
{
    IEnumerator PlayTakeDamageAnimation();
}
