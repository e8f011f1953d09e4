using UnityEngine;
using UnityEngine.UI;
using OBTAVEL;

namespace OBTAVEL
{
    public static class RectTransformUtils
    {
        /// <summary>
        /// Moves the pivot to the centre and keeps the rect in place. With pivot (0,0), size 100×50
        /// and scale 1, the delta is (0.5,0.5), so anchoredPosition gains (50,25).
        /// </summary>
        public static void CenterPivot(this RectTransform rt)
        {
            // Save original pivot
            Vector2 originalPivot = rt.pivot;

            // Calculate what the new pivot point should be
            Vector2 newPivot = Vector2.one * 0.5f;

            // Set the new pivot
            rt.pivot = newPivot;

            // As we are just moving the pivot, the position needs to move too.
            // We calculate the distance between the old and new pivot
            // We multiply this by the size and scale to work
            // with local space coords
            Vector2 deltaPosition = (newPivot - originalPivot);
            rt.anchoredPosition += MultiplyV2(deltaPosition, rt.sizeDelta, rt.localScale);
        }
        /// <summary>
        /// Component-wise product. Null or no items give (1,1).
        /// </summary>
        public static Vector2 MultiplyV2(params Vector2[] items)
        {
            Vector2 result = Vector2.one;
            if (items == null) return result;

            for (int i = 0; i < items.Length; i++)
            {
                result.x *= items[i].x;
                result.y *= items[i].y;
            }

            return result;
        }
    }
}
