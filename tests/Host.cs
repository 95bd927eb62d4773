/*
 * Sets up the world each test runs in and serves the back end's replies. The constructor resets
 * the engine, each library's recorded state and the game's statics. It gives the run its own data
 * folder and scene list, loads the default answers from server.json, and routes every back-end
 * request to Answer, which replies by the request's eventKey or @class. Start loads the game and
 * runs frames until loading ends. Frames, Until, Sent and NoExceptions drive and inspect the run,
 * while Set, Get, Add, Child and AlertPrefab build and wire objects the way a scene or the
 * Inspector would.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AppodealAds.Unity.Api;
using Facebook.Unity;
using Firebase.Messaging;
using GameSparks.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galranix.Tests
{
    /// <summary>
    /// Plays Unity's part for a test: a fresh world, the first scene's GLOBAL object,
    /// the prefabs a job loads, and the back end's answers (the example's answers, overridable).
    /// </summary>
    public class Host
    {
        public readonly Dictionary<string, object> Answers;

        public Host()
        {
            Engine.Reset();
            GS.ResetStandIn();
            FB.StandInReset();
            FirebaseMessaging.StandInReset();
            UnityPurchasing.StandInReset();
            Appodeal.StandInReset();
            Advertisement.StandInReset();
            ResetStatics();
            // Each Host gets a new folder under the temp path, so files the game saves do not
            // carry over between tests.
            Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "galranix-tests", Guid.NewGuid().ToString("N"));
            Engine.Scenes = new List<string> { "Splash", Constants.MenuScene, Constants.GameScene };
            // Each top-level property of server.json becomes one answer; tests replace entries by
            // key afterwards.
            Answers = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server.json")))
                .Properties().ToDictionary(p => p.Name, p => (object)p.Value);
            GS.Handler = Answer;
        }

        /// <summary>
        /// Filled on the first reset in the process with the value-type and string statics as they
        /// stand then, and used to restore them on every later reset.
        /// </summary>
        static Dictionary<FieldInfo, object> initialValues;

        /// <summary>Static state the game keeps between scenes; a new process would start with the initial values.</summary>
        static void ResetStatics()
        {
            bool first = initialValues == null;
            if (first) initialValues = new Dictionary<FieldInfo, object>();
            // Open generic types are skipped, since reading their static fields throws.
            foreach (Type type in typeof(GLOBAL).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Constants and readonly fields cannot be set, so they keep their values.
                    if (field.IsLiteral || field.IsInitOnly) continue;
                    object value = field.GetValue(null);
                    // Delegates and Unity objects are set to null, dropping handlers and objects
                    // left from the last test's scenes.
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType))
                        field.SetValue(null, null);
                    else if (value is IDictionary dictionary) dictionary.Clear();
                    else if (value is IList list && !list.IsFixedSize) list.Clear();
                    else if (field.FieldType.IsValueType || field.FieldType == typeof(string))
                    {
                        if (first) initialValues[field] = value;
                        else if (initialValues.TryGetValue(field, out object initial)) field.SetValue(null, initial);
                    }
                }
            UserManager.myInfo = new UserInfo();
            // The game's clock is set to the Time field of the GetChallenges answer, read from the
            // file rather than from Answers.
            GLOBAL.CurrentTimeSeconds = (long)((JObject)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server.json")))["GetChallenges"])["scriptData"]["Time"];
        }

        string Answer(string requestJson)
        {
            JObject request = JObject.Parse(requestJson);
            // Event requests carry an eventKey; any other request is matched by its @class.
            string key = (string)request["eventKey"] ?? (string)request["@class"];
            if (!Answers.TryGetValue(key, out object answer))
                return "{\"error\":{\"standIn\":\"no answer for " + key + "\"}}";
            if (answer is Func<JObject, object> make) answer = make(request);
            return answer is JToken token ? token.ToString() : JsonConvert.SerializeObject(answer);
        }

        /// <summary>The requests sent with that eventKey or @class.</summary>
        public List<JObject> Sent(string key)
        {
            // Every recorded request is parsed again on each call and kept in send order, so
            // counts grow over the course of a test.
            return GS.Sent.Select(JObject.Parse).Where(r => (string)r["eventKey"] == key || (string)r["@class"] == key).ToList();
        }

        /// <summary>The answer's scriptData, to change it before it is asked for.</summary>
        public JObject Script(string key)
        {
            // Returns the live object inside Answers, so changes reach every later reply; the key
            // must hold a JToken with a scriptData object.
            return (JObject)((JToken)Answers[key])["scriptData"];
        }

        /// <summary>GLOBAL's object as the first scene holds it, and the scene's Canvas.</summary>
        public GLOBAL Global()
        {
            GLOBAL global = Program.FirstScene();
            Canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
            return global;
        }

        public Canvas Canvas;

        /// <summary>Starts the game and runs frames until everything is loaded.</summary>
        public GLOBAL Start()
        {
            // Reconnect starts loading; up to 500 frames run until GLOBAL.Loading clears, then
            // three more.
            GLOBAL global = Global();
            global.Reconnect();
            Assert.True(Engine.RunUntil(() => !GLOBAL.Loading, 500), "loading did not end");
            Frames(3);
            return global;
        }

        public void Frames(int count)
        {
            Engine.RunFrames(count);
        }

        public void Until(Func<bool> condition, int maxFrames = 500)
        {
            // Fails the test, instead of running on, once maxFrames pass without the condition
            // holding.
            Assert.True(Engine.RunUntil(condition, maxFrames), "condition not reached");
        }

        public static void NoExceptions()
        {
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>Sets a field, also a private [SerializeField] one, as the Inspector would.</summary>
        public static T Set<T>(T target, string field, object value)
        {
            // Each base type is searched in turn, since a private field declared on a base class
            // is not found through the derived type; an unknown name throws with that name.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) { info.SetValue(target, value); return target; }
            }
            throw new ArgumentException(field);
        }

        public static object Get(object target, string field)
        {
            // Finds the field the same way Set does and returns its value.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) return info.GetValue(target);
            }
            throw new ArgumentException(field);
        }

        /// <summary>A child object with a component, under a parent (or at the root).</summary>
        public static T Add<T>(Transform parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            // A component already on the new object, such as its Transform, is returned instead of
            // adding a second one.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        public static GameObject Child(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent);
            return go;
        }

        /// <summary>The alert dialog prefab ("AlertManager").</summary>
        public static void AlertPrefab()
        {
            GameObject prefab = Engine.Prefab("AlertManager");
            Alert alert = prefab.AddComponent<Alert>();
            Set(alert, "top", Add<Image>(prefab.transform, "Top"));
            Set(alert, "messageTxt", Add<Text>(prefab.transform, "Explanation"));
            // The Confirm and Decline buttons call the alert's Confirm and Close, and four 1 by 1
            // sprites fill its list of top colours.
            Button confirm = Add<Button>(prefab.transform, "Confirm");
            Button decline = Add<Button>(prefab.transform, "Decline");
            Engine.AddPersistentListener(confirm.onClick, alert.Confirm);
            Engine.AddPersistentListener(decline.onClick, alert.Close);
            Set(alert, "confirmBTN", confirm);
            Set(alert, "declineBTN", decline);
            Set(alert, "topColrs", Enumerable.Range(0, 4).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToList());
            Resources.Register("AlertManager", alert);
        }

        public static Alert ShownAlert()
        {
            // The first Alert found, or null when none exists.
            return UnityEngine.Object.FindObjectOfType<Alert>();
        }

        public static string AlertText()
        {
            Alert alert = ShownAlert();
            // Null when no alert exists or the one found is inactive; otherwise, the text of its
            // message.
            return alert != null && alert.gameObject.activeSelf ? ((Text)Get(alert, "messageTxt")).text : null;
        }
    }
}
