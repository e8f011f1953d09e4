using UnityEngine;

/// <summary>
/// Smooths the control points of a car turn into a Bézier curve from the first point to the last.
/// </summary>
public static class Curver
{
    /// <summary>
    /// The points steer the curve, which starts at the first and ends at the last, and is sampled at points ×
    /// `smoothness` steps. For example 5 points with smoothness 8 give 41 points. Where the points run one way
    /// along an axis, so does the curve: it never goes back behind its start.
    /// </summary>
    public static Vector3[] MakeSmoothCurve(Vector3[] points, float smoothness)
    {
        if (points == null || points.Length < 3 || smoothness < 1)
        {
            return points;
        }

        int steps = points.Length * Mathf.RoundToInt(smoothness);
        Vector3[] curve = new Vector3[steps + 1];
        Vector3[] work = new Vector3[points.Length];
        for (int s = 0; s <= steps; s++)
        {
            // De Casteljau: the points are blended pairwise until one is left.
            float t = (float)s / steps;
            points.CopyTo(work, 0);
            for (int level = points.Length - 1; level > 0; level--)
            {
                for (int i = 0; i < level; i++)
                {
                    work[i] = work[i] + (work[i + 1] - work[i]) * t;
                }
            }
            curve[s] = work[0];
        }
        return curve;
    }
}
