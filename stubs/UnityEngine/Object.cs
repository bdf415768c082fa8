// Stands in for the Unity engine (UnityEngine): a plain stand-in with only the members the game's
// scripts call, plus what the start needs to play the host. It is not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> live = new List<Object>();
        private bool destroyed;
        public string name;

        public Object()
        {
            live.Add(this);
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        /// <summary>
        /// The array's element type is the requested type, so callers may cast it to T[].
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            Object[] found = live.Where(type.IsInstanceOfType).ToArray();
            Array result = Array.CreateInstance(type, found.Length);
            Array.Copy(found, result, found.Length);
            return (Object[])result;
        }

        public static Object FindObjectOfType(Type type)
        {
            return live.FirstOrDefault(type.IsInstanceOfType);
        }

        /// <summary>
        /// In Unity, Destroy waits until after the current Update loop and also destroys a game
        /// object's children. This stub destroys at once, leaves children alone, and keeps a
        /// destroyed component in its game object's component list.
        /// </summary>
        public static void Destroy(Object o)
        {
            GameObject gameObject = o as GameObject;
            if (gameObject != null)
            {
                foreach (Component component in gameObject.GetComponents<Component>())
                    Destroy(component);
            }
            Behaviour behaviour = o as Behaviour;
            if (behaviour != null)
                behaviour.enabled = false;
            o.destroyed = true;
            live.Remove(o);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; private set; }

        public Renderer renderer
        {
            get { return GetComponents<Renderer>().FirstOrDefault(); }
        }

        /// <summary>
        /// As in Unity, a new behaviour is enabled and gets OnEnable at once.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            // Unity calls Awake on a new MonoBehaviour before OnEnable, but this stub sends only
            // OnEnable.
            T component = new T();
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            if (component is Behaviour)
                component.SendMessage("OnEnable");
            return component;
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public static GameObject Find(string name)
        {
            return FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().FirstOrDefault(g => g.name == name);
        }

        /// <summary>
        /// Calls the method of that name on every component of the object, as UnitySendMessage does.
        /// </summary>
        public void SendMessage(string methodName, params object[] args)
        {
            foreach (Component component in components.ToArray())
                component.SendMessage(methodName, args);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Renderer renderer
        {
            get { return gameObject.renderer; }
        }

        /// <summary>
        /// Calls the most derived method of that name and argument count, of any visibility.
        /// </summary>
        public void SendMessage(string methodName, params object[] args)
        {
            // Unity's Component.SendMessage reaches every MonoBehaviour on the game object and by
            // default logs an error when nothing receives the message. This stub calls only this
            // component and does nothing when no method matches.
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
                    return;
                }
            }
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        /// <summary>
        /// A change sends OnEnable or OnDisable to the behaviour.
        /// </summary>
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                SendMessage(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Transform parent;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public bool enabled = true;
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Texture : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; private set; }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(bytes); }
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            return (ScriptableObject)Activator.CreateInstance(type);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
