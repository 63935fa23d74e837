using UnityEngine;

/// <summary>Geometry helpers of the decals (computed in the XY plane of the decal).</summary>
public static class BBDecalFunctions
{
    /// <summary>The point of the segment from lineStart to lineEnd nearest to the point.</summary>
    public static Vector3 DistancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        Vector3 line = lineEnd - lineStart;
        float lengthSquared = line.sqrMagnitude;
        if (lengthSquared < BBDecalBase.epsilon)
        {
            return lineStart;
        }
        return lineStart + line * Mathf.Clamp01(Vector3.Dot(point - lineStart, line) / lengthSquared);
    }

    /// <summary>
    /// Finds (u, v) with point = bilinear(p00, p10, p01, p11, u, v). Returns how many solutions lie inside the quad
    /// (0 to 1 on both axes); the first is written to uv, the second to uv2.
    /// </summary>
    public static int InverseBilerp(Vector3 p00, Vector3 p10, Vector3 p01, Vector3 p11, Vector3 point, out Vector2 uv, out Vector2 uv2)
    {
        Vector2 e = p10 - p00;
        Vector2 f = p01 - p00;
        Vector2 g = p00 - p10 - p01 + p11;
        Vector2 h = point - p00;

        float k2 = Cross(g, f);
        float k1 = Cross(h, g) + Cross(e, f);
        float k0 = Cross(h, e);

        float v1, v2;
        int roots;
        if (Mathf.Abs(k2) < BBDecalBase.epsilon)
        {
            if (Mathf.Abs(k1) < BBDecalBase.epsilon)
            {
                uv = uv2 = Vector2.zero;
                return 0;
            }
            v1 = v2 = -k0 / k1;
            roots = 1;
        }
        else
        {
            float discriminant = k1 * k1 - 4f * k0 * k2;
            if (discriminant < 0f)
            {
                uv = uv2 = Vector2.zero;
                return 0;
            }
            discriminant = Mathf.Sqrt(discriminant);
            v1 = (-k1 - discriminant) / (2f * k2);
            v2 = (-k1 + discriminant) / (2f * k2);
            roots = 2;
        }

        int count = 0;
        uv = uv2 = Vector2.zero;
        for (int i = 0; i < roots; i++)
        {
            float v = i == 0 ? v1 : v2;
            Vector2 denominator = e + g * v;
            Vector2 numerator = h - f * v;
            float u = Mathf.Abs(denominator.x) > Mathf.Abs(denominator.y) ? numerator.x / denominator.x : numerator.y / denominator.y;
            if (u < -BBDecalBase.epsilon || u > 1f + BBDecalBase.epsilon || v < -BBDecalBase.epsilon || v > 1f + BBDecalBase.epsilon)
            {
                continue;
            }

            if (count == 0)
            {
                uv = new Vector2(u, v);
            }
            else
            {
                uv2 = new Vector2(u, v);
            }
            count++;
        }
        return count;
    }

    private static float Cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }
}
