// Stand-in for Unity's small engine services: Debug, Time, Input, Application, Screen, TouchScreenKeyboard,
// Animator, Canvas, Camera, Font, the inspector attributes and the Android bridge (Unity is not rebuilt here).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => Console.Out.WriteLine("[Exception] " + exception);
    }

    public static class Time
    {
        public static float time => Engine.time;
        public static float deltaTime => Engine.FrameTime;
    }

    public enum KeyCode { Escape = 27, Menu = 319 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysNow.Contains(key);
        public static bool GetMouseButton(int button) => button == 0 && Engine.MouseButtonHeld;
        public static Vector3 mousePosition => Engine.MousePosition;
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static string version => Engine.Version;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string persistentDataPath => Directory.CreateDirectory(Engine.PersistentDataPath).FullName;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static void OpenURL(string url) => Engine.OpenedUrls.Add(url);
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Screen
    {
        /// <summary>Pixels; the host may set them.</summary>
        public static int width = 1080, height = 1920;
    }

    public static class TouchScreenKeyboard
    {
        /// <summary>No on-screen keyboard here; the host may set it.</summary>
        public static bool visible;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string state;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        /// <summary>A trigger is kept as a set bool parameter (Unity's GetBool reads it too).</summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
    }

    public struct AnimatorStateInfo
    {
        readonly string state;
        internal AnimatorStateInfo(string state) => this.state = state;
        public bool IsName(string name) => state == name;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active camera in the scene.</summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
        /// <summary>Screen and world coordinates are the same here.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Font : Object { }

    public class AudioClip : Object { }

    /// <summary>No sound: the state that a player would have.</summary>
    public class AudioSource : Behaviour
    {
        public bool mute;

        public void Stop() { }
        /// <summary>Host-only: the clips given to PlayOneShot, in order (nothing is heard here).</summary>
        public readonly List<AudioClip> OneShots = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) { if (clip != null) OneShots.Add(clip); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    /// <summary>No Java here: calls do nothing and give a default value (a fresh bridge object when one is asked for).</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T Get<T>(string fieldName) => Default<T>();
        public T GetStatic<T>(string fieldName) => Default<T>();
        public T Call<T>(string methodName, params object[] args) => Default<T>();
        public void Call(string methodName, params object[] args) { }
        public void Dispose() { }
        static T Default<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
