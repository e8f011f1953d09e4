namespace OBTAVEL.ADS
{
    /// <summary>
    /// Banner places. The providers spell the same place in several ways (Google's Bottom_Left,
    /// the promoted-app banner's DnLeft); those share a value. Names that one switch lists side
    /// by side keep values of their own. 255 stands for "not loaded yet".
    /// </summary>
    public enum AdPosition
    {
        Undefined = 0,
        Hidden = 1,

        Top = 2,
        StickyTop = 3,
        TopCenter = 4,
        UpCenter = TopCenter,
        top_center = 5,

        TopLeft = 6,
        Top_Left = TopLeft,
        UpLeft = TopLeft,
        StickyTopLeft = 7,
        top_left = 8,

        TopRight = 9,
        Top_Right = TopRight,
        UpRight = TopRight,
        StickyTopRight = 10,

        Bottom = 11,
        BottomCenter = 12,
        DnCenter = BottomCenter,
        BottomAbsoluteCenter = 13,

        BottomLeft = 14,
        Bottom_Left = BottomLeft,
        DnLeft = BottomLeft,
        BottomAbsoluteLeft = 15,

        BottomRight = 16,
        Bottom_Right = BottomRight,
        DnRight = BottomRight,
        BottomAbsoluteRight = 17,

        Center = 18,
        CenterTop = 19,
        CenterBottom = 20,
        Left = 21,
        Right = 22,
        MiddleLeft = 23,
        MiddleRight = 24
    }
}
