using System.Collections;

/// <summary>Animates a unit breaking down and being repaired.</summary>
public interface IBreakdownAnimator
{
    IEnumerator PlayBreakdownAnimation();
    IEnumerator PlayRepairAnimation();
}
