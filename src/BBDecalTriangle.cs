using UnityEngine;

/// <summary>A triangle of a receiver's mesh, with the renderer it came from.</summary>
public class BBDecalTriangle
{
    public readonly BBDecalVertex[] verts;
    public readonly MeshRenderer sourceRenderer;

    public BBDecalTriangle(BBDecalVertex a, BBDecalVertex b, BBDecalVertex c, MeshRenderer sourceRenderer)
    {
        verts = new[] { a, b, c };
        this.sourceRenderer = sourceRenderer;
    }
}
