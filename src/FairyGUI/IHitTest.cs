using UnityEngine;

namespace FairyGUI
{
    /// <summary>
    /// Declares hit-test modes and a contract for testing a point given in a container's local
    /// space.
    /// </summary>
    public enum HitTestMode
    {
        Default,
        Raycast
    }

    public interface IHitTest
    {
        void SetEnabled(bool value);
        bool HitTest(Container container, ref Vector2 localPoint);
    }
}
