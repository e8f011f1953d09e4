using System;

namespace OBTAVEL.ADS
{
    /// <summary>
    /// Banner size in density-independent pixels. Sizes are equal when width and height are; the
    /// smart banner has neither (-1): it takes the screen width and the height the network picks.
    /// </summary>
    [Serializable]
    public class AdSize
    {
        public int w;
        public int h;

        public static readonly AdSize Standard_banner_320x50 = new AdSize(320, 50);
        public static readonly AdSize Native_banner_minimal_320x80 = new AdSize(320, 80);
        public static readonly AdSize Smart_banner = new AdSize(-1, -1);

        public AdSize(int w, int h)
        {
            this.w = w;
            this.h = h;
        }

        public override bool Equals(object obj)
        {
            AdSize other = obj as AdSize;
            return !ReferenceEquals(other, null) && other.w == w && other.h == h;
        }

        public override int GetHashCode()
        {
            return w * 10007 + h;
        }

        public static bool operator ==(AdSize a, AdSize b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(AdSize a, AdSize b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return w < 0 ? "(smart)" : "(" + w + "x" + h + ")";
        }

        /// <summary>
        /// Size in pixels at the screen's density (160 dpi is one pixel a dp); the smart banner
        /// takes the screen width and 50 dp.
        /// </summary>
        public UnityEngine.Vector2 ConvertToPixels()
        {
            float scale = UnityEngine.Screen.dpi / 160f;
            return new UnityEngine.Vector2(w < 0 ? UnityEngine.Screen.width : w * scale, (h < 0 ? 50 : h) * scale);
        }
    }
}
