using UnityEngine;

namespace FairyGUI
{
    /// <summary>
    /// Declares interfaces for objects whose play state, frame or colour can be set.
    /// </summary>
    public interface IAnimationGear
    {
        bool playing { get; set; }
        int frame { get; set; }
    }

    public interface IColorGear
    {
        Color color { get; set; }
    }
}
