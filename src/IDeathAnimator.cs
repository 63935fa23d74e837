using System.Collections;

/// <summary>Animates the death of a cell object.</summary>
public interface IDeathAnimator
{
    IEnumerator PlayDeathAnimation();
}
