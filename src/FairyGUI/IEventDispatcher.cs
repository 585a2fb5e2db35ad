namespace FairyGUI
{
    /// <summary>
    /// Declares the two callback shapes, one with no argument and one taking an event context, plus
    /// add, remove and dispatch operations keyed by an event type string.
    /// </summary>
    public delegate void EventCallback0();
    public delegate void EventCallback1(EventContext context);

    public interface IEventDispatcher
    {
        void AddEventListener(string strType, EventCallback0 callback);
        void AddEventListener(string strType, EventCallback1 callback);
        void RemoveEventListener(string strType, EventCallback0 callback);
        void RemoveEventListener(string strType, EventCallback1 callback);
        bool DispatchEvent(EventContext context);
    }
}
