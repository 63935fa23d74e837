using System.Collections;

/// <summary>Animates a helicopter landing and taking off.</summary>
public interface IHelicopterAnimator
{
    IEnumerator LandAnimation(bool changeOccupancy);
    IEnumerator TakeoffAnimation();
}
