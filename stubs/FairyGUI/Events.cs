// Stand-in for the FairyGUI library: event contexts, dispatchers and listeners.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
    public class InputEvent
    {
        public float x;
        public float y;
    }

    public class EventContext
    {
        public object sender;
        public string type;
        public object data;
        public InputEvent inputEvent;
    }

    public class EventDispatcher : IEventDispatcher
    {
        Dictionary<string, EventListener> _listeners = new Dictionary<string, EventListener>();

        internal void Register(EventListener listener)
        {
            _listeners[listener.type] = listener;
        }

        internal EventListener GetListener(string type)
        {
            return FindListener(type) ?? new EventListener(this, type);
        }

        internal EventListener FindListener(string type)
        {
            EventListener listener;
            _listeners.TryGetValue(type, out listener);
            return listener;
        }

        internal void RemoveEventListeners()
        {
            foreach (var listener in _listeners.Values)
            {
                listener.Clear();
            }
        }

        public void AddEventListener(string strType, EventCallback0 callback) { GetListener(strType).Add(callback); }
        public void AddEventListener(string strType, EventCallback1 callback) { GetListener(strType).Add(callback); }
        public void RemoveEventListener(string strType, EventCallback0 callback) { GetListener(strType).Remove(callback); }
        public void RemoveEventListener(string strType, EventCallback1 callback) { GetListener(strType).Remove(callback); }

        /// <summary>Calls the listeners of context.type; true when at least one callback ran.</summary>
        public bool DispatchEvent(EventContext context)
        {
            EventListener listener = FindListener(context.type);
            return listener != null && listener.Invoke(context);
        }
    }

    /// <summary>
    /// A callback is held once (adding it again does nothing). Callbacks run over a copy of the list; one
    /// removed by an earlier callback of the same call is skipped. An exception in a callback is printed as
    /// "[exception] ..." and the others still run, as Unity logs it.
    /// </summary>
    public class EventListener
    {
        List<Delegate> _callbacks = new List<Delegate>();

        public EventListener(EventDispatcher owner, string type)
        {
            this.owner = owner;
            this.type = type;
            owner.Register(this);
        }

        public EventDispatcher owner { get; private set; }
        public string type { get; private set; }

        public void Add(EventCallback0 callback) { AddDelegate(callback); }
        public void Add(EventCallback1 callback) { AddDelegate(callback); }
        public void Remove(EventCallback0 callback) { _callbacks.Remove(callback); }
        public void Remove(EventCallback1 callback) { _callbacks.Remove(callback); }
        public void Clear() { _callbacks.Clear(); }

        public void Call(object data)
        {
            Invoke(new EventContext { sender = owner, type = type, data = data });
        }

        internal void CallWithInput(InputEvent inputEvent)
        {
            Invoke(new EventContext { sender = owner, type = type, inputEvent = inputEvent });
        }

        internal bool Invoke(EventContext context)
        {
            bool called = false;
            foreach (Delegate callback in _callbacks.ToArray())
            {
                // A callback removed by an earlier one in the same call is skipped in this stub.
                // FairyGUI calls its callbacks as one multicast delegate, so such a callback still
                // runs there.
                if (!_callbacks.Contains(callback))
                {
                    continue;
                }
                called = true;
                Stage.Run(() =>
                {
                    if (callback is EventCallback0)
                    {
                        ((EventCallback0)callback)();
                    }
                    else
                    {
                        ((EventCallback1)callback)(context);
                    }
                });
            }
            return called;
        }

        void AddDelegate(Delegate callback)
        {
            if (callback != null && !_callbacks.Contains(callback))
            {
                _callbacks.Add(callback);
            }
        }
    }
}
