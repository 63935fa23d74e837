using UnityEngine;

/// <summary>The maker's maths helpers: unclamped lerps, weighted choices, projections onto segments, quantizing.</summary>
public static class RetroMath
{
    public static float Lerp(float from, float to, float t)
    {
        return from + (to - from) * t;
    }

    public static Vector3 Lerp(Vector3 from, Vector3 to, float t)
    {
        return from + (to - from) * t;
    }

    public static Color Lerp(Color from, Color to, float t)
    {
        return from + (to - from) * t;
    }

    public static float Power(float value, int exponent)
    {
        float result = 1f;
        for (int i = 0; i < exponent; i++)
        {
            result *= value;
        }

        return result;
    }

    // Picks an index with a probability proportional to its weight (weights need not sum to one).
    public static int WeightedRandomNumber(float[] weights)
    {
        float total = 0f;
        for (int i = 0; i < weights.Length; i++)
        {
            total += weights[i];
        }

        float pick = Random.value * total;
        int last = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] <= 0f)
            {
                continue;
            }

            if (pick < weights[i])
            {
                return i;
            }

            pick -= weights[i];
            last = i;
        }

        return last;
    }

    // Scales the weights to sum to one; returns the average weight before scaling.
    public static float NormalizeNumberWeights(ref float[] weights)
    {
        float total = 0f;
        for (int i = 0; i < weights.Length; i++)
        {
            total += weights[i];
        }

        if (total > 0f)
        {
            for (int i = 0; i < weights.Length; i++)
            {
                weights[i] /= total;
            }
        }

        return weights.Length > 0 ? total / weights.Length : 0f;
    }

    // Position (0..1) along the segment start-end of the point closest to the given point.
    public static float LinePointIntersectionAlphaClamped(Vector3 start, Vector3 end, Vector3 point)
    {
        Vector3 line = end - start;
        float lengthSquared = line.sqrMagnitude;
        if (lengthSquared <= 0f)
        {
            return 0f;
        }

        return Mathf.Clamp01(Vector3.Dot(point - start, line) / lengthSquared);
    }

    public static Vector3 LinePointIntersectionClamped(Vector3 start, Vector3 end, Vector3 point)
    {
        return Vector3.Lerp(start, end, LinePointIntersectionAlphaClamped(start, end, point));
    }

    public static float QuantizeRound(this float value, float step)
    {
        return Mathf.Round(value / step) * step;
    }

    public static Vector3 QuantizeRound(Vector3 vector, float step)
    {
        return new Vector3(Mathf.Round(vector.x / step) * step, Mathf.Round(vector.y / step) * step, Mathf.Round(vector.z / step) * step);
    }

    // Linear volume (0..1) to decibels, -80 dB being silence.
    public static float VolumeToDB(float volume)
    {
        return volume > 0.0001f ? Mathf.Max(-80f, 20f * Mathf.Log10(volume)) : -80f;
    }

    public static Vector3 GetPointFromBary(Vector3 a, Vector3 b, Vector3 c, Vector3 barycentric)
    {
        return a * barycentric.x + b * barycentric.y + c * barycentric.z;
    }
}
