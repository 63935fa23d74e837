using UnityEngine;

/// <summary>The maker's geometry helpers.</summary>
public static class RetroGeometryUtility
{
    // Barycentric weights (for a, b, c) of a point in the plane of the triangle abc.
    public static Vector3 BarycentricFromPoint(Vector2 point, Vector2 a, Vector2 b, Vector2 c)
    {
        Vector2 v0 = b - a;
        Vector2 v1 = c - a;
        Vector2 v2 = point - a;
        float denominator = v0.x * v1.y - v1.x * v0.y;
        if (Mathf.Approximately(denominator, 0f))
        {
            return new Vector3(-1f, -1f, -1f);
        }

        float v = (v2.x * v1.y - v1.x * v2.y) / denominator;
        float w = (v0.x * v2.y - v2.x * v0.y) / denominator;
        return new Vector3(1f - v - w, v, w);
    }
}
