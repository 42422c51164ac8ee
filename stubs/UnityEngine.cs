// Stand-in for the Unity engine (UnityEngine): a plain host in which src/ runs outside the engine.
// Objects live in one list; a frame is run by GameObject.SendMessage("LateUpdate"), a GUI event by
// setting Event.current and sending "OnGUI".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        static readonly List<GameObject> liveObjects = new List<GameObject>();
        bool destroyed;

        static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => IsAlive(a) || IsAlive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        internal static void Track(GameObject go) => liveObjects.Add(go);

        internal static IEnumerable<GameObject> LiveObjects => liveObjects.ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            liveObjects.SelectMany(go => go.Components).OfType<T>().ToArray();

        /// <summary>
        /// Empty in this stub; in Unity this keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Destroys at once here, so == null holds straight after the call; Unity defers
        /// destruction until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj))
                return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                liveObjects.Remove(go);
                go.Components.ForEach(c => c.destroyed = true);
            }
            else if (obj is Component component)
            {
                component.gameObject.Components.Remove(component);
            }
        }
    }
#pragma warning restore CS0660, CS0661

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public string name { get; set; }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Track(this);
        }

        public static GameObject Find(string name) => LiveObjects.FirstOrDefault(go => go.name == name);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            Components.Add(component);
            Invoke(component, "Awake");
            return component;
        }

        /// <summary>Calls the method on each live component that has it.</summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in Components.ToArray())
                Invoke(component, methodName);
        }

        static void Invoke(Component component, string methodName)
        {
            component.GetType()
                .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(component, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2();
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public enum EventType { MouseDown, MouseUp }

    /// <summary>The GUI event being handled; a host sets it before it calls OnGUI.</summary>
    public class Event
    {
        public static Event current { get; set; }

        public EventType type;
        public Vector2 mousePosition;
    }

    public static class GUI
    {
        /// <summary>True when the current event is a mouse-up inside the button.</summary>
        public static bool Button(Rect position, string text) =>
            Event.current?.type == EventType.MouseUp && position.Contains(Event.current.mousePosition);
    }

    public enum RuntimePlatform { LinuxPlayer, PS4 }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer in this stub; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class Time
    {
        static readonly DateTime start = DateTime.Now;

        /// <summary>
        /// Fixed at 1/60 here; Unity reports the real time since the last frame.
        /// </summary>
        public static float deltaTime => 1f / 60;

        public static float time => (float)(DateTime.Now - start).TotalSeconds;
    }

    public class WaitForSeconds
    {
        /// <summary>
        /// The delay is ignored here; in Unity a coroutine yielding this waits the given seconds.
        /// </summary>
        public WaitForSeconds(float seconds) { }
    }

    /// <summary>Reads a file:/// address at once.</summary>
    public class WWW
    {
        /// <summary>
        /// Always true, since the constructor reads the file at once; Unity's WWW downloads
        /// asynchronously.
        /// </summary>
        public bool isDone => true;
        public string error { get; }
        public byte[] bytes { get; }

        public WWW(string url)
        {
            try
            {
                bytes = File.ReadAllBytes(new Uri(url).LocalPath);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }
}
