using System.Collections;

/// <summary>Animates a unit sweeping for mines.</summary>
public interface IMineSweepAnimator
{
    IEnumerator PlayMineSweepAnimation();
}
