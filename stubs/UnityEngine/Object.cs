// Stand-in for the Unity engine: objects, game objects and their components.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // True while the object is not null and not destroyed.
        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;

        // Destroyed at the end of the frame in which t seconds have passed.
        public static void Destroy(Object obj, float t = 0f) => Engine.DestroyLater(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            var gameObject = target is Component component ? component.gameObject : target as GameObject;
            if (gameObject != null)
            {
                gameObject.keepOnLoad = true;
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        internal bool destroying;

        public GameObject(string name)
        {
            this.name = name;
            Engine.AddObject(this);
            transform = AddComponent<Transform>();
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }

        /// <summary>
        /// Matches the whole name only; Unity's Find also treats slashes in the name as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Array.Find(Engine.LiveObjects(), o => o.name == name);

        /// <summary>
        /// An undefined tag gives an empty array here, whereas Unity throws for a tag not defined
        /// in the Tag Manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Array.FindAll(Engine.LiveObjects(), o => o.tag == tag);

        public T AddComponent<T>() where T : Component, new()
        {
            if (destroyed)
            {
                throw new InvalidOperationException("The GameObject " + name + " has been destroyed.");
            }
            var component = new T();
            component.gameObject = this;
            components.Add(component);
            Engine.AddComponent(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var component in components)
            {
                if (component is T found && !component.destroyed)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject == null ? null : gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
    }

    public class Behaviour : Component
    {
        public virtual bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Engine.Stop(routine);
    }
}
