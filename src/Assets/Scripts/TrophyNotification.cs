/*
 * Shows leaderboard results in a single popup. ShowResults returns early until the tutorial is
 * finished. Otherwise it creates the popup from a Resources prefab under the first Canvas found,
 * adds one row per result and records the time of showing in PlayerPrefs. Each row shows the
 * tournament name, the last rank, the coins won and, when one can be loaded, a trophy sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

namespace Galranix
{
    public class TrophyNotification : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private Transform parentForResults;

        [SerializeField]
        private Candidate prefab;
        private static TrophyNotification instance;

        #endregion Fields

        #region Methods

        public static void ShowResults(Dictionary<string, LeaderBoardEntry> results)
        {
            if (!Tutorial.Instance.TutorialFinished)
            {
                return;
            }

            // The popup is created once and reused; after Close destroys it, the static field
            // compares equal to null in Unity, so the next call creates a new one.
            if (instance == null)
            {
                instance = Instantiate(Resources.Load<TrophyNotification>("BottomModules/Lb_Results"), FindObjectOfType<Canvas>().transform);
            }

            instance.Show(results);
            // Stores the current time in seconds as text under "lastShown" and saves at once.
            PlayerPrefs.SetString("lastShown", GLOBAL.CurrentTimeSeconds.ToString());
            PlayerPrefs.Save();
        }

        private void Show(Dictionary<string, LeaderBoardEntry> results)
        {
            foreach (KeyValuePair<string, LeaderBoardEntry> item in results)
            {
                var candidate = Instantiate(prefab, parentForResults);

                string tournamentName = item.Key;

                if (GLOBAL.Instance.lbConfigs.ContainsKey(tournamentName))
                {
                    // Known tournaments show a localized name and the number before the current
                    // one, so tNumber 5 is shown as №4.
                    tournamentName = string.Format("{0} №{1}", LanguageManager.Instance.GetTextValue("Ratings/" + GLOBAL.Instance.lbConfigs[tournamentName]._id), GLOBAL.Instance.lbConfigs[tournamentName].tNumber - 1);
                }
                else
                {
                    // Unknown keys are logged and shown as the raw key.
                    Debug.Log(tournamentName);
                }
                candidate.username.text = tournamentName;
                candidate.rankTxt.text = LanguageManager.Instance.GetTextValue("TN/lastPos");
                candidate.rankNumberTxt.text = item.Value.rank.ToString();

                candidate.scoreTxt.text = "+" + item.Value.coins;
                if (!string.IsNullOrEmpty(item.Value.trophy))
                {
                    Sprite _trophy = Resources.Load<Sprite>("Trophies/" + item.Value.trophy);
                    // A missing sprite keeps the prefab's default trophy image.
                    if (_trophy != null)
                    {
                        candidate.trophy.sprite = _trophy;
                    }
                }
            }

            SoundManager.PlayOnce("Win");
        }

        public void Close()
        {
            Destroy(gameObject);
        }

        #endregion Methods
    }
}
