// Stand-in for the Appodeal ads SDK (AppodealAds.Unity.Api.Appodeal, AppodealAds.Unity.Common.IRewardedVideoAdListener): a plain ad stand-in, no ads are fetched.
using System.Collections.Generic;
using System.Linq;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded(bool precache);
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 3;
        public const int REWARDED_VIDEO = 128;

        /// <summary>Host-only: game seconds a load takes.</summary>
        public static float StandInLoadSeconds = 3;
        /// <summary>Host-only: false makes every load fail.</summary>
        public static bool StandInAvailable = true;

        private static readonly int[] types = { INTERSTITIAL, REWARDED_VIDEO };
        private static readonly Dictionary<int, float> loadStarted = new Dictionary<int, float>();
        private static readonly HashSet<int> loaded = new HashSet<int>();
        private static IRewardedVideoAdListener rewardedListener;
        private static bool ticking;

        /// <summary>
        /// initialize does nothing in this stub, unlike Appodeal, which starts the SDK. Here ads
        /// load only after cache, timed by game time.
        /// </summary>
        public static void initialize(string appKey, int adTypes, bool hasConsent) { }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) { rewardedListener = listener; }

        public static void cache(int adType)
        {
            if (!ticking) { Engine.FrameStarted += Tick; ticking = true; }
            foreach (var type in types.Where(t => (adType & t) == t && !loaded.Contains(t) && !loadStarted.ContainsKey(t)))
                loadStarted[type] = Time.time;
        }

        public static bool isLoaded(int adType) => loaded.Contains(adType);

        public static bool canShow(int adType) => loaded.Contains(adType);

        public static bool show(int adType, string placement) => show(adType);

        /// <summary>
        /// Here show runs the shown, finished (fixed amount 1) and closed callbacks at once, inside
        /// the call, unlike Appodeal, where they follow the ad being displayed to the user.
        /// </summary>
        public static bool show(int adType)
        {
            if (!loaded.Remove(adType)) return false;
            if (adType == REWARDED_VIDEO && rewardedListener != null)
            {
                rewardedListener.onRewardedVideoShown();
                rewardedListener.onRewardedVideoFinished(1, "reward");
                rewardedListener.onRewardedVideoClosed(true);
            }
            return true;
        }

        /// <summary>Host-only: nothing loaded or loading, no listener, default settings.</summary>
        public static void StandInReset()
        {
            loadStarted.Clear();
            loaded.Clear();
            rewardedListener = null;
            StandInLoadSeconds = 3;
            StandInAvailable = true;
        }

        private static void Tick()
        {
            foreach (var type in loadStarted.Where(p => Time.time - p.Value >= StandInLoadSeconds).Select(p => p.Key).ToList())
            {
                loadStarted.Remove(type);
                if (StandInAvailable) loaded.Add(type);
                if (type != REWARDED_VIDEO || rewardedListener == null) continue;
                if (StandInAvailable) rewardedListener.onRewardedVideoLoaded(false);
                else rewardedListener.onRewardedVideoFailedToLoad();
            }
        }
    }
}
