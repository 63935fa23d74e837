using UnityEngine;

/// <summary>Draws a field with the given width in the inspector.</summary>
public class FieldWidthAttribute : PropertyAttribute
{
    public readonly float width;

    public FieldWidthAttribute(float width)
    {
        this.width = width;
    }
}
