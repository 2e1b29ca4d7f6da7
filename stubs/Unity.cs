// Stand-in for the Unity engine (UnityEngine, and TextMeshPro's Il2CppTMPro): objects tracked from
// their creation to Destroy, game objects that hold components, and the input and math the mod calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object : Il2CppSystem.Object
    {
        private static readonly List<Object> Live = new();
        private bool _destroyed;

        public string name;

        public Object() => Live.Add(this);

        public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().ToArray();

        /// <summary>
        /// Removes the object at once, while Unity destroys it at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Live.Remove(obj);
            obj._destroyed = true;
            if (obj is GameObject gameObject)
                foreach (var component in gameObject.Components)
                    Destroy(component);
        }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) =>
            a is null || a._destroyed ? b is null || b._destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();
    }

    public class ScriptableObject : Object
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new();

        public GameObject(string name, Transform parent = null)
        {
            this.name = name;
            AddComponent<RectTransform>();
            parent?.Children.Add(transform);
        }

        public Transform transform => (Transform)Components[0];

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { name = name, gameObject = this };
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new();

        /// <summary>
        /// Matches only a direct child by exact name; Unity's Find also takes a slash-separated
        /// path.
        /// </summary>
        public Transform Find(string n) => Children.FirstOrDefault(child => child.name == n);
    }

    public class RectTransform : Transform
    {
    }

    public class Animation : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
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

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);

        public static float Floor(float f) => MathF.Floor(f);

        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));

        public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));

        /// <summary>
        /// Uses a fixed absolute tolerance, while Unity scales its tolerance with the larger
        /// magnitude of the two values.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f;
    }

    public enum KeyCode
    {
        LeftShift
    }

    public static class Input
    {
        /// <summary>The keys held down: state that the host sets.</summary>
        public static readonly HashSet<KeyCode> HeldKeys = new();

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace Il2CppTMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
