// The host's part of the Unity stand-in (not a Unity API): the frame loop, the world's registries,
// scene building hooks, and the settings that the player would give (Unity is not rebuilt here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Seconds one frame advances Time.time (and the value of Time.deltaTime).</summary>
        public static float FrameTime = 0.1f;
        /// <summary>Raised at the start of every frame (kept across Reset; other stand-ins deliver here).</summary>
        public static event Action FrameStarted;
        /// <summary>Build settings: scene names by build index.</summary>
        public static List<string> Scenes = new List<string>();
        /// <summary>Called with the scene's name after a scene load; the host builds that scene's objects.</summary>
        public static Action<string> OnSceneLoad;
        public static string PersistentDataPath = Environment.GetEnvironmentVariable("GALRANIX_DATA") is string d && d != ""
            ? d : Path.Combine(Path.GetTempPath(), "galranix-data");
        public static string Version = "1.0";
        public static Vector3 MousePosition;
        public static bool MouseButtonHeld;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        /// <summary>Exceptions thrown by scripts during lifecycle calls and coroutines (Unity logs and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static float time;
        internal static int frame;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> assets = new List<GameObject>();
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object target, float due)> pendingDestroy = new List<(Object, float)>();
        internal static string pendingScene, activeScene = "";
        internal static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>();

        /// <summary>Makes an asset GameObject (a prefab): not in the scene, never awoken or updated.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name, typeof(Transform)) { isAsset = true };
            assets.Add(go);
            return go;
        }

        /// <summary>Adds a listener that is copied (targets remapped) when its owner is instantiated, as an Inspector-set one is.</summary>
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.persistent.Add(call);
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.persistent.Add(call);

        /// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) => keysNext.Add(key);

        public static void RunFrame()
        {
            time += FrameTime;
            frame++;
            keysNow.Clear();
            keysNow.UnionWith(keysNext);
            keysNext.Clear();
            try
            {
                LoadPendingScene();
                foreach (var handler in FrameStarted?.GetInvocationList() ?? new Delegate[0])
                    try { ((Action)handler)(); }
                    catch (Exception ex) { Report(ex); }
                for (int i = 0; i < pendingStart.Count; i++)
                {
                    var b = pendingStart[i];
                    b.startQueued = false;
                    if (b.started || !b || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    Call(b, "Start");
                }
                pendingStart.Clear();
                foreach (var b in live.ToArray())
                    if (b.started && b && b.isActiveAndEnabled) Call(b, "Update");
                foreach (var c in coroutines.ToArray())
                    if (!c.done && c.Ready) c.Step();
                coroutines.RemoveAll(c => c.done);
                foreach (var p in pendingDestroy.Where(p => p.due <= time + 1e-4f).ToArray())
                {
                    pendingDestroy.Remove(p);
                    DestroyNow(p.target);
                }
                LoadPendingScene();
            }
            finally
            {
                keysNow.Clear();
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        /// <summary>Runs frames until the condition holds (checked before each frame); true when it became true.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        /// <summary>A fresh world: every object gone silently, registrations, time, input, prefs and scene cleared.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Concat(assets).ToArray()) go.MarkDestroyed();
            objects.Clear(); assets.Clear(); live.Clear(); pendingStart.Clear(); coroutines.Clear();
            pendingDestroy.Clear(); keysNext.Clear(); keysNow.Clear(); Exceptions.Clear();
            Resources.Clear();
            PlayerPrefs.Clear();
            time = 0; frame = 0;
            pendingScene = null; activeScene = ""; OnSceneLoad = null;
            MousePosition = default; MouseButtonHeld = false;
            OpenedUrls.Clear(); QuitRequested = false;
            Analytics.Analytics.SentEvents.Clear();
        }

        static void LoadPendingScene()
        {
            if (pendingScene == null) return;
            var name = pendingScene;
            pendingScene = null;
            foreach (var go in objects.Where(o => o.transform.parent == null && !o.keepOnLoad).ToArray()) DestroyNow(go);
            activeScene = name;
            OnSceneLoad?.Invoke(name);
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj) pendingDestroy.Add((obj, time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                var all = go.GetComponentsInChildren<Component>(true);
                foreach (var b in all.OfType<MonoBehaviour>()) b.Refresh(true);
                foreach (var b in all.OfType<MonoBehaviour>()) if (b.awoken) Call(b, "OnDestroy");
                go.transform.Detach();
                go.MarkDestroyed();
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component of a GameObject is not allowed.");
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour b)
                {
                    b.Refresh(true);
                    if (b.awoken) Call(b, "OnDestroy");
                }
                comp.gameObject.components.Remove(comp);
                comp.MarkDestroyed();
            }
            else obj.MarkDestroyed();
        }

        internal static void Forget(MonoBehaviour b)
        {
            live.Remove(b);
            pendingStart.Remove(b);
            foreach (var c in coroutines) if (ReferenceEquals(c.owner, b)) c.done = true;
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a parameterless method by name as Unity's messages do; an IEnumerator result runs as a coroutine.</summary>
        internal static void Call(MonoBehaviour b, string name)
        {
            var m = Method(b.GetType(), name);
            if (m == null) return;
            try
            {
                if (m.Invoke(b, null) is System.Collections.IEnumerator e) b.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Report(ex.InnerException); }
        }

        internal static void Report(Exception ex)
        {
            Exceptions.Add(ex);
            Debug.LogException(ex);
        }
    }
}
