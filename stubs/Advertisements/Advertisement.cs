// Stand-in for Unity Ads (UnityEngine.Advertisements): a plain ad stand-in, no ads are fetched.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Host-only: whether a Unity ad is ready (default false).</summary>
        public static bool StandInReady;

        public static void Initialize(string gameId, bool testMode) { }

        public static bool IsReady(string placementId) => StandInReady;

        public static void Show(string placementId, ShowOptions options)
        {
            options?.resultCallback?.Invoke(IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed);
        }

        /// <summary>Host-only: no ad ready.</summary>
        public static void StandInReset() { StandInReady = false; }
    }
}
