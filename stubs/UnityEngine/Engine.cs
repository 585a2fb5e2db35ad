// Stand-in for the Unity engine: the player loop (driven by the host and the tests), coroutines and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // Absorbs float rounding when game time is compared with a wait or a destroy time.
        const double Epsilon = 1e-5;

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Component> _components = new List<Component>();
        static readonly List<Component> _toStart = new List<Component>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> _doomed = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string), MethodInfo> _magic = new Dictionary<(Type, string), MethodInfo>();
        static int _frame;
        static string _sceneToLoad;

        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static double time;

        /// <summary>One frame: Start of new components, Update, coroutines, then the frame's end.</summary>
        public static void Step(float deltaTime)
        {
            _frame++;
            time += deltaTime;
            Time.deltaTime = deltaTime;

            while (_toStart.Count > 0)
            {
                var batch = _toStart.ToArray();
                _toStart.Clear();
                foreach (var component in batch)
                {
                    // Start runs even when a Behaviour is disabled, whereas Unity holds back Start
                    // until the component is first enabled.
                    if (!component.destroyed && !component.started)
                    {
                        component.started = true;
                        if (Call(component, "Start") is IEnumerator routine)
                        {
                            StartCoroutine(component, routine);
                        }
                    }
                }
            }

            foreach (var component in _components.ToArray())
            {
                if (!component.destroyed && component.started && (!(component is Behaviour behaviour) || behaviour.enabled))
                {
                    Call(component, "Update");
                }
            }

            foreach (var coroutine in _coroutines.ToArray())
            {
                if (!coroutine.done && coroutine.owner.destroyed)
                {
                    Stop(coroutine);
                }
                else if (!coroutine.done && coroutine.waitFrame < _frame && (coroutine.awaited == null || coroutine.awaited.done)
                    && time + Epsilon >= coroutine.resumeTime)
                {
                    Advance(coroutine);
                }
            }

            EndFrame();
        }

        /// <summary>
        /// The end of a frame: due destruction, then a pending scene load. The host calls it after the finger's and the
        /// keyboard's input too, which in Unity is handled inside a frame, so what that input destroys is gone before
        /// the next frame's Start.
        /// </summary>
        public static void EndFrame()
        {
            DestroyDue();

            if (_sceneToLoad != null)
            {
                string scene = _sceneToLoad;
                _sceneToLoad = null;
                foreach (var gameObject in _objects.ToArray())
                {
                    if (!gameObject.keepOnLoad)
                    {
                        DestroyNow(gameObject);
                    }
                }
                DestroyDue();
                try
                {
                    // An unregistered name throws KeyNotFoundException, which is caught and
                    // printed after the old scene's objects are already destroyed; Unity instead
                    // refuses a scene that is not in the build and keeps the current one.
                    scenes[scene]();
                }
                catch (Exception e)
                {
                    Console.WriteLine("[exception] " + e);
                }
            }
        }

        public static void Focus(bool focus)
        {
            foreach (var component in _components.ToArray())
            {
                if (!component.destroyed)
                {
                    Call(component, "OnApplicationFocus", focus);
                }
            }
        }

        /// <summary>Destroys every live object now (OnDestroy runs) and drops all pending work, so a test can start afresh.</summary>
        public static void Quit()
        {
            for (int round = 0; round < 100 && _objects.Count > 0; round++)
            {
                foreach (var gameObject in _objects.ToArray())
                {
                    DestroyNow(gameObject);
                }
            }
            _objects.Clear();
            _components.Clear();
            _toStart.Clear();
            _coroutines.ForEach(c => c.done = true);
            _coroutines.Clear();
            _doomed.Clear();
            _sceneToLoad = null;
            _frame = 0;
            time = 0;
            Time.deltaTime = 0;
            Application.runInBackground = false;
            Screen.sleepTimeout = 0;
            Social.Reset();
        }

        internal static void LoadScene(string name) => _sceneToLoad = name;

        internal static void AddObject(GameObject gameObject) => _objects.Add(gameObject);

        internal static GameObject[] LiveObjects() => _objects.ToArray();

        internal static void AddComponent(Component component)
        {
            // Only queues Start; neither Awake nor OnEnable is called, whereas Unity calls both
            // within AddComponent.
            _components.Add(component);
            _toStart.Add(component);
        }

        internal static void DestroyLater(Object obj, float t)
        {
            if (obj)
            {
                _doomed.Add(new KeyValuePair<Object, double>(obj, time + t));
            }
        }

        static void DestroyDue()
        {
            Predicate<KeyValuePair<Object, double>> due = d => time + Epsilon >= d.Value;
            for (var batch = _doomed.FindAll(due); batch.Count > 0; batch = _doomed.FindAll(due))
            {
                _doomed.RemoveAll(due);
                batch.ForEach(d => DestroyNow(d.Key));
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                if (!gameObject.destroying)
                {
                    gameObject.destroying = true;
                    Array.ForEach(gameObject.components.ToArray(), DestroyComponent);
                    gameObject.destroyed = true;
                    _objects.Remove(gameObject);
                }
            }
            else if (obj is Component component)
            {
                // A Transform is destroyed like any other component here; Unity refuses to destroy
                // a Transform and logs an error instead.
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component component)
        {
            if (component.destroyed)
            {
                return;
            }
            _coroutines.FindAll(c => c.owner == component).ForEach(Stop);
            Call(component, "OnDestroy");
            component.destroyed = true;
            _components.Remove(component);
            _toStart.Remove(component);
        }

        internal static Coroutine StartCoroutine(Component owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }
            var coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        // Runs the routine to its next yield and records what it waits for.
        static void Advance(Coroutine coroutine)
        {
            while (true)
            {
                object current;
                try
                {
                    if (!coroutine.routine.MoveNext())
                    {
                        Finish(coroutine);
                        return;
                    }
                    current = coroutine.routine.Current;
                }
                catch (Exception e)
                {
                    Console.WriteLine("[exception] " + e);
                    Finish(coroutine);
                    return;
                }
                coroutine.waitFrame = _frame;
                coroutine.resumeTime = current is WaitForSeconds wait ? time + wait.seconds : 0;
                coroutine.awaited = null;
                if (current is IEnumerator nested)
                {
                    current = StartCoroutine(coroutine.owner, nested);
                }
                if (current is Coroutine other)
                {
                    if (other.done)
                    {
                        continue;
                    }
                    coroutine.awaited = other;
                    other.waiters.Add(coroutine);
                }
                return;
            }
        }

        // A coroutine that ends lets those waiting for it go on at once, as in Unity.
        static void Finish(Coroutine coroutine)
        {
            Stop(coroutine);
            foreach (var waiter in coroutine.waiters.ToArray())
            {
                if (!waiter.done && waiter.awaited == coroutine && !waiter.owner.destroyed)
                {
                    Advance(waiter);
                }
            }
            coroutine.waiters.Clear();
        }

        internal static void Stop(Coroutine coroutine)
        {
            coroutine.done = true;
            _coroutines.Remove(coroutine);
        }

        // Calls the component's magic method of that name (public or private, on its class or a base class below
        // Component) if it has one taking these arguments.
        static object Call(Component component, string name, params object[] args)
        {
            var key = (component.GetType(), name);
            MethodInfo method;
            if (!_magic.TryGetValue(key, out method))
            {
                var parameters = Array.ConvertAll(args, a => a.GetType());
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var type = component.GetType(); method == null && type != typeof(Component); type = type.BaseType)
                {
                    method = type.GetMethod(name, flags, null, parameters, null);
                }
                _magic[key] = method;
            }
            try
            {
                return method == null ? null : method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Console.WriteLine("[exception] " + e);
                return null;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene is loaded at the end of the current frame (Engine.Step).
        public static void LoadScene(string name) => Engine.LoadScene(name);

        // Not Unity API: the host tells how a scene is built.
        public static void Register(string name, Action build) => Engine.scenes[name] = build;
    }
}
