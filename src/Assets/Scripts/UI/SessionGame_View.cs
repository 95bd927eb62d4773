/*
 * Shows one game session row from the local player's side. It displays the opponent's name, avatar
 * and status, both scores, board size and language, creation time, a countdown and the action
 * buttons that fit the game state. Init must run first, since every other method reads the stored
 * game. While the row is enabled it refreshes its countdown each second through GLOBAL.onSecond.
 * When time runs out it asks SessionsController for fresh data and destroys itself. Most action
 * methods forward to SessionsController and then remove the row.
 */
using SmartLocalization;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class SessionGame_View : MonoBehaviour
    {
        [SerializeField]
        private Text oponentName;
        [SerializeField]
        private Text myScore;
        [SerializeField]
        private Text oponentScore; 
        [SerializeField]
        private RawImage oponentAvatar;
        [SerializeField]
        private Image avatarBackground;
        [SerializeField]
        private Image oponentAvatarFrame;
        [SerializeField]
        private Image flag;
        public Button btn;
        [SerializeField]
        private Text timerTXT;
        [SerializeField]
        private Text langNameTXT;
        public Text started;

        public gameInstance game;

        [SerializeField]
        private GameObject scoreGO;
        [SerializeField]
        private GameObject timerGO;

        /// <summary>
        /// Set in Init for states other than COMPLETED and preSet. TimerWork does nothing while it
        /// is false.
        /// </summary>
        private bool hasTimer;

        [Space]
        [Header("extra menu")]
        public GameObject accept;
        public GameObject decline;
        public GameObject cancel;
        public GameObject capitulate;
        public GameObject remove;
        public GameObject replay;
        public GameObject revenge;
        public GameObject remind;

        public void Init(gameInstance data)
        {
            game = data;

            if (data.gameState != GameState.COMPLETED && data.gameState != GameState.preSet)
            {
                hasTimer = true;
            }

            timerTXT.gameObject.SetActive(hasTimer);

            PlayerDetails pd;

            // Compares ids to decide which side is the opponent, so the local player's score goes
            // into myScore in both branches.
            if (data.challenger._id == UserManager.myInfo.userId)
            {
                pd = data.oponent;
                myScore.text = data.challenger.score.ToString();
                oponentScore.text = data.oponent.score.ToString();
            }
            else
            {
                pd = data.challenger;
                oponentScore.text = data.challenger.score.ToString();
                myScore.text = data.oponent.score.ToString();
            }

            if (langNameTXT != null)
            {
                langNameTXT.text = game.fieldSize + "x" + game.fieldSize + " " + LanguageManager.Instance.GetTextValue(game.lang);
            }

            // A missing flag sprite hides the image instead of showing an empty one.
            flag.sprite = Resources.Load<Sprite>("Flags/" + game.lang);
            if (flag.sprite == null)
            {
                flag.enabled = false;
            }

            oponentName.text = pd.displayName;
            avatarBackground.sprite = pd.isOnline ? User_View.Instance.statusOnline : User_View.Instance.statusOffline;

            if (!string.IsNullOrEmpty(pd.fb_id) && string.IsNullOrEmpty(pd.icon))
            {
                oponentAvatar.texture = FBPPManager.getPP(pd.fb_id);
            }
            else
            {
                oponentAvatar.texture = GLOBAL.Instance.currentServer.GetImage(pd.icon, pd.gender);
            }
            if (oponentAvatarFrame != null)
            {
                oponentAvatarFrame.enabled = !string.IsNullOrEmpty(pd.currentFrame);
                oponentAvatarFrame.sprite = UserManager.GetAvatarFrame(pd.currentFrame);
            }

            // Completed games get replay or revenge plus remove. Running games get capitulate, and
            // remind when it is not the player's move. Other states get cancel or accept and
            // decline, depending on who issued the challenge.
            if (data.gameState == GameState.COMPLETED)
            {
                if (data.winner == UserManager.myInfo.userId)
                {
                    replay.SetActive(true);
                }
                else
                {
                    revenge.SetActive(true);
                }

                remove.SetActive(true);
            }
            else if (data.gameState == GameState.RUNNING)
            {
                capitulate.SetActive(true);

                if (!data.MyMove)
                {
                    remind.SetActive(true);
                }

                // Remind stays disabled until the stored lastReminded time has passed.
                remind.GetComponent<Button>().interactable = data.lastReminded < GLOBAL.CurrentTimeSeconds;
            }
            else
            {
                if (data.challenger._id == UserManager.myInfo.userId)
                {
                    cancel.SetActive(true);
                }
                else
                {
                    decline.SetActive(true);
                    accept.SetActive(true);
                }
            }
            
            // CreationTime is read as Unix seconds and shown in local time.
            DateTime creationTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(game.CreationTime).ToLocalTime();
            started.text = creationTime.ToShortDateString() + "\n" + creationTime.ToShortTimeString();

            TimerWork();
        }

        public void Remind()
        {
            long now = GLOBAL.CurrentTimeSeconds;
            // Blocks further reminders for 600 seconds (ten minutes) in the local copy of the
            // game.
            game.lastReminded = now + 600;
            remind.GetComponent<Button>().interactable = false;
            GLOBAL.Instance.currentServer.SendReminder(game._id);
            Alert.ShowAlert("remindSent");
        }

        void TimerWork()
        {
            if (hasTimer)
            {
                float time;

                // A value of -1 means no open-based expiry. The value is divided by 1000 before
                // the current second is subtracted, so it is treated as milliseconds. Otherwise
                // expires is used directly.
                if (game.challenger.challengeExpiresAfterOpen != -1)
                {
                    time = Mathf.FloorToInt(game.challenger.challengeExpiresAfterOpen / 1000 - GLOBAL.CurrentTimeSeconds);
                }
                else if (game.oponent.challengeExpiresAfterOpen != -1)
                {
                    time = Mathf.FloorToInt(game.oponent.challengeExpiresAfterOpen / 1000 - GLOBAL.CurrentTimeSeconds);
                }
                else
                {
                    time = game.expires;
                }

                if (time > 0f)
                {
                    // For example, 7384 gives 2 h and 184 / 60 = 3 min, while 125 gives 2 min 5 s.
                    // Exactly 3600 falls into the minute branch as 60 min 0 s.
                    if (time > 3600)
                    {
                        int hours = Mathf.FloorToInt(time / 3600);
                        int minutes = Mathf.FloorToInt((time % 3600) / 60);
                        timerTXT.text = string.Format(LanguageManager.Instance.GetTextValue("time/HM"), hours, minutes);
                    }
                    else if (time > 60)
                    {
                        int minutes = Mathf.FloorToInt(time / 60);
                        int seconds = Mathf.FloorToInt(time % 60);
                        timerTXT.text = string.Format(LanguageManager.Instance.GetTextValue("time/MS"), minutes, seconds);
                    }
                    else
                    {
                        timerTXT.text = string.Format(LanguageManager.Instance.GetTextValue("time/S"), Mathf.FloorToInt(time));
                    }
                }
                else
                {
                    // An expired row asks SessionsController to reload its data and then removes
                    // itself.
                    SessionsController.Instance.GetData();
                    Destroy(gameObject);
                }
            }
        }

        public void AcceptChallenge()
        {
            // Accept and decline both destroy the row at once, without waiting for a result.
            SessionsController.Instance.AcceptChallenge(game._id);
            Destroy(gameObject);
        }
        public void DeclineChallenge()
        {
            SessionsController.Instance.DeclineChallenge(game._id);
            Destroy(gameObject);
        }

        public void OpenChallenge()
        {
            if (game.gameState == GameState.COMPLETED)
            {
                GameOver.Show(game);
            }
            else
            {
                // An unfinished 7x7 game can be opened only on the player's own move.
                if (game.fieldSize == 7 && !game.MyMove)
                {
                    Alert.ShowAlert("Menu/7x7OveviewIsProhibited", true, 3);
                    return;
                }

                // Accepting an incoming challenge in the default state needs at least one free
                // slot. A challenger opening their own challenge does not need one.
                if (game.gameState == default(GameState) && game.challenger._id != UserManager.myInfo.userId && UserManager.Instance.extra.FreeSlots <= 0)
                {
                    Alert.ShowAlert("Error/ErrorBusySlotsOnAccept", true, 3);
                    return;
                }

                SessionsController.Instance.OpenGame(game);
            }
            
        }

        public void CloseChallenge()
        {
            SessionsController.Instance.CloseChallenge(game._id);
        }

        public void Replay()
        {
            string oponentID;
            if (game.challenger._id == UserManager.myInfo.userId)
            {
                oponentID = game.oponent._id;
            }
            else
            {
                oponentID = game.challenger._id;
            }

            // A winner starts an "overhit" rematch and a loser a "revenge" one. turnLimit is
            // divided by 60 and floored, so 86400 becomes 1440.
            if (game.winner == UserManager.myInfo.userId)
            {
                SessionsController.Instance.StartChallenge(oponentID, game.lang, game.fieldSize, Mathf.FloorToInt(game.turnLimit * 1f / 60), "overhit");
            }
            else
            {
                SessionsController.Instance.StartChallenge(oponentID, game.lang, game.fieldSize, Mathf.FloorToInt(game.turnLimit * 1f / 60), "revenge");
            }

            // Once the new challenge is requested, the finished game is closed and this row
            // destroyed.
            CloseChallenge();
            Destroy(gameObject);
        }

        public void ShowPlayer()
        {
            // Opens the other side's profile, using the same id comparison as Init.
            if (game.challenger._id == UserManager.myInfo.userId)
            {
                UserProfile_view.ShowProfile(game.oponent._id);
            }
            else
            {
                UserProfile_view.ShowProfile(game.challenger._id);
            }
        }

        public void Capitulate()
        {
            // The resign request is sent only from the confirm callback. The empty second callback
            // leaves the game untouched.
            Alert.ShowAlert("Alert/Resign", true, 2, () => {
                SessionsController.Instance.Capitulate(game._id);
            }, () => {

            });
        }

        public void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable stops hidden or destroyed rows from
            // ticking.
            GLOBAL.onSecond += TimerWork;
        }

        public void OnDisable()
        {
            GLOBAL.onSecond -= TimerWork;
        }
    }
}
