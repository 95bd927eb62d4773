/*
 * Wraps two ad SDKs: Appodeal for interstitial and rewarded video, and Unity Ads for one rewarded
 * placement. Init registers this object as Appodeal's rewarded-video listener and starts both SDKs
 * with the consent saved in PlayerPrefs, so a change made by SetConsent counts only at the next
 * Init. Callers leave one-shot actions in fields through CacheRewardedVideo and Show. The matching
 * listener callback takes the action, clears the field and then runs it, so each stored action
 * fires at most once.
 */
using System;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Galranix
{
    /// <summary>
    /// Реклама: видео за награду и межстраничная через Appodeal, видео Unity Ads
    /// </summary>
    public class AdsManager : SingltonManager<AdsManager>, IRewardedVideoAdListener
    {
        private const string PP_Consent = "AdsConsent";
        private const string AppodealKey = "galranix";
        private const string UnityGameId = "galranix";
        public string UnityAdsPlacementId = "rewardedVideo";

        /// <summary>
        /// There is one pending action per event, so a newer CacheRewardedVideo or Show call
        /// replaces the earlier caller's action, and only the latest caller is told.
        /// </summary>
        private Action rewardedLoaded, rewardedFailed, rewarded;

        public static bool consent
        {
            // A missing key reads as 0, so consent stays false until SetConsent(true) has been
            // saved.
            get { return PlayerPrefs.GetInt(PP_Consent, 0) == 1; }
        }

        public override void Init()
        {
            Appodeal.setRewardedVideoCallbacks(this);
            Appodeal.initialize(AppodealKey, Appodeal.INTERSTITIAL | Appodeal.REWARDED_VIDEO, consent);
            Advertisement.Initialize(UnityGameId, false);
        }

        /// <summary>
        /// Согласие действует после перезапуска
        /// </summary>
        public void SetConsent(bool value)
        {
            PlayerPrefs.SetInt(PP_Consent, value ? 1 : 0);
        }

        public void ShowUnityAd(Action finished, Action failed)
        {
            // Only ShowResult.Finished counts as success; Skipped and Failed both run the failed
            // action.
            Advertisement.Show(UnityAdsPlacementId, new ShowOptions
            {
                resultCallback = result =>
                {
                    if (result == ShowResult.Finished) { if (finished != null) finished(); }
                    else if (failed != null) failed();
                }
            });
        }

        public void CacheRewardedVideo(Action loaded, Action failed)
        {
            rewardedLoaded = loaded;
            rewardedFailed = failed;
            // When a video is already loaded, the loaded action runs right away inside this call,
            // and no cache request is made.
            if (Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
                onRewardedVideoLoaded(true);
            else
                Appodeal.cache(Appodeal.REWARDED_VIDEO);
        }

        /// <summary>
        /// Show is static and goes through Instance, so it needs the singleton to exist. Its action
        /// is stored before the show so that the finished callback finds it.
        /// </summary>
        public static void Show(string placement, Action rewardedAction)
        {
            Instance.rewarded = rewardedAction;
            Appodeal.show(Appodeal.REWARDED_VIDEO, placement);
        }

        public void ClearRewardedVideoActions()
        {
            rewardedLoaded = rewardedFailed = rewarded = null;
        }

        public void CacheInterstitialAd()
        {
            Appodeal.cache(Appodeal.INTERSTITIAL);
        }

        public void ShowInterstitialAd()
        {
            if (Appodeal.isLoaded(Appodeal.INTERSTITIAL))
                Appodeal.show(Appodeal.INTERSTITIAL);
        }

        public void onRewardedVideoLoaded(bool precache)
        {
            // The field is cleared before the action runs, so the action can register a new one
            // (for example by calling CacheRewardedVideo again) without losing it afterwards.
            Action action = rewardedLoaded;
            rewardedLoaded = null;
            if (action != null) action();
        }

        public void onRewardedVideoFailedToLoad()
        {
            Action action = rewardedFailed;
            rewardedFailed = null;
            if (action != null) action();
        }

        /// <summary>
        /// This callback and onRewardedVideoClosed are empty. They are here only because the
        /// listener interface requires them.
        /// </summary>
        public void onRewardedVideoShown()
        {
        }

        public void onRewardedVideoFinished(double amount, string name)
        {
            Action action = rewarded;
            rewarded = null;
            if (action != null) action();
        }

        public void onRewardedVideoClosed(bool finished)
        {
        }
    }
}
