namespace FairyGUI
{
    /// <summary>
    /// Lists blend modes by name, ending with three custom entries.
    /// </summary>
    public enum BlendMode
    {
        Normal,
        None,
        Add,
        Multiply,
        Screen,
        Erase,
        Mask,
        Below,
        Off,
        Custom1,
        Custom2,
        Custom3
    }
}
