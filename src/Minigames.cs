/*
 * Runs rewarded-video mini games. PlayMiniGame picks the matching MiniGame as CurrentGame and
 * either shows a ready Unity ad at once or shows a loading panel while a rewarded video is cached.
 * While waiting, each GLOBAL.onSecond tick adds one power point and a coroutine rotates localized
 * phrases. Once the video is cached, that count becomes PowerForWaitingRecieved, which the coin
 * branch passes to VideoReward. StopVideoLoading is the shared exit: it hides the panel,
 * unsubscribes the counter, clears ad callbacks, stops the coroutine and drops CurrentGame.
 */
using AppodealAds.Unity.Api;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Galranix
{
    public class Minigames : BottomModule
    {
        /// <summary>
        /// Set in OnEnable, so it points to the most recently enabled instance.
        /// </summary>
        public static Minigames Instance;

        public List<MiniGame> Games = new List<MiniGame>();

        /// <summary>
        /// Survives OnDisable, so a game still waiting for its video resumes when the panel is
        /// enabled again. It is cleared only by StopVideoLoading.
        /// </summary>
        private MiniGame CurrentGame = null;

        [Space]
        [Header("Video Loading Attributes")]
        public GameObject PanelVideoLoading;
        public Image LoadingLogo;
        public Text LoadingText;
        public Text PowerWaitingReward;
        public Button PlayLoadedAd;

        /// <summary>
        /// Counts up once per second while a video loads and is reset to 0 on each start and stop.
        /// </summary>
        public int PowerForWaitingToGo = 0;
        /// <summary>
        /// Snapshot of the waiting count taken when the video is cached. The caps branch sets it to
        /// 15 when the Unity ad was ready.
        /// </summary>
        public int PowerForWaitingRecieved = 0;
        /// <summary>
        /// Must match the number of "Chance/LoadingVideoPhraseN" keys, numbered from 1.
        /// </summary>
        private const int LoadingPhrasesCount = 3;

        private Coroutine loadingPhrasesRoutine;

        /// <summary>
        /// Subscribing to onSecond here and unsubscribing in OnDisable keeps the handler attached
        /// only while the panel is enabled.
        /// </summary>
        public void OnEnable()
        {
            GLOBAL.Instance.AddDialogToList(Constants.Dialog_Chances);
            Instance = this;
            GLOBAL.onSecond += onSeconds;
            onSeconds();
            if (CurrentGame != null)
            {
                CheckVideoLoadingProccedNeeded();
            }
        }

        /// <summary>
        /// The waiting counter and ad callbacks are dropped, but CurrentGame is kept so OnEnable
        /// can resume.
        /// </summary>
        public void OnDisable()
        {
            GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_Chances);
            GLOBAL.onSecond -= onSeconds;
            StopGainingPower();

            AdsManager.Instance.ClearRewardedVideoActions();
        }

        /// <summary>
        /// Escape first cancels a pending video. It closes the panel only when this dialog is the
        /// topmost one in GLOBAL's list.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (PanelVideoLoading.activeSelf)
                {
                    StopVideoLoading();
                }
                else if (GLOBAL.Instance.IsDialogLast(Constants.Dialog_Chances))
                {
                    Close();
                }
            }
        }

        public void onSeconds()
        {
        }

        /// <summary>
        /// gameTypeInt is cast straight to MiniGameType, so it must match the enum's order: 0 for
        /// caps, 1 for coins.
        /// </summary>
        public void PlayMiniGame(int gameTypeInt)
        {
            MiniGameType gameType = (MiniGameType)gameTypeInt;
            CurrentGame = Games.Find(x => x.GameType == gameType);
            switch (gameType)
            {
                case MiniGameType.CapsGiveAway:
                    {
                        // When a Unity ad is ready, it is shown immediately and the loading panel
                        // is skipped.
                        if (Advertisement.IsReady(AdsManager.Instance.UnityAdsPlacementId))
                        {
                            AdsManager.Instance.ShowUnityAd(() =>
                            {
                                // The ready-ad path gives a fixed 15 instead of a waiting-time
                                // amount.
                                PowerForWaitingRecieved = 15;
                                if (CurrentGame.AdditionalGamePrefab != null)
                                {
                                    Instantiate(CurrentGame.AdditionalGamePrefab, transform.root);
                                }
                                StopVideoLoading();
                            }, () =>
                            {
                                StopVideoLoading();
                            });
                            break;
                        }
                        // Otherwise the loading panel starts counting while a rewarded video is
                        // cached. The first callback shows it, and the second only cancels.
                        StartVideoLoading();
                        AdsManager.Instance.CacheRewardedVideo(() =>
                        {
                            StopGainingPower();
                            // The counter stops at cache time, so the reward is the number of
                            // seconds spent waiting; for example, an 8-second load stores 8.
                            PowerForWaitingRecieved = PowerForWaitingToGo;
                            AdsManager.Show("minigame", delegate
                            {
                                if (CurrentGame.AdditionalGamePrefab != null)
                                {
                                    Instantiate(CurrentGame.AdditionalGamePrefab, transform.root);
                                }
                                StopVideoLoading();
                            });
                        }, () =>
                        {
                            StopVideoLoading();
                        });
                        break;
                    }
                case MiniGameType.MonetsGiveAway:
                    if (Advertisement.IsReady(AdsManager.Instance.UnityAdsPlacementId))
                    {
                        AdsManager.Instance.ShowUnityAd(() =>
                        {
                            // Random.Range(0, 3) with integers yields 0, 1 or 2.
                            GLOBAL.Instance.currentServer.VideoReward(Random.Range(0, 3), 15);
                            StopVideoLoading();
                        }, () =>
                        {
                            StopVideoLoading();
                        });
                        break;
                    }
                    StartVideoLoading();
                    AdsManager.Instance.CacheRewardedVideo(() =>
                    {
                        StopGainingPower();
                        PowerForWaitingRecieved = PowerForWaitingToGo;
                        AdsManager.Show("Rewarded", delegate
                        {
                            // This uses the waiting-time amount stored when the video was cached,
                            // not a fixed 15.
                            GLOBAL.Instance.currentServer.VideoReward(Random.Range(0, 3), PowerForWaitingRecieved);
                            StopVideoLoading();
                        });
                    }, () =>
                    {
                        StopVideoLoading();
                    });
                    break;
                // An unknown type leaves CurrentGame null after the Find above.
                default:
                    Debug.Log("Mini game type is invalid");
                    break;
            }
        }

        /// <summary>
        /// CurrentGame must be set first, because its Logo is read here.
        /// </summary>
        public void StartVideoLoading()
        {
            LoadingLogo.sprite = CurrentGame.Logo;
            StartGainingPower();
            loadingPhrasesRoutine = StartCoroutine(VideoLoadingPharsesRoutine());
        }

        /// <summary>
        /// The phrases are fetched once, and then the loop shows each one for 4 seconds in order,
        /// without end, until StopVideoLoading stops the coroutine.
        /// </summary>
        public IEnumerator VideoLoadingPharsesRoutine()
        {
            List<string> phrases = new List<string>();
            WaitForSeconds phraseChangeTime = new WaitForSeconds(4);

            for (int i = 0; i < LoadingPhrasesCount; i++)
            {
                phrases.Add(LanguageManager.Instance.GetTextValue("Chance/LoadingVideoPhrase" + (i + 1)));
            }

            while (true)
            {
                for (int i = 0; i < LoadingPhrasesCount; i++)
                {
                    LoadingText.text = phrases[i];
                    yield return phraseChangeTime;
                }
            }
        }

        /// <summary>
        /// Every ad callback in PlayMiniGame ends here, and so do Escape and cancel.
        /// </summary>
        public void StopVideoLoading()
        {
            PanelVideoLoading.SetActive(false);
            StopGainingPower();
            AdsManager.Instance.ClearRewardedVideoActions();

            PowerForWaitingToGo = 0;
            if (loadingPhrasesRoutine != null)
            {
                StopCoroutine(loadingPhrasesRoutine);
                loadingPhrasesRoutine = null;
            }
            CurrentGame = null;
        }

        /// <summary>
        /// The count restarts at 0, and the per-second handler is added to GLOBAL.onSecond.
        /// </summary>
        public void StartGainingPower()
        {
            PanelVideoLoading.SetActive(true);

            PowerForWaitingToGo = 0;
            GLOBAL.onSecond += GainPowerForWaiting;
        }

        public void GainPowerForWaiting()
        {
            // The field is incremented inside the expression, so the label shows the new value;
            // for example, the first tick shows "+1".
            PowerWaitingReward.text = "+" + (PowerForWaitingToGo += 1);
            PanelVideoLoading.gameObject.GetComponent<playSound>().Play();
        }

        public void StopGainingPower()
        {
            GLOBAL.onSecond -= GainPowerForWaiting;
        }

        /// <summary>
        /// When Appodeal already has a rewarded video, the panel offers a button that replays
        /// PlayMiniGame for the current game type. Otherwise loading starts again.
        /// </summary>
        void CheckVideoLoadingProccedNeeded()
        {
            if (Appodeal.canShow(Appodeal.REWARDED_VIDEO))
            {
                PanelVideoLoading.SetActive(true);
                PlayLoadedAd.interactable = true;
                PlayLoadedAd.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("Chances/Push");
                PlayLoadedAd.onClick.RemoveAllListeners();
                // The listeners are cleared first so that repeated re-enables do not stack several
                // handlers on the button.
                PlayLoadedAd.onClick.AddListener(() => { PlayMiniGame((int)CurrentGame.GameType); });
            }
            else
            {
                StartVideoLoading();
            }
        }

        /// <summary>
        /// The waiting counter is unsubscribed before the base close runs.
        /// </summary>
        public override void Close()
        {
            StopGainingPower();
            base.Close();
        }

        /// <summary>
        /// One Inspector entry per game type. PlayMiniGame looks entries up by GameType, and the
        /// first match wins.
        /// </summary>
        [Serializable]
        public class MiniGame
        {
            public MiniGameType GameType;
            public Button ButtonPlay;
            public Text ButtonPlayText;
            public GameObject AdditionalGamePrefab;
            public Sprite Logo;
        }

        /// <summary>
        /// The order matters because PlayMiniGame receives these values as plain integers.
        /// </summary>
        public enum MiniGameType
        {
            CapsGiveAway, MonetsGiveAway
        }
    }
}
