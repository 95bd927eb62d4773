/*
 * Shows one tournament leaderboard at a time, chosen by type id from GLOBAL.Instance.lbConfigs,
 * with localized texts, a countdown and a scroll list of ranked entries. ShowLB loads a config
 * into currenConfig, and ShowPrevious switches between the running and the previous tournament
 * before ShowEntries fetches data. Each fetch first draws any cached LeaderboardSet on the config
 * and then asks GameSparks for fresh data. Every response is cached, but it is drawn only if the
 * snapshot of config and view taken before the request still matches. TimerOn runs on every
 * GLOBAL.onSecond and reloads the tournaments once the countdown reaches zero. Two entries in the
 * GLOBAL dialog list, one for the list and one for a single board, decide what Escape closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace Galranix
{
    public class Leaderboards : BottomModule
    {
        #region Variables
        public enum lbType { last5, OnTop, powerPlayer, triumf, bestPlayer }

        [Serializable]
        public class Lb_info
        {
            public lbType type;
            public string smartTitle;
            public string keyScore;
            public string smartDescription;
            public string codePreviousWeek;
            /// <summary>
            /// Defaults to "bestPlayer" unless overwritten by serialized data.
            /// </summary>
            public string codeRT = "bestPlayer";
            public long tournamentNumber;
            public long expirationTime;
            public bool hasPrevious;
            public UnityEngine.Sprite image;
        }

        public Text lb_name;
        public Text lbTopDescription;
        public Text lbDescription;
        public Text lbBottomDescription;
        public Text lbNumber, lbTimer;
        public Image lb_Image;
        public Transform parent;

        public Lb_Config currenConfig;
        public GameObject tabs;

        /// <summary>
        /// Number of rows asked for in each leaderboard request.
        /// </summary>
        public int entriesAtOnce;

        public Candidate candidate;
        /// <summary>
        /// Row that shows the local player's own rank, kept apart from the instantiated rows.
        /// </summary>
        public Candidate myCandy;

        public Button FirstBTN;
        public ScrollRect LeaderboardScroll;

        /// <summary>
        /// True while the running tournament is shown and false while the previous one is;
        /// ShowEntries and TimerOn both branch on it.
        /// </summary>
        private bool showCurrent = true;
        public GameObject MiddlePanel;

        #endregion

        #region Entry
        public void ShowLB(string typeLb)
        {
            // An unknown type id leaves the dialog unchanged.
            if (GLOBAL.Instance.lbConfigs.ContainsKey(typeLb))
            {
                // A value of 1 scrolls the list back to the top for the new board.
                LeaderboardScroll.verticalNormalizedPosition = 1;
                CleanScroll();
                currenConfig = GLOBAL.Instance.lbConfigs[typeLb];
                // All four texts use localization keys built from the type id, such as "Ratings/"
                // + typeLb for the title.
                lbTopDescription.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Ratings/Description/Top/" + typeLb);
                lbDescription.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Ratings/Description/"+typeLb);
                lbBottomDescription.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Ratings/Description/Bot/" +typeLb);
                lb_name.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Ratings/" + typeLb);
                if (currenConfig.hasPrevious)
                {
                    lbNumber.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("Ratings/Challenge"), currenConfig.tNumber);
                    // Fills the timer text at once instead of waiting for the next onSecond tick.
                    TimerOn();
                }
                else
                {
                    lbTimer.text = string.Empty;
                }
                lb_Image.sprite = Resources.Load<Sprite>("LB/icons/" + typeLb);
                if (tabs != null)
                {
                    // The current/previous tabs appear only for boards that have a previous
                    // tournament.
                    tabs.SetActive(currenConfig.hasPrevious);
                }
                // Runs the first tab button's click handlers as if it had been pressed.
                FirstBTN.onClick.Invoke();
                GLOBAL.Instance.AddDialogToList(Constants.Dialog_SingleLeaderboard);
            }
        }

        #endregion

        public void OnEnable()
        {
            // TimerOn is subscribed only while the object is enabled, so a hidden dialog never
            // updates or reloads.
            GLOBAL.onSecond += TimerOn;
            GLOBAL.Instance.AddDialogToList(Constants.Dialog_Leaderboards);
        }

        public void OnDisable()
        {
            GLOBAL.onSecond -= TimerOn;
            GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_Leaderboards);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // The single board is checked first, so Escape backs out from a board to the list
                // before it closes the whole dialog.
                if (GLOBAL.Instance.IsDialogLast(Constants.Dialog_SingleLeaderboard))
                {
                    GameObject.Find("LB").SetActive(false);
                    MiddlePanel.SetActive(true);
                    GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_SingleLeaderboard);
                }
                else if (GLOBAL.Instance.IsDialogLast(Constants.Dialog_Leaderboards))
                {
                    GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_Leaderboards);
                    Close();                    
                }
            }
        }

        public void CloseSingleLeaderboard()
        {
            GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_SingleLeaderboard);

        }

        #region LB Work
        public void TimerOn()
        {
            if (currenConfig != null)
            {
                if (currenConfig.hasPrevious && showCurrent)
                {
                    // Treats expiresAt as milliseconds and converts it to seconds before
                    // subtracting the current time.
                    float time = (float)((currenConfig.expiresAt * 0.001) - GLOBAL.CurrentTimeSeconds);
                    if (time > 0)
                    {
                        // Over an hour uses hours and minutes: 5400 s gives 1 h 30 min. From 61 s
                        // up to exactly 3600 s it uses minutes and seconds, so 3600 s shows as 60
                        // min 0 s, and 90 s shows as 1 min 30 s.
                        if (time > 60*60)
                        {
                            int hours = Mathf.FloorToInt(time / 3600);
                            int minutes = Mathf.FloorToInt(time % 3600 / 60);
                            lbTimer.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("time/HM"), hours, minutes);
                        }
                        else
                        if (time > 60)
                        {
                            int minutes = Mathf.FloorToInt(time / 60);
                            int seconds = Mathf.FloorToInt(time % 60);
                            lbTimer.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("time/MS"), minutes, seconds);
                        }
                        else
                        {
                            int seconds = Mathf.FloorToInt(time);
                            lbTimer.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("time/S"), seconds);
                        }
                    }
                    else
                    {
                        lbTimer.text = "<color=#E00C0C>FINISHED</color>";
                        // Clearing hasPrevious stops this branch from firing on the next tick
                        // while the reload is pending.
                        currenConfig.hasPrevious = false;
                        // After the tournaments reload, the board is rebuilt by its id from the
                        // refreshed configs.
                        GLOBAL.Instance.loadTournaments(() => ShowLB(currenConfig._id));
                    }
                }
            }
        }

        public void ShowPrevious(bool prev)
        {
            if (currenConfig.hasPrevious && prev)
            {
                showCurrent = false;
                // The previous tournament is numbered one below the current tNumber, and its timer
                // shows a fixed finished label.
                lbNumber.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("Ratings/Challenge"), currenConfig.tNumber - 1);
                lbTimer.text = "<color=#E00C0C>FINISHED</color>";
            }
            else
            {
                showCurrent = true;
                lbNumber.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("Ratings/Challenge"), currenConfig.tNumber);
                
            }
            ShowEntries();
        }

        public void ShowEntries()
        {
            // Snapshots taken before any request; each callback compares them with the live fields
            // to drop responses for a board or tab the user has since left.
            Lb_Config tempLb = currenConfig;
            bool tempCurrent = showCurrent;
            if (!showCurrent)
            {
                if (tempLb.previousLB != null)
                {
                    ShowGuys(tempLb.previousLB);
                }
                // Asks for the "_Results" board of this id with entriesAtOnce rows from offset 0;
                // the reply is always cached on the config but is drawn only if it is still
                // relevant.
                new LogEventRequest().SetEventKey("PreviousLB").SetEventAttribute("LB_ID", tempLb._id + "_Results").SetEventAttribute("entries", entriesAtOnce).SetEventAttribute("shift",0).Send((LogEventResponse s) => { tempLb.previousLB = JsonUtility.FromJson<LeaderboardSet>(s.ScriptData.GetGSData("entries").JSON); if (showCurrent == tempCurrent && tempLb == currenConfig) { ShowGuys(tempLb.previousLB); } }, (LogEventResponse er) => Debug.Log(er.JSONString));
            }
            else
            {
                if (tempLb.currentLB!=null)
                {
                    ShowGuys(tempLb.currentLB);
                }

                new LeaderboardsEntriesRequest().SetLeaderboards(new List<string>() { currenConfig._id}).Send((response) =>
                {
                    // A stale reply is dropped without caching, unlike the two other requests.
                    if (showCurrent != tempCurrent || tempLb != currenConfig) return;
                    if (!response.HasErrors)
                    {
                        List<object> myEntries = ((IDictionary<string, object>)response.BaseData.BaseData)[currenConfig._id] as List<object>;
                        // The first entry for this board gives the player's rank and sumScore,
                        // with the score 0 when sumScore is missing.
                        if (myEntries.Count > 0)
                        {
                            LeaderBoardEntry me = new LeaderBoardEntry();
                            me._id = UserManager.myInfo.userId;
                            me.displayName = UserManager.myInfo.displayName;
                            Dictionary<string, object> entry = myEntries[0] as Dictionary<string, object>;
                            me.rank = long.Parse(entry["rank"].ToString());
                            me.score = entry.ContainsKey("sumScore") ? int.Parse(entry["sumScore"].ToString()) : 0;
                            myCandy.SetupLB(me);
                        }
                        else
                        {
                            LeaderBoardEntry me = new LeaderBoardEntry();
                            me.displayName = UserManager.myInfo.displayName;
                            me._id = UserManager.myInfo.userId;
                            // A rank of -1 marks a player who has no entry on this board.
                            me.rank = -1;
                            myCandy.SetupLB(me);
                        }                       
                    }
                    else 
                    {
                        Debug.Log("Errors getting single entry: " + response.Errors.JSON);
                    }
                });
                new LeaderboardDataRequest().SetEntryCount(entriesAtOnce).SetLeaderboardShortCode(currenConfig._id).Send((response) =>
                {
                    LeaderboardSet tempSet = new LeaderboardSet();
                    tempSet.guys = new List<LeaderBoardEntry>();
                    string tempKey = tempLb.keyScore;
                    // The score is read from the config's keyScore field and stays at its default
                    // when that field is missing or not an int.
                    foreach (var entry in response.Data)
                    {
                        LeaderBoardEntry me = new LeaderBoardEntry();
                        me.displayName = entry.UserName;
                        me._id = entry.UserId;
                        me.rank = entry.Rank.HasValue ? entry.Rank.Value : -1;
                        if (entry.BaseData.ContainsKey(tempKey))
                            if (entry.BaseData.GetInt(tempKey).HasValue)
                                me.score = entry.BaseData.GetInt(tempKey).Value;
                        // If the player is among the top rows, that entry also becomes the set's
                        // myInfo for the own-rank row.
                        if (entry.UserId == UserManager.myInfo.userId) tempSet.myInfo = me;
                        tempSet.guys.Add(me);
                    }
                    tempLb.currentLB = tempSet;
                    if (showCurrent == tempCurrent && tempLb == currenConfig) { ShowGuys(tempSet);  }
                }, (er) => Debug.Log(er.Errors.JSON));
            }

        }

        void ShowGuys(LeaderboardSet guys)
        {
            CleanScroll();
            if (guys.guys!=null)
            {
                // Rows are sorted by ascending rank before they are drawn, and the sorted list
                // replaces the one stored in the set.
                guys.guys = guys.guys.OrderBy(x => x.rank).ToList();
                for (int i = 0; i < guys.guys.Count; i++)
                {
                    Candidate tempGuy = Instantiate(candidate, parent);
                    LeaderBoardEntry info = guys.guys[i];
                    tempGuy.SetupLB(info);
                    for (int j = 0; j < currenConfig.trophies.Count; j++)
                    {
                        // The first tier in trophies order whose rank or rankPercent the entry
                        // meets wins, and the break stops later tiers: with tier ranks 1, 3, 10,
                        // rank 2 gets the second tier.
                        if (info.rank <= currenConfig.trophies[j].rank || info.rankPercent < currenConfig.trophies[j].rankPercent)
                        {
                            tempGuy.bg.sprite = Resources.Load<Sprite>("LB/bgs/" + currenConfig.trophies[j].bg);
                            // Trophy icons appear only on boards with a previous tournament and
                            // only when the named sprite loads.
                            if (currenConfig.hasPrevious)
                            {
                                if (!string.IsNullOrEmpty(currenConfig.trophies[j].trophy))
                                {
                                    tempGuy.trophy.sprite = Resources.Load<Sprite>("Trophies/" + currenConfig.trophies[j].trophy);
                                    if (tempGuy.trophy.sprite != null)
                                    {
                                        tempGuy.trophy.SetNativeSize();
                                        tempGuy.trophy.gameObject.SetActive(true);
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
                if (guys.myInfo != null)
                {
                    // An own entry without an id is not shown, so a missing id leaves the own-rank
                    // row as it was.
                    if (!string.IsNullOrEmpty(guys.myInfo._id))
                    {
                        myCandy.SetupLB(guys.myInfo);
                    }
                }
            }
            
        }

        #endregion

        public void CleanScroll()
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                // Destroy takes effect after the current frame, so childCount stays the same while
                // this loop runs and every child is reached.
                Destroy(parent.GetChild(i).gameObject);
            }
        }
    }
}
