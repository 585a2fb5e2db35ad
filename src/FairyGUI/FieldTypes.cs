namespace FairyGUI
{
    /// <summary>
    /// Declares small option enums for text alignment, auto-sizing, button behaviour, child draw
    /// order, fill methods and fill types, screen fitting and flipping. Each is a plain set of
    /// named values with default numbering from zero, so reordering members changes their stored
    /// integers.
    /// </summary>
    public enum AlignType
    {
        Left,
        Center,
        Right
    }

    public enum AutoSizeType
    {
        None,
        Both,
        Height,
        Shrink
    }

    public enum ButtonMode
    {
        Common,
        Check,
        Radio
    }

    public enum ChildrenRenderOrder
    {
        Ascent,
        Descent,
        Arch
    }

    public enum FillMethod
    {
        None,
        Horizontal,
        Vertical,
        Radial90,
        Radial180,
        Radial360
    }

    public enum FillType
    {
        None,
        Scale,
        ScaleMatchHeight,
        ScaleMatchWidth,
        ScaleFree
    }

    public enum FitScreen
    {
        None,
        FitSize,
        FitWidthAndSetMiddle,
        FitHeightAndSetCenter
    }

    public enum FlipType
    {
        None,
        Horizontal,
        Vertical,
        Both
    }
}
