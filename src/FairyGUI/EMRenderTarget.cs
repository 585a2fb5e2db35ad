namespace FairyGUI
{
    /// <summary>
    /// Contract for objects that expose a sorting order and update and reload hooks.
    /// </summary>
    public interface EMRenderTarget
    {
        int EM_sortingOrder { get; }

        void EM_BeforeUpdate();
        void EM_Update(UpdateContext context);
        void EM_Reload();
    }
}
