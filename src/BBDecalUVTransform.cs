using UnityEngine;

/// <summary>Rotation (about the UV center), scale and offset applied to a decal's projected UVs.</summary>
[System.Serializable]
public class BBDecalUVTransform
{
    public Vector2 scale = Vector2.one;
    public Vector2 offset;
    public float rotation;

    public Vector2 TransformUV(Vector2 uv)
    {
        Vector2 centered = uv - new Vector2(0.5f, 0.5f);
        float radians = rotation * Mathf.Deg2Rad;
        float cos = Mathf.Cos(radians);
        float sin = Mathf.Sin(radians);
        Vector2 rotated = new Vector2(centered.x * cos - centered.y * sin, centered.x * sin + centered.y * cos);
        return Vector2.Scale(rotated, scale) + new Vector2(0.5f, 0.5f) + offset;
    }
}
