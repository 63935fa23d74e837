using System.Collections.Generic;
using UnityEngine;

namespace Retro.Collections
{
    /// <summary>Helpers for poly lines given as arrays of points.</summary>
    public static class RetroPolyLineUtility
    {
        // Length of each segment (one fewer than the points); totalLength receives their sum.
        public static float[] Lengths(out float totalLength, Vector3[] points)
        {
            totalLength = 0f;
            float[] lengths = new float[Mathf.Max(0, points.Length - 1)];
            for (int i = 0; i < lengths.Length; i++)
            {
                lengths[i] = Vector3.Distance(points[i], points[i + 1]);
                totalLength += lengths[i];
            }

            return lengths;
        }

        // Smooths the line through the points with a Catmull-Rom spline, steps samples per segment.
        public static Vector3[] CatmullRomSpline(Vector3[] points, int steps, bool closed)
        {
            int count = points.Length;
            if (count < 2 || steps < 1)
            {
                return (Vector3[])points.Clone();
            }

            int segments = closed ? count : count - 1;
            List<Vector3> result = new List<Vector3>(segments * steps + 1);
            for (int s = 0; s < segments; s++)
            {
                Vector3 p0 = Point(points, s - 1, closed);
                Vector3 p1 = Point(points, s, closed);
                Vector3 p2 = Point(points, s + 1, closed);
                Vector3 p3 = Point(points, s + 2, closed);
                for (int k = 0; k < steps; k++)
                {
                    float t = (float)k / steps;
                    float t2 = t * t;
                    float t3 = t2 * t;
                    result.Add(0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3));
                }
            }

            result.Add(closed ? points[0] : points[count - 1]);
            return result.ToArray();
        }

        private static Vector3 Point(Vector3[] points, int index, bool closed)
        {
            int count = points.Length;
            return closed ? points[(index % count + count) % count] : points[Mathf.Clamp(index, 0, count - 1)];
        }
    }
}
