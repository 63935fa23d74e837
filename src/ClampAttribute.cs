using UnityEngine;

/// <summary>Keeps a number field between min and max (read by SettingsControl too).</summary>
public class ClampAttribute : PropertyAttribute
{
    public readonly float min;
    public readonly float max;

    public ClampAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
