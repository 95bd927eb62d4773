/*
 * Shows a loading overlay while the global loading flag is set. It hides the other graphics and
 * updates a progress bar and localized status text each frame. On enable it subscribes to
 * GLOBAL.onLoading, so each new start of loading restarts the display. It then either starts the
 * display at once or asks GLOBAL to reconnect, depending on whether loading is already under way.
 */
using SmartLocalization;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class Loading_view : MonoBehaviour
    {
        public GameObject OtherGraphics;
        public Text progressText;
        public Slider bar;
        public GameObject LoadingGO;

        /// <summary>
        /// Records whether OnEnable subscribed, so that OnDisable unsubscribes only in that case.
        /// </summary>
        bool connected;

        /// <summary>
        /// Seconds the overlay stays up even when loading finishes sooner.
        /// </summary>
        private float minLoadTime = 1.5f;

        private void OnEnable()
        {
            if (GLOBAL.Instance)
            {
                GLOBAL.onLoading += Loading;
                if (GLOBAL.Loading)
                {
                    StartCoroutine(ShowChanges());
                }
                else
                {
                    GLOBAL.Instance.Reconnect();
                }
                connected = true;
            }
        }

        private void OnDisable()
        {
            if (connected)
            {
                connected = false;
                GLOBAL.onLoading -= Loading;
            }
        }

        public void Loading(bool state)
        {
            if (state)
            {
                // Stopping the running display first keeps two coroutines from writing to the bar
                // at once.
                StopAllCoroutines();
                StartCoroutine(ShowChanges());
            }
        }

        public IEnumerator ShowChanges()
        {
            bar.value = 0;

            if(OtherGraphics != null)
            {
                OtherGraphics.SetActive(false);
            }

            if(LoadingGO != null)
            {
                LoadingGO.SetActive(true);
            }

            float timeLeft = minLoadTime;
            // The loop ends only when loading is done and the minimum time has passed.
            while (GLOBAL.Loading || timeLeft > 0)
            {
                timeLeft -= Time.deltaTime;

                progressText.text = LanguageManager.Instance.GetTextValue(GLOBAL.loadingState);
                // Progress is snapped to 5% steps: 0.37 becomes 7.4, which floors to 7 and gives
                // 0.35.
                bar.value = Mathf.FloorToInt(GLOBAL.progress * 20) * 0.05f;

                yield return null;
            }

            if (OtherGraphics != null)
            {
                OtherGraphics.SetActive(true);
            }

            if (LoadingGO != null)
            {
                LoadingGO.SetActive(false);
            }
        }
    }
}
