using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Smooths a polyline into a curve through the same points (a Catmull-Rom spline), for the car turns.
/// </summary>
public static class Curver
{
    /// <summary>
    /// Each segment between two points becomes `smoothness` segments; the curve starts at the first point and ends at the
    /// last. For example 5 points with smoothness 8 give 33 points.
    /// </summary>
    public static Vector3[] MakeSmoothCurve(Vector3[] points, float smoothness)
    {
        if (points == null || points.Length < 3 || smoothness < 1)
        {
            return points;
        }

        int steps = Mathf.Max(1, Mathf.RoundToInt(smoothness));
        List<Vector3> curve = new List<Vector3>();
        for (int i = 0; i < points.Length - 1; i++)
        {
            // The end points are repeated so the curve passes through them.
            Vector3 p0 = points[Mathf.Max(i - 1, 0)];
            Vector3 p1 = points[i];
            Vector3 p2 = points[i + 1];
            Vector3 p3 = points[Mathf.Min(i + 2, points.Length - 1)];
            for (int s = 0; s < steps; s++)
            {
                float t = (float)s / steps;
                curve.Add(CatmullRom(p0, p1, p2, p3, t));
            }
        }
        curve.Add(points[points.Length - 1]);
        return curve.ToArray();
    }

    static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }
}
