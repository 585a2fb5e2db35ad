// Stand-in for the FairyGUI library: components and the other UI object kinds, GRoot, controllers and transitions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public delegate void PlayCompleteCallback();

    public class GComponent : GObject
    {
        List<GObject> _children = new List<GObject>();
        internal List<Transition> transitions = new List<Transition>();

        public List<Controller> Controllers { get; } = new List<Controller>();
        public int numChildren => _children.Count;

        public GObject GetChild(string childName) { return _children.Find(child => child.name == childName); }
        public GObject GetChildAt(int index) { return _children[index]; }
        public GObject[] GetChildren() { return _children.ToArray(); }
        public Controller GetController(string controllerName) { return Controllers.Find(c => c.name == controllerName); }
        public Transition GetTransition(string transitionName) { return transitions.Find(t => t.name == transitionName); }

        public GObject AddChild(GObject child)
        {
            return AddChildAt(child, child.parent == this ? _children.Count - 1 : _children.Count);
        }

        /// <summary>Takes the child from its old parent; on this same parent it moves it to index.</summary>
        public GObject AddChildAt(GObject child, int index)
        {
            if (index < 0 || index > (child.parent == this ? _children.Count - 1 : _children.Count))
            {
                throw new ArgumentOutOfRangeException("index", "Invalid child index " + index);
            }
            child.RemoveFromParent();
            _children.Insert(index, child);
            child.parent = this;
            return child;
        }

        public GObject RemoveChild(GObject child, bool dispose = false)
        {
            int index = _children.IndexOf(child);
            return index >= 0 ? RemoveChildAt(index, dispose) : child;
        }

        public GObject RemoveChildAt(int index, bool dispose = false)
        {
            GObject child = _children[index];
            _children.RemoveAt(index);
            child.parent = null;
            if (dispose)
            {
                child.Dispose();
            }
            return child;
        }

        /// <summary>An end below 0 or past the last child means the last child.</summary>
        public void RemoveChildren(int beginIndex, int endIndex, bool dispose)
        {
            if (endIndex < 0 || endIndex >= _children.Count)
            {
                endIndex = _children.Count - 1;
            }
            for (int i = beginIndex; i <= endIndex; i++)
            {
                RemoveChildAt(beginIndex, dispose);
            }
        }

        internal override void DisposeChildren()
        {
            foreach (GObject child in _children.ToArray())
            {
                child.Dispose();
            }
        }
    }

    /// <summary>A click on a button plays UIConfig.buttonSound (see Stage.TouchUp).</summary>
    public class GButton : GComponent { }

    public class GImage : GObject { }

    public class GGraph : GObject
    {
        public Color color { get; set; }
    }

    public class GTextField : GObject { }

    /// <summary>Its text is what the player types.</summary>
    public class GTextInput : GTextField { }

    /// <summary>Shows the item its icon URL names.</summary>
    public class GLoader : GObject { }

    public class GRoot : GComponent
    {
        internal static GRoot _inst;

        internal GRoot() { name = "GRoot"; }

        public static GRoot inst { get { Stage.Ensure(); return _inst; } }

        /// <summary>
        /// This stub only sets the root's size to the design resolution. FairyGUI instead works out
        /// a scale factor from the screen size and sizes the root to fit the screen.
        /// </summary>
        public void SetContentScaleFactor(int designResolutionX, int designResolutionY) { SetSize(designResolutionX, designResolutionY); }
        public void EnableSound() { Stage.inst.EnableSound(); }
        public void DisableSound() { Stage.inst.DisableSound(); }
        public void PlayOneShotSound(AudioClip clip) { Stage.inst.PlayOneShotSound(clip); }
    }

    public class Controller
    {
        int _selectedIndex;

        internal Controller(string name, int pageCount)
        {
            this.name = name;
            this.pageCount = pageCount;
        }

        public string name { get; private set; }
        public int pageCount { get; private set; }

        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value < 0 || value >= pageCount)
                {
                    throw new ArgumentOutOfRangeException("value", "Invalid selected index " + value);
                }
                _selectedIndex = value;
            }
        }

        public void SetSelectedIndex(int value) { selectedIndex = value; }
    }

    /// <summary>Calls back once duration seconds of frames have passed, unless its component is disposed by then.</summary>
    public class Transition
    {
        GComponent _owner;
        PlayCompleteCallback _onComplete;

        internal Transition(GComponent owner, string name, float duration)
        {
            _owner = owner;
            this.name = name;
            this.duration = duration;
        }

        public string name { get; private set; }
        public float duration { get; private set; }

        public void Play(PlayCompleteCallback onComplete)
        {
            // This stub only arms a one-shot timer of duration seconds and changes nothing on the
            // component, whereas FairyGUI's Transition animates its items over that time.
            _onComplete = onComplete;
            Timers.inst.Add(duration, 1, OnEnd);
        }

        void OnEnd(object param)
        {
            PlayCompleteCallback callback = _onComplete;
            _onComplete = null;
            if (callback != null && !_owner.isDisposed)
            {
                callback();
            }
        }
    }
}
