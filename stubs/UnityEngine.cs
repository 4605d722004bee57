// Stand-in for the UnityEngine engine, which cannot be had here: only the members the plug-in
// and its host call, doing the plainest real work. It does not render, load scenes or run frames.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = string.Empty;

        /// <summary>Destroys a component the way the engine does: its OnDestroy runs.</summary>
        public static void Destroy(Object obj)
        {
            obj?.GetType().GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(obj, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : class => gameObject?.GetComponent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class RectTransform : Component { }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name = "GameObject") { this.name = name; }

        /// <summary>Adds a component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            _components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var component in _components)
                if (component is T found)
                    return found;
            return null;
        }

        /// <summary>Calls the named method on every component that has it, as the engine does.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in _components.ToArray())
                component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }

    public sealed class Sprite : Object
    {
        public int width { get; }
        public int height { get; }

        public Sprite(string name, int width, int height)
        {
            this.name = name;
            this.width = width;
            this.height = height;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Escape = 27,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>
    /// Keyboard state. The host presses a key with PressKey; GetKeyDown is true for that key until
    /// the frame ends (EndFrame), as the engine reports a key only on the frame it goes down.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        public static void PressKey(KeyCode key) => _down.Add(key);

        public static void EndFrame() => _down.Clear();

        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    }

    /// <summary>
    /// JSON of the public fields of [Serializable] classes, handed on to Newtonsoft.Json.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver { IgnoreSerializableAttribute = true },
        };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }

    /// <summary>Frame time. The host advances it with Advance, as the engine does each frame.</summary>
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }

        public static void Advance(float seconds)
        {
            deltaTime = seconds;
            time += seconds;
        }
    }

    /// <summary>Engine log, written to standard output.</summary>
    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogWarning(object message) => System.Console.WriteLine("[Warning] " + message);
    }
}
