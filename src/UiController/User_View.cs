/*
 * Runs the menu's player header and the first-time registration form. On enable it fills the top
 * bar from UserManager data and subscribes to account, per-second and loading events. Once the
 * tutorial is done, it may open a rate-game or low-resources dialog; OnDisable removes the same
 * subscriptions. The name form checks each typed name with the server before showing the enter
 * button, and Send stores gender and name. UpdateTimers refreshes the power league countdown every
 * second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class User_View : MonoBehaviour
    {
        public GameObject loginScreen;
        public GameObject socialGO;

        /// <summary>
        /// curName holds the first word of the typed name; SetName's server callback compares
        /// against it to drop stale replies.
        /// </summary>
        [Header("Username Block")]
        string curName = string.Empty;
        string gender = "male";
        /// <summary>
        /// Names shorter than this are not checked with the server.
        /// </summary>
        int minLength = 3;
        public Button enterBtn;
        public GameObject smallUsernameGO;

        public Text notUniqueName;

        public Texture2D playerAvatar;
        private Texture2D defAvatar;
        [Header("Top Bar")]
        public RawImage[] playerAvatars;
		public Text playerName;
        public Image avatarFrame;
        public Text coinsAmount,diamondsAmount, paperAmount, rocksAmount, scissorsAmount, SlotsAmount;
        public Image powerImage;
        public Text powerTxt;
        public Text versionNumber;

        [SerializeField] private RectTransform menuObject;

        /// <summary>
        /// Set in Awake, so it refers to the User_View that woke last.
        /// </summary>
        public static User_View Instance;

        [SerializeField]
        public Sprite statusOnline;

        [SerializeField]
        public Sprite statusOffline;

        [SerializeField] 
        public Sprite statusNeutral;

        [SerializeField]
        public GameObject DialogRateGame;

        [SerializeField]
        public GameObject DialogLowResources;

        [SerializeField]
        public GameObject DialogSlotGift;

        [SerializeField] 
        public Sprite DefaultMaleAvatar;

        [SerializeField] 
        public Sprite DefaultFemaleAvatar;

        /// <summary>
        /// While true, OnEnable skips the rate dialog, but the low-resources dialog can still open.
        /// </summary>
        public bool IsStarNotificationActive = false;

        private void Awake()
        {
            Instance = this;
        }
		public void OnEnable () {
            // Without GLOBAL.Instance nothing is refreshed or subscribed, and OnDisable returns
            // early the same way.
            if (GLOBAL.Instance == null)
            {
                return;
            }

			AccountUpdate();
            UserManager.onDetailsChanged += AccountUpdate;
			GLOBAL.onSecond += UpdateTimers;
            GLOBAL.onLoading += TutorialEvent;
            
            if (GLOBAL.Instance.lbConfigs != null)
            {
                UpdateTimers();
            }
            // Sends the first two characters of the stored UILANG value. The flag is set only in
            // the first callback, so until that runs the update is sent again on each enable.
            if (PlayerPrefs.GetString(Constants.PP_LanguageUpdatedOnce, "false") == "false")
            {
                GLOBAL.Instance.currentServer.UpdateLanguage(
                        PlayerPrefs.GetString("UILANG").Substring(0, 2),
                        success =>
                        {
                            PlayerPrefs.SetString(Constants.PP_LanguageUpdatedOnce, "true");
                        },
                        null);
            }

            if (SingltonManager<Tutorial>.Instance.TutorialFinished)
            {
                // The rate dialog takes precedence; the low-resources dialog is considered only
                // when the rate dialog is not opened.
                if (!IsStarNotificationActive && IsRateGameDialogNeeded())
                {
                    Instantiate(DialogRateGame, GameObject.Find("Canvas").transform);
                }
                else if (IsLowResourcesDialogNeeded())
                {
                    GameObject _DialogLowResources = Instantiate(DialogLowResources, GameObject.Find("Canvas").transform);
                    _DialogLowResources.GetComponent<LowResourcesScreen>().InitScreen();
                }
            }
        }
		public void OnDisable () {
            if (GLOBAL.Instance == null)
            {
                return;
            }
			UserManager.onDetailsChanged -= AccountUpdate;
			GLOBAL.onSecond -= UpdateTimers;
            GLOBAL.onLoading -= TutorialEvent;
		}

        /// <summary>
        /// True only when the player has not declined for good, has at least one win, the stored
        /// next-show time is absent or past, and a turn was just made.
        /// </summary>
        private bool IsRateGameDialogNeeded()
        {
            if (PlayerPrefs.GetString(Constants.PP_NeverRateGame, "false") == "true")
            {
                return false;
            }
            if (PlayerPrefs.GetString(Constants.PP_HaveOneWin, "false") == "false")
            {
                return false;
            }
            // "DialogNeverShown" marks that no time is stored, which lets the dialog show at once.
            string timeOfNextShowStr = PlayerPrefs.GetString(Constants.PP_TimeOfNextRateDialog, "DialogNeverShown");
            if (timeOfNextShowStr != "DialogNeverShown")
            {
                DateTime timeOfNextShow = DateTime.Parse(timeOfNextShowStr);
                if (timeOfNextShow > DateTime.Now)
                {
                    return false;
                }
            }

            if (PlayerPrefs.GetString(Constants.PP_JustMadeATurn, "false") == "false")
            {
                return false;
            }
            
            return true;
        }

        private bool IsLowResourcesDialogNeeded()
        {
            string timeOfNextShowStr = PlayerPrefs.GetString(Constants.PP_TimeOfNextLowResourcesDialog, "DialogNeverShown");
            if (timeOfNextShowStr != "DialogNeverShown")
            {
                DateTime timeOfNextShow = DateTime.Parse(timeOfNextShowStr);
                if (timeOfNextShow > DateTime.Now)
                {
                    return false;
                }
            }
            if (PlayerPrefs.GetString(Constants.PP_JustMadeATurn, "false") == "false")
            {
                return false;
            }
            if (UserManager.myInfo == null || UserManager.Instance.extra == null || UserManager.myInfo.currencies == null)
            {
                return false;
            }

            // Any single resource below its threshold is enough, e.g. 800 coins with power and all
            // three hands at 200 returns true.
            List<LowResourceName> lowResourcesNames = new List<LowResourceName>();

            if (UserManager.myInfo.currencies.coins < 1000)
            {
                lowResourcesNames.Add(LowResourceName.Coin);
            }
            if (UserManager.Instance.extra.power < 100)
            {
                lowResourcesNames.Add(LowResourceName.Power);
            }
            if (UserManager.myInfo.currencies.rocks < 100)
            {
                lowResourcesNames.Add(LowResourceName.Rock);
            }
            if (UserManager.myInfo.currencies.scissors < 100)
            {
                lowResourcesNames.Add(LowResourceName.Scissors);
            }
            if (UserManager.myInfo.currencies.papers < 100)
            {
                lowResourcesNames.Add(LowResourceName.Paper);
            }

            return lowResourcesNames.Count > 0;
        }

        /// <summary>
        /// Clears PP_JustMadeATurn once checked, so one turn triggers this only once; it returns
        /// true only when no slots are free and none has been gifted.
        /// </summary>
        private bool IsSlotGiftNeeded()
        {

            if (PlayerPrefs.GetString(Constants.PP_JustMadeATurn, "false") == "false")
            {
                return false;
            }
            PlayerPrefs.SetString(Constants.PP_JustMadeATurn, "false");

            Debug.Log("GIST NEEDD: " + (UserManager.Instance.extra.FreeSlots == 0 && !UserManager.Instance.extra.IsSlotGifted));

            return UserManager.Instance.extra.FreeSlots == 0 && !UserManager.Instance.extra.IsSlotGifted;
            
        }

		/// <summary>
		/// Fires the Registered tutorial action once loading has ended (state false) and the player
		/// has a display name.
		/// </summary>
		public void TutorialEvent(bool state){			
			if(!state && !string.IsNullOrEmpty(UserManager.myInfo.displayName)){
				Tutorial.ActionTutorial("Registered");
			}
		}
        void Start(){
            versionNumber.text = "v." + Application.version;
            playerAvatar = GLOBAL.Instance.currentServer.GetImage(string.Empty, "male");
        }

		public void AccountUpdate() {
			// An empty display name means the player is not registered yet: the login screen is
			// shown and the top bar counts are left as they are.
			bool needRegisterCanvas = string.IsNullOrEmpty(UserManager.myInfo.displayName);
			if (loginScreen != null) {
				loginScreen.SetActive(needRegisterCanvas);
			}
            if(UserManager.Instance != null){
                // A Facebook id with no custom icon uses the Facebook profile picture; otherwise
                // the server image for icon and gender is used.
                if (!string.IsNullOrEmpty(UserManager.Instance.extra.fb_id) && string.IsNullOrEmpty(UserManager.Instance.extra.icon))
                {
                    playerAvatar = FBPPManager.getPP(UserManager.Instance.extra.fb_id);
                }
                else
                {
                    playerAvatar = GLOBAL.Instance.currentServer.GetImage(UserManager.Instance.extra.icon, UserManager.Instance.extra.gender);
                }
                if(!string.IsNullOrEmpty(UserManager.Instance.extra.currentFrame)){
                    avatarFrame.sprite = UserManager.GetAvatarFrame(UserManager.Instance.extra.currentFrame);
                    avatarFrame.enabled = true;
                }else{
                    avatarFrame.enabled = false;
                }
            }  
			if (!needRegisterCanvas) {
				SetAvatar();		
				playerName.text = UsernameForm(UserManager.myInfo.displayName);
                coinsAmount.text = UserManager.myInfo.currencies.coins.ToString();
                diamondsAmount.text = UserManager.Instance.extra.power.ToString();
                paperAmount.text = UserManager.myInfo.currencies.papers.ToString();
                rocksAmount.text = UserManager.myInfo.currencies.rocks.ToString();
                scissorsAmount.text = UserManager.myInfo.currencies.scissors.ToString();
                // The localized slotValue pattern receives free slots first and max slots second.
                SlotsAmount.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("slotValue"), 
                                                 UserManager.Instance.extra.FreeSlots, UserManager.Instance.extra.MaxSlots);
			}
			// Runs the tutorial check with the current loading state, so registration is detected
			// here as well as on the loading event.
			TutorialEvent (GLOBAL.Loading);
		}

        void SetAvatar(){
            foreach (RawImage img in playerAvatars){
                if (img != null)
                {
                    img.texture = playerAvatar;
                }
            }
        }
		public void SetName(string newName) {
			// Only the text before the first space is kept, e.g. "Ann Lee" becomes "Ann"; the
			// warning and enter button stay hidden until a server reply clears the name.
			curName = string.IsNullOrEmpty (newName) ? newName : newName.Split (' ') [0];
			notUniqueName.gameObject.SetActive (false);
			enterBtn.gameObject.SetActive (false);
			if (!string.IsNullOrEmpty (curName)) {
				if (curName.Length >= minLength) {
					string asked = curName;
					GLOBAL.Instance.currentServer.FindByName (curName, 
						response => {
							// asked captures the name at request time; if the player has typed on
							// since, e.g. from "Alic" to "Alice", the older reply is ignored.
							if (asked != curName) return;
							if (response.Count > 0) {
								notUniqueName.gameObject.SetActive (true);
							} else {
								notUniqueName.gameObject.SetActive (false);
								enterBtn.gameObject.SetActive (true);
							}
						}, 
						fail => {
							Debug.Log(fail);
						}
					);
				}
			}

			// The short-name hint is based on the full input, not on curName.
			if (smallUsernameGO != null)
				smallUsernameGO.SetActive (string.IsNullOrEmpty (newName) || newName.Length < minLength);
		}
		public void Send() {
			UserManager.SetGender (gender);
			UserManager.ChangeDisplayedName (curName);
		}
     
		public void FaceBookConnect(){
			UserManager.Connect_FB (true);
		}

		public void ShowMyProfile()
		{
			UserProfile_view.ShowProfile(UserManager.myInfo.userId);
		}

		public void GenderIsMale(string state){
			gender = state;
			// Only the default avatar follows the gender choice; a custom icon is kept.
			if (string.IsNullOrEmpty(UserManager.Instance.extra.icon)) {
				playerAvatar = GLOBAL.Instance.currentServer.GetImage (string.Empty, gender);
                SetAvatar();
            }
		}

		public void PickAvatar() {
			// SetAvatar here reapplies the texture already set; the picked one is applied in
			// NewAvatar.
			ImageLoader.GetPicture (NewAvatar,256,256,true);
            SetAvatar();
		}	
		
		void NewAvatar(Texture2D texture){
			playerAvatar = texture;
			SetAvatar();
			// Sends the picked texture to the server with the "icon" key.
			GLOBAL.Instance.currentServer.ChangeTexture (playerAvatar, "icon");
		}
        /// <summary>
        /// Shortens a name to first name plus initial: "John Smith" gives "John S.", "John" stays
        /// as is, and "John  Smith" with a double space is returned unchanged because its second
        /// part is empty.
        /// </summary>
        public static string UsernameForm(string initialName) {
			if (string.IsNullOrEmpty (initialName))
				return String.Empty;
            var nameParts = initialName.Split (' ');
            string clearString = initialName;
            if (nameParts.Length > 1 && !string.IsNullOrEmpty(nameParts[1])) 
                clearString = string.Format ("{0} {1}.", nameParts [0], nameParts [1] [0]);

            return clearString;            
        }

        /// <summary>
        /// Maps the sum of the last five scores to a localized level: 0 is NoStats, below 5000
        /// Beginner, below 7500 Normal, below 10000 Good, below 12000 High, else Great; e.g. 8000
        /// gives Good, and any negative sum gives Beginner.
        /// </summary>
        public string GetPlayerLevel(int last5scoresSum)
        {
            string level;

            if (last5scoresSum == 0)
                level = "NoStats";
            else if (last5scoresSum < 5000)
                level = "Beginner";
            else if (last5scoresSum < 7500)
                level = "Normal";
            else if (last5scoresSum < 10000)
                level = "Good";
            else if (last5scoresSum < 12000)
                level = "High";
            else
                level = "Great";

            return SmartLocalization.LanguageManager.Instance.GetTextValue("PlayerLevel/" + level);
        }

		public void UpdateTimers(){
			// Returns until the league configs exist; OnEnable also calls this only when they do.
			if (GLOBAL.Instance.lbConfigs == null) return;
			if (GLOBAL.Instance.lbConfigs.ContainsKey ("PowerLB")) {
                // expiresAt is compared in milliseconds, hence seconds times 1000; e.g. 2.5 days
                // left is 216,000,000 ms, giving a fill of ceil(2.5)/7 = 3/7 and 60 hours in the
                // text.
                float timer = GLOBAL.Instance.lbConfigs["PowerLB"].expiresAt - GLOBAL.CurrentTimeSeconds * 1000;
                if (timer > 0)
                {
                    powerImage.fillAmount = Mathf.CeilToInt(timer / (1000 * 60 * 60 * 24)) * 1f / 7f; //fillAmount are calculated by
                    //day left divided by 7 (all power points in league are given by weeks.), each column fillamount=1/7
                    powerTxt.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("time/H"), Mathf.FloorToInt(timer / (1000 * 60 * 60)));
                }
                else
                {
                    powerTxt.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("time/H"), 0);
                    powerImage.fillAmount = 0;
                }
            } else {
				// Without a PowerLB league the bar is full and the text shows a fixed symbol.
				powerTxt.text = "¥";
				powerImage.fillAmount = 1;
			}
		}
    }


}
