using UnityEngine;

/// <summary>Small maths helpers.</summary>
public static class MathUtils
{
    public static float RoundToNearest(float value, float step)
    {
        return Mathf.Round(value / step) * step;
    }

    // Shortest signed angle in degrees (-180..180] turning from one angle to the other.
    public static float AngleDistanceSigned(float from, float to)
    {
        float delta = Mathf.Repeat(to - from, 360f);
        return delta > 180f ? delta - 360f : delta;
    }
}
