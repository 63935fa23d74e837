/*
 * Plays the death animation chosen in the inspector. Sink lowers the object 10 units and Scale
 * shrinks it to zero, both over three seconds with a cubic ease-out. Pop ends at once and leaves
 * the transform unchanged.
 */
using System.Collections;
using UnityEngine;

public class DissappearOnDeath : MonoBehaviour, IDeathAnimator
{
    public enum DissapearanceMode
    {
        Sink,
        Scale,
        Pop
    }

    public IEnumerator PlayDeathAnimation()
    {
        if (_dissapearanceMode != DissapearanceMode.Pop)
        {
            // Captured once, so the sink moves relative to where the object died rather than
            // adding to itself each frame.
            var startPosition = transform.position;
            Duration duration = new Duration(3);
            while (!duration.HasElapsed)
            {
                if (_dissapearanceMode == DissapearanceMode.Sink)
                {
                    transform.position = Vector3.Lerp(startPosition, startPosition + new Vector3(0, -10f, 0), Easing.Ease(duration.ProportionElapsed, EasingType.CubicOut));
                }

                if (_dissapearanceMode == DissapearanceMode.Scale)
                {
                    // Scales down from Vector3.one, not from the current scale, so an object with
                    // a non-unit scale jumps to 1 on the first frame.
                    transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, Easing.Ease(duration.ProportionElapsed, EasingType.CubicOut));
                }

                yield return null;
            }
        }
    }

    [SerializeField]
    DissapearanceMode _dissapearanceMode = DissapearanceMode.Sink;
}
