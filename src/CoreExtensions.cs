using UnityEngine;

/// <summary>
/// Copy-with-one-change helpers for vectors and colours, used as v.SetY(0) or v.AddToX(2); each returns a new value and
/// leaves the original as it is.
/// </summary>
public static class CoreExtensions
{
    public static Vector3 SetX(this Vector3 v, float x) { v.x = x; return v; }
    public static Vector3 SetY(this Vector3 v, float y) { v.y = y; return v; }
    public static Vector3 SetZ(this Vector3 v, float z) { v.z = z; return v; }
    public static Vector3 AddToX(this Vector3 v, float x) { v.x += x; return v; }
    public static Vector3 AddToY(this Vector3 v, float y) { v.y += y; return v; }
    public static Vector3 AddToZ(this Vector3 v, float z) { v.z += z; return v; }

    /// <summary>
    /// All three components set to the same value, e.g. Vector3.zero.Set(5) is (5, 5, 5).
    /// </summary>
    public static Vector3 Set(this Vector3 v, float all)
    {
        return new Vector3(all, all, all);
    }

    public static Vector2 SetX(this Vector2 v, float x) { v.x = x; return v; }
    public static Vector2 SetY(this Vector2 v, float y) { v.y = y; return v; }

    public static Color SetAlpha(this Color c, float alpha) { c.a = alpha; return c; }

    public static bool IsNullOrEmpty<T>(this T[] array)
    {
        return array == null || array.Length == 0;
    }
}
