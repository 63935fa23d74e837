using UnityEngine;

/// <summary>A vertex of a receiver's mesh as seen by a decal (in the decal's space).</summary>
public struct BBDecalVertex
{
    public Vector3 position;
    public Vector3 normal;
    public Vector2 uv;
    public Vector2 uv2;
    public Color colour;
    public Vector4 tangent;

    public BBDecalVertex(Vector3 position, Vector3 normal, Vector2 uv, Vector2 uv2, Color colour, Vector4 tangent)
    {
        this.position = position;
        this.normal = normal;
        this.uv = uv;
        this.uv2 = uv2;
        this.colour = colour;
        this.tangent = tangent;
    }

    public static BBDecalVertex Lerp(BBDecalVertex a, BBDecalVertex b, float t)
    {
        return new BBDecalVertex(
            Vector3.Lerp(a.position, b.position, t),
            Vector3.Lerp(a.normal, b.normal, t).normalized,
            Vector2.Lerp(a.uv, b.uv, t),
            Vector2.Lerp(a.uv2, b.uv2, t),
            Color.Lerp(a.colour, b.colour, t),
            a.tangent + (b.tangent - a.tangent) * t);
    }
}
