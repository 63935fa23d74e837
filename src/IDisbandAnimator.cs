using System.Collections;

/// <summary>Animates a unit disbanding.</summary>
public interface IDisbandAnimator
{
    IEnumerator PlayDisbandAnimation();
}
