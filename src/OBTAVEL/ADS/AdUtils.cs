using UnityEngine;

namespace OBTAVEL.ADS
{
    /// <summary>
    /// Drawing helpers for the editor's stand-in ads.
    /// </summary>
    public static class AdUtils
    {
        /// <summary>
        /// Draws a banner of the size at its place on the screen (GUI coordinates, from the top
        /// left), moved inwards by margin pixels, in the colour (grey by default) with the label.
        /// A smart banner takes the screen width; a hidden one is not drawn.
        /// </summary>
        public static void DrawBannerRectGUI(AdSize size, AdPosition position, float margin, Color color, string label)
        {
            if (size == null || position == AdPosition.Hidden)
                return;
            Rect rect = GetBannerRect(size, position, margin);
            Color previous = GUI.color;
            GUI.color = color == default(Color) ? new Color(0.5f, 0.5f, 0.5f, 0.8f) : color;
            GUI.Box(rect, label + size);
            GUI.color = previous;
        }

        /// <summary>
        /// The banner's size on the screen as the editor draws it, in pixels.
        /// </summary>
        public static Vector2 GetAdSizeForCurrentScreen(AdSize size)
        {
            return GetBannerRect(size, AdPosition.Center, 0).size;
        }

        static Rect GetBannerRect(AdSize size, AdPosition position, float margin)
        {
            float w = size.w < 0 ? Screen.width : size.w;
            float h = size.h < 0 ? 50 : size.h;
            float x, y;
            switch (position)
            {
                case AdPosition.TopLeft: case AdPosition.StickyTopLeft: case AdPosition.top_left:
                case AdPosition.BottomLeft: case AdPosition.BottomAbsoluteLeft: case AdPosition.Left: case AdPosition.MiddleLeft:
                    x = margin; break;
                case AdPosition.TopRight: case AdPosition.StickyTopRight:
                case AdPosition.BottomRight: case AdPosition.BottomAbsoluteRight: case AdPosition.Right: case AdPosition.MiddleRight:
                    x = Screen.width - w - margin; break;
                default:
                    x = (Screen.width - w) * 0.5f; break;
            }
            switch (position)
            {
                case AdPosition.Top: case AdPosition.StickyTop: case AdPosition.TopCenter: case AdPosition.top_center:
                case AdPosition.TopLeft: case AdPosition.StickyTopLeft: case AdPosition.top_left:
                case AdPosition.TopRight: case AdPosition.StickyTopRight:
                    y = margin; break;
                case AdPosition.Center: case AdPosition.CenterTop: case AdPosition.CenterBottom:
                case AdPosition.Left: case AdPosition.Right: case AdPosition.MiddleLeft: case AdPosition.MiddleRight:
                    y = (Screen.height - h) * 0.5f; break;
                default:
                    y = Screen.height - h - margin; break;
            }
            return new Rect(x, y, w, h);
        }
    }
}
