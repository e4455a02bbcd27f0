// Stand-in for the host: TextMeshPro's TextAlignmentOptions (the engine's text package can't be had here).
namespace TMPro
{
    // Where text sits in its rect: a vertical bit (top 0x100, middle 0x200, bottom 0x400) with a horizontal one
    // (left 1, centre 2, right 4), as TextMeshPro numbers them.
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
    }
}
