using System.Collections;

/// <summary>Animates a unit entering and leaving its ambush stance.</summary>
public interface IAmbushAnimator
{
    IEnumerator PlayEnterAmbushStanceAnimation(bool immediate);
    IEnumerator PlayExitAmbushStanceAnimation(bool immediate);
}
