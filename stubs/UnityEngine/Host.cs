// Stands in for the Unity engine (UnityEngine): the host's modes, clock, files, preferences and the
// Android bridge. A plain stand-in with only the members the game's scripts call; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Set by the host: the editor or a player, a web player or not.
        /// </summary>
        public static bool isEditor;
        public static bool isWebPlayer;

        public static void OpenURL(string url)
        {
            Console.WriteLine("Application.OpenURL: " + url);
        }
    }

    /// <summary>
    /// The frame clock; the host advances it each frame.
    /// </summary>
    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    /// <summary>
    /// The host's player loop.
    /// </summary>
    public static class PlayerLoop
    {
        /// <summary>
        /// One frame: the clock moves on by deltaTime, and every enabled behaviour gets Update and
        /// FrameUpdate.
        /// </summary>
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            foreach (Behaviour behaviour in Object.FindObjectsOfType(typeof(Behaviour)))
            {
                if (behaviour.enabled)
                {
                    behaviour.SendMessage("Update");
                    behaviour.SendMessage("FrameUpdate");
                }
            }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Loads Assets/Resources/&lt;path&gt;.&lt;any extension&gt; as a TextAsset, or null.
        /// </summary>
        public static Object Load(string path)
        {
            string folder = Path.Combine("Assets", "Resources", Path.GetDirectoryName(path));
            if (!Directory.Exists(folder))
                return null;
            string[] files = Directory.GetFiles(folder, Path.GetFileName(path) + ".*");
            if (files.Length == 0)
                return null;
            return new TextAsset(File.ReadAllBytes(files[0])) { name = Path.GetFileName(path) };
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
        }
    }

    public class WWW
    {
        public static string UnEscapeURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }
    }

    /// <summary>
    /// Java classes are the types of the Android stand-in assembly, under their Java names.
    /// </summary>
    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static IntPtr FindClass(string name)
        {
            Type type = Find(name);
            return type == null ? IntPtr.Zero : type.TypeHandle.Value;
        }

        public static void ExceptionClear()
        {
        }

        internal static Type Find(string name)
        {
            return Type.GetType(name + ", Android");
        }
    }

    public class AndroidJavaObject
    {
        private readonly object instance;
        protected Type type;

        public AndroidJavaObject(object instance)
        {
            this.instance = instance;
            type = instance == null ? null : instance.GetType();
        }

        public void Call(string methodName, params object[] args)
        {
            Call<object>(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return (T)type.GetMethod(methodName).Invoke(instance, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        public T GetStatic<T>(string fieldName)
        {
            FieldInfo field = type.GetField(fieldName, BindingFlags.Static | BindingFlags.Public);
            object value = field == null ? null : field.GetValue(null);
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)(value == null ? null : new AndroidJavaObject(value));
            return (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject, IDisposable
    {
        public AndroidJavaClass(string className) : base(null)
        {
            type = AndroidJNI.Find(className);
        }

        public void Dispose()
        {
            type = null;
        }
    }
}
