namespace FairyGUI
{
    /// <summary>
    /// Contract for a filter bound to a target display object, with update and dispose hooks.
    /// </summary>
    public interface IFilter
    {
        DisplayObject target { get; set; }

        void Update();
        void Dispose();
    }
}
