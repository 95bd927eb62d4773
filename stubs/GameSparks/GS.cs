// Stand-in for the GameSparks SDK's GameSparks.Core.GS (connection state, sending, delivery); the server answers through a replaceable handler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using GameSparks.Api.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    public static class GS
    {
        static readonly List<Action> pending = new List<Action>();

        static GS()
        {
            UnityEngine.Engine.FrameStarted += Deliver;
            Handler = StandInHandler;
        }

        public static bool Available { get; private set; }

        public static bool Authenticated { get; private set; }

        public static event Action<bool> GameSparksAvailable;

        public static event Action<string> GameSparksAuthenticated;

        /// <summary>Opens the connection: at the next frame the service becomes available (GameSparksAvailable(true);
        /// nothing is raised when it already was), or, when the host has set the stand-in offline, GameSparksAvailable(false) is raised.</summary>
        public static void Reconnect() => Queue(() =>
        {
            if (!StandInOnline) SetAvailable(false);
            else if (!Available) SetAvailable(true);
        });

        public static void Disconnect()
        {
            Available = false;
            Queue(() => SetAvailable(false));
        }

        /// <summary>Forgets the player and connects anew.</summary>
        public static void Reset()
        {
            Authenticated = false;
            Available = false;
            Reconnect();
        }

        // ---- Host-only API (the stand-in's own; the game never calls it) ----

        /// <summary>Host-only: the server. Request JSON in, answer JSON out. Default: answers from the GAMESPARKS_STANDIN file.</summary>
        public static Func<string, string> Handler;

        /// <summary>Host-only: false makes connecting fail (GameSparksAvailable(false)).</summary>
        public static bool StandInOnline = true;

        /// <summary>Host-only: the JSON of every request sent, in order.</summary>
        public static readonly List<string> Sent = new List<string>();

        /// <summary>Host-only: a server message (".ScriptMessage" or ".UploadCompleteMessage"), delivered to its Listener at the next frame.</summary>
        public static void DeliverMessage(string json)
        {
            GSData data = new GSData(json);
            switch (data.GetString("@class"))
            {
                case ".ScriptMessage":
                    ScriptMessage script = new ScriptMessage(data);
                    Queue(() => ScriptMessage.Listener?.Invoke(script));
                    break;
                case ".UploadCompleteMessage":
                    UploadCompleteMessage upload = new UploadCompleteMessage(data);
                    Queue(() => UploadCompleteMessage.Listener?.Invoke(upload));
                    break;
                default:
                    throw new ArgumentException("unknown message class: " + data.GetString("@class"));
            }
        }

        /// <summary>Host-only: back to a fresh world (default handler, online, not available, not authenticated, nothing queued or sent, no subscribers).</summary>
        public static void ResetStandIn()
        {
            Handler = StandInHandler;
            StandInOnline = true;
            Available = false;
            Authenticated = false;
            pending.Clear();
            Sent.Clear();
            GameSparksAvailable = null;
            GameSparksAuthenticated = null;
            ScriptMessage.Listener = null;
            UploadCompleteMessage.Listener = null;
        }

        // ---- Used by the requests ----

        /// <summary>Hands the request to the handler now; the answer is read by the caller and delivered at the next frame.</summary>
        internal static GSData Send(string requestJson)
        {
            Sent.Add(requestJson);
            return new GSData(Handler(requestJson));
        }

        internal static void Queue(Action action) => pending.Add(action);

        internal static void SetAuthenticated(string userId)
        {
            Authenticated = true;
            GameSparksAuthenticated?.Invoke(userId);
        }

        static void SetAvailable(bool available)
        {
            Available = available;
            GameSparksAvailable?.Invoke(available);
        }

        /// <summary>At the start of each frame: everything queued before it, in order. A callback's exception is thrown after the rest ran.</summary>
        static void Deliver()
        {
            List<Action> now = new List<Action>(pending);
            pending.Clear();
            ExceptionDispatchInfo first = null;
            foreach (Action action in now)
            {
                try { action(); }
                catch (Exception e) { first ??= ExceptionDispatchInfo.Capture(e); }
            }
            first?.Throw();
        }

        /// <summary>Answers from the JSON file named by GAMESPARKS_STANDIN: keyed by "@class", or by "eventKey" for a LogEventRequest.</summary>
        static string StandInHandler(string requestJson)
        {
            JObject request = JsonConvert.DeserializeObject<JObject>(requestJson, GSData.Settings);
            string key = (string)request["@class"] == ".LogEventRequest" ? (string)request["eventKey"] : (string)request["@class"];
            string path = Environment.GetEnvironmentVariable("GAMESPARKS_STANDIN");
            JObject answers = string.IsNullOrEmpty(path) || !File.Exists(path) ? new JObject() : JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), GSData.Settings);
            return answers[key] is JObject answer
                ? answer.ToString()
                : new JObject { ["error"] = new JObject { ["standIn"] = "no answer for " + key } }.ToString();
        }
    }
}
