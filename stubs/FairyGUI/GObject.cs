// Stand-in for the FairyGUI library: GObject, the base of every UI object (state only, nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public enum RelationType
    {
        Left_Left,
        Top_Top,
        Size
    }

    public class GObject : EventDispatcher
    {
        float _x, _y, _width, _height, _pivotX, _pivotY;
        bool _pivotAsAnchor;
        DisplayObject _displayObject;
        TimerCallback _fade;
        // Objects that follow this one, each with its relation; a disposed follower is dropped.
        List<KeyValuePair<GObject, RelationType>> _followers = new List<KeyValuePair<GObject, RelationType>>();

        public string name { get; set; } = "";
        public GComponent parent { get; internal set; }
        public string resourceURL { get; internal set; }
        public float alpha { get; set; } = 1;
        public bool visible { get; set; } = true;
        public bool touchable { get; set; } = true;
        public string text { get; set; }
        public string icon { get; set; }
        public Vector2 scale { get; set; } = Vector2.one;
        public float rotation { get; set; }
        internal bool isDisposed { get; private set; }

        public GComponent asCom => this as GComponent;
        public GImage asImage => this as GImage;
        public GGraph asGraph => this as GGraph;
        public EventListener onClick => GetListener("onClick");
        public EventListener onTouchBegin => GetListener("onTouchBegin");

        /// <summary>Its gameObject is made on first access (marked DontDestroyOnLoad) and destroyed by Dispose.</summary>
        public DisplayObject displayObject => _displayObject ?? (_displayObject = this is GComponent ? new Container(this) : new DisplayObject(this));

        public float x { get { return _x; } set { SetXY(value, _y); } }
        public float y { get { return _y; } set { SetXY(_x, value); } }
        public Vector2 xy { get { return new Vector2(_x, _y); } set { SetXY(value.x, value.y); } }
        public Vector2 position { get { return xy; } set { xy = value; } }
        public float width { get { return _width; } set { SetSize(value, _height); } }
        public float height { get { return _height; } set { SetSize(_width, value); } }
        public Vector2 size { get { return new Vector2(_width, _height); } set { SetSize(value.x, value.y); } }

        public void SetXY(float xv, float yv)
        {
            float dx = xv - _x, dy = yv - _y;
            _x = xv;
            _y = yv;
            Relate(dx, dy, 0, 0);
        }

        public void SetSize(float wv, float hv)
        {
            float dw = wv - _width, dh = hv - _height;
            _width = wv;
            _height = hv;
            Relate(0, 0, dw, dh);
        }

        void Relate(float dx, float dy, float dw, float dh)
        {
            _followers.RemoveAll(pair => pair.Key.isDisposed);
            foreach (var pair in _followers.ToArray())
            {
                GObject follower = pair.Key;
                if (pair.Value == RelationType.Left_Left && dx != 0)
                {
                    follower.x += dx;
                }
                else if (pair.Value == RelationType.Top_Top && dy != 0)
                {
                    follower.y += dy;
                }
                else if (pair.Value == RelationType.Size && (dw != 0 || dh != 0))
                {
                    follower.SetSize(follower.width + dw, follower.height + dh);
                }
            }
        }

        /// <summary>As anchor, xy is where the pivot point (fractions of the size) lies; else the pivot only centres rotation and scale.</summary>
        public void SetPivot(float xv, float yv, bool asAnchor = false)
        {
            _pivotX = xv;
            _pivotY = yv;
            _pivotAsAnchor = asAnchor;
        }

        public void AddRelation(GObject target, RelationType relationType)
        {
            var pair = new KeyValuePair<GObject, RelationType>(this, relationType);
            if (target != this && !target._followers.Contains(pair))
            {
                target._followers.Add(pair);
            }
        }

        // Offset of this object's top-left corner from the top of its parent chain.
        Vector2 GlobalOrigin()
        {
            Vector2 offset = Vector2.zero;
            for (GObject obj = this; obj != null; obj = obj.parent)
            {
                float anchor = obj._pivotAsAnchor ? 1 : 0;
                offset = offset + new Vector2(obj._x - anchor * obj._pivotX * obj._width, obj._y - anchor * obj._pivotY * obj._height);
            }
            return offset;
        }

        /// <summary>Offsets along the parent chains only; scale and rotation are ignored. A null targetSpace means the top of the chain.</summary>
        public Vector2 TransformPoint(Vector2 pt, GObject targetSpace)
        {
            return pt + GlobalOrigin() - (targetSpace == null ? Vector2.zero : targetSpace.GlobalOrigin());
        }

        public Rect TransformRect(Rect rect, GObject targetSpace)
        {
            Vector2 pos = TransformPoint(new Vector2(rect.x, rect.y), targetSpace);
            return new Rect(pos.x, pos.y, rect.width, rect.height);
        }

        /// <summary>Linear, a step each frame (through Timers); a new fade replaces the running one.</summary>
        public void TweenFade(float endAlpha, float duration)
        {
            float startAlpha = alpha;
            float elapsed = 0;
            TimerCallback step = null;
            step = param =>
            {
                elapsed += Time.deltaTime;
                float t = duration > 0 ? Math.Min(1f, elapsed / duration) : 1f;
                alpha = startAlpha + (endAlpha - startAlpha) * t;
                if (t >= 1 || isDisposed)
                {
                    Timers.inst.Remove(step);
                }
            };
            Timers.inst.Remove(_fade);
            _fade = step;
            Timers.inst.Add(0, 0, step);
        }

        public void RemoveFromParent()
        {
            if (parent != null)
            {
                parent.RemoveChild(this);
            }
        }

        /// <summary>Harmless a second time. Later calls on the object still work, it is just out of the tree.</summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            RemoveFromParent();
            DisposeChildren();
            RemoveEventListeners();
            _followers.Clear();
            if (_displayObject != null && _displayObject.created)
            {
                UnityEngine.Object.Destroy(_displayObject.gameObject);
            }
        }

        internal virtual void DisposeChildren() { }

        /// <summary>Calls the listeners of this object and then of each parent, the chain collected first.</summary>
        internal void Bubble(string type, InputEvent inputEvent)
        {
            var chain = new List<GObject>();
            for (GObject obj = this; obj != null; obj = obj.parent)
            {
                chain.Add(obj);
            }
            foreach (GObject obj in chain)
            {
                EventListener listener = obj.FindListener(type);
                if (listener != null)
                {
                    listener.CallWithInput(inputEvent);
                }
            }
        }
    }
}
