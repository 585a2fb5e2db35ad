// Stand-in for the FairyGUI library: the stage (frame driver, sound, the finger), timers, config, display objects, long press.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public class UpdateContext
    {
    }

    public class DisplayObject
    {
        GObject _owner;
        GameObject _gameObject;

        internal DisplayObject(GObject owner) { _owner = owner; }

        internal bool created => _gameObject != null;

        public GameObject gameObject
        {
            get
            {
                if (_gameObject == null)
                {
                    _gameObject = new GameObject(_owner.name);
                    UnityEngine.Object.DontDestroyOnLoad(_gameObject);
                    if (_owner.isDisposed)
                    {
                        UnityEngine.Object.Destroy(_gameObject);
                    }
                }
                return _gameObject;
            }
        }
    }

    public class Container : DisplayObject
    {
        internal Container(GObject owner) : base(owner) { }
    }

    public static class UIConfig
    {
        public static string defaultFont = "";
        public static AudioClip buttonSound;
        public static int touchDragSensitivity = 10;
    }

    public delegate void TimerCallback(object param);

    /// <summary>
    /// Advanced by the stage each frame; also drives fades, transitions and long presses. A callback is keyed by the
    /// delegate: adding it again restarts it with the new settings.
    /// </summary>
    public class Timers
    {
        class Item
        {
            public TimerCallback callback;
            public float interval, elapsed;
            public int repeat, count;
        }

        internal static Timers _inst;
        List<Item> _items = new List<Item>();

        public static Timers inst { get { Stage.Ensure(); return _inst; } }

        /// <summary>repeat 0 = forever; interval 0 = every frame. Fires at most once a frame.</summary>
        public void Add(float interval, int repeat, TimerCallback callback)
        {
            Remove(callback);
            _items.Add(new Item { callback = callback, interval = interval, repeat = repeat });
        }

        public void Remove(TimerCallback callback) { _items.RemoveAll(i => i.callback == callback); }
        public bool Exists(TimerCallback callback) { return _items.Exists(i => i.callback == callback); }

        internal void Update(float dt)
        {
            foreach (Item item in _items.ToArray())
            {
                if (!_items.Contains(item) || (item.elapsed += dt) < item.interval)
                {
                    continue;
                }
                item.elapsed -= item.interval;
                if (item.repeat > 0 && ++item.count >= item.repeat)
                {
                    _items.Remove(item);
                }
                Stage.Run(() => item.callback(null));
            }
        }
    }

    /// <summary>
    /// Made on first access with GRoot.inst and Timers.inst, on a GameObject "Stage" (DontDestroyOnLoad) whose behaviour
    /// advances the timers; when that object is destroyed (Engine.Quit) the statics are cleared, so the next access starts afresh.
    /// </summary>
    public class Stage : EventDispatcher
    {
        static Stage _inst;
        AudioSource _audioSource;
        GObject _touchTarget;
        Vector2 _touchPoint;

        Stage() { }

        public static Stage inst { get { Ensure(); return _inst; } }
        // The stage if one exists, without making one (clean-up code can run while Engine.Quit destroys the old one).
        internal static Stage current => _inst;
        public static bool touchScreen => Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;

        public int touchCount { get; private set; }
        public bool soundEnabled { get; private set; } = true;
        public EventListener onTouchMove => GetListener("onTouchMove");
        public EventListener onTouchEnd => GetListener("onTouchEnd");

        internal static void Ensure()
        {
            if (_inst != null)
            {
                return;
            }
            _inst = new Stage();
            Timers._inst = new Timers();
            GRoot._inst = new GRoot();
            var gameObject = new GameObject("Stage");
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            _inst._audioSource = gameObject.AddComponent<AudioSource>();
            gameObject.AddComponent<StageUpdater>().stage = _inst;
        }

        internal static void Reset()
        {
            _inst = null;
            GRoot._inst = null;
            Timers._inst = null;
            UIPackage.Reset();
            UIConfig.defaultFont = "";
            UIConfig.buttonSound = null;
            UIConfig.touchDragSensitivity = 10;
            LongPressGesture.TRIGGER = 1.5f;
            LongPressGesture.INTERVAL = 1f;
        }

        /// <summary>Runs a script callback; an exception is printed as Unity logs it and the frame goes on.</summary>
        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("[exception] " + e.ToString());
            }
        }

        public void EnableSound() { soundEnabled = true; }
        public void DisableSound() { soundEnabled = false; }

        public void PlayOneShotSound(AudioClip clip)
        {
            if (soundEnabled && clip != null)
            {
                _audioSource.PlayOneShot(clip);
            }
        }

        InputEvent MakeInputEvent() => new InputEvent { x = _touchPoint.x, y = _touchPoint.y };

        /// <summary>The finger goes down on target at point (GRoot space): onTouchBegin bubbles from target.</summary>
        public void TouchDown(GObject target, Vector2 point)
        {
            touchCount = 1;
            _touchTarget = target;
            _touchPoint = point;
            target.Bubble("onTouchBegin", MakeInputEvent());
        }

        public void TouchMove(Vector2 point)
        {
            _touchPoint = point;
            onTouchMove.CallWithInput(MakeInputEvent());
        }

        /// <summary>
        /// The finger lifts: onTouchEnd on the stage; then, when the last point lies in the target's rect and the target
        /// is not disposed, the nearest button plays UIConfig.buttonSound and onClick bubbles from the target.
        /// </summary>
        public void TouchUp()
        {
            if (touchCount == 0)
            {
                return;
            }
            touchCount = 0;
            GObject target = _touchTarget;
            _touchTarget = null;
            onTouchEnd.CallWithInput(MakeInputEvent());
            Vector2 p = target.isDisposed ? new Vector2(-1, -1) : _touchPoint - target.TransformPoint(Vector2.zero, GRoot.inst);
            if (p.x < 0 || p.y < 0 || p.x > target.width || p.y > target.height)
            {
                return;
            }
            GObject button = target;
            while (button != null && !(button is GButton))
            {
                button = button.parent;
            }
            if (button != null)
            {
                PlayOneShotSound(UIConfig.buttonSound);
            }
            target.Bubble("onClick", MakeInputEvent());
        }
    }

    class StageUpdater : MonoBehaviour
    {
        internal Stage stage;

        void Update()
        {
            if (stage == Stage.current)
            {
                Timers._inst.Update(Time.deltaTime);
            }
        }

        void OnDestroy()
        {
            if (stage == Stage.current)
            {
                Stage.Reset();
            }
        }
    }

    /// <summary>TRIGGER and INTERVAL are read when a gesture is made.</summary>
    public class LongPressGesture : EventDispatcher
    {
        public static float TRIGGER = 1.5f;
        public static float INTERVAL = 1f;

        GObject _host;
        float _trigger = TRIGGER;
        float _interval = INTERVAL;

        public LongPressGesture(GObject host)
        {
            _host = host;
            onAction = new EventListener(this, "onAction");
            onEnd = new EventListener(this, "onEnd");
            host.onTouchBegin.Add(OnTouchBegin);
        }

        public EventListener onAction { get; private set; }
        public EventListener onEnd { get; private set; }

        public void Dispose()
        {
            Stop();
            if (_host != null)
            {
                _host.onTouchBegin.Remove(OnTouchBegin);
                _host = null;
            }
        }

        void OnTouchBegin()
        {
            Timers.inst.Remove(OnRepeat);
            Timers.inst.Add(_trigger, 1, OnTrigger);
            Stage.inst.onTouchEnd.Add(OnTouchEnd);
        }

        void OnTrigger(object param)
        {
            Timers.inst.Add(_interval, 0, OnRepeat);
            onAction.Call(_host);
        }

        void OnRepeat(object param) { onAction.Call(_host); }

        void OnTouchEnd()
        {
            Stop();
            onEnd.Call(_host);
        }

        void Stop()
        {
            if (Stage.current != null)
            {
                Timers._inst.Remove(OnTrigger);
                Timers._inst.Remove(OnRepeat);
                Stage.current.onTouchEnd.Remove(OnTouchEnd);
            }
        }
    }
}
