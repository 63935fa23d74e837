using UnityEngine;

/// <summary>Rect helpers.</summary>
public static class RectExtensions
{
    // Grows the rect by buffer: x to the left, y below, z to the right, w above.
    public static Rect Expanded(this Rect rect, Vector4 buffer)
    {
        return Rect.MinMaxRect(rect.xMin - buffer.x, rect.yMin - buffer.y, rect.xMax + buffer.z, rect.yMax + buffer.w);
    }

    // Position of the point in the rect, (0,0) at its min corner and (1,1) at its max, not clamped.
    public static Vector2 GetNormalizedPosition(this Rect rect, Vector2 point)
    {
        return new Vector2((point.x - rect.xMin) / rect.width, (point.y - rect.yMin) / rect.height);
    }
}
