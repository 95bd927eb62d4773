/*
 * Drives a Unity profile dialog that shows one player's profile (the user's own or someone
 * else's), an edit panel for the user's own name, avatar, background and frame, and a side-by-side
 * comparison with the current user. ShowProfile stores the requested id in the static currentId,
 * sets up the other-player and owner elements through the lazily created Instance, and asks
 * UserManager for the profile with Show as the callback. Show ignores any reply whose _id no
 * longer matches currentId, then fills the widgets and keeps the reply in currentUser, which the
 * statistics, compare, play and language-tab handlers read later. Edits stay in pending fields
 * until Apply sends them, and Escape closes the innermost open layer first.
 */
using SmartLocalization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

namespace Galranix
{
    public class UserProfile_view : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake and by the Instance getter; any newly awakened copy overwrites it.
        /// </summary>
        public static UserProfile_view instance;
        /// <summary>
        /// Cloned once per language into both tab rows; when it is null, each row has only the
        /// "All" tab.
        /// </summary>
        [SerializeField] FromPocket langPrefab;
        /// <summary>
        /// Key of the selected statistics tab, where "All" means totals over every language; Show
        /// resets it to "All" before drawing.
        /// </summary>
        private string currentLanguage = "en";
        /// <summary>
        /// Filled lazily by InitLangTabs with "All" plus one entry per GLOBAL.Instance.langsList
        /// item.
        /// </summary>
        Dictionary<string, FromPocket> langTabs = new Dictionary<string, FromPocket>();
        /// <summary>
        /// Same layout for the compare screen, built on the first CompareScreen call;
        /// languageChanged highlights both rows together.
        /// </summary>
        Dictionary<string, FromPocket> langTabsCompare = new Dictionary<string, FromPocket>();

        /// <summary>
        /// Last profile accepted by Show; null until then, and ShowStats, CompareScreen and Play
        /// dereference it.
        /// </summary>
        ExtraInfo currentUser;

        [Space]
        [Header("Single Player Profile")]
        public GameObject profileWindow;
        public UserInfoStats currentUserShow;
        public GameObject compareBTN;

        /// <summary>
        /// Id of the most recently requested profile; Show drops responses for any other id, and
        /// Awake hides the window while it is empty.
        /// </summary>
        public static string currentId;

        [SerializeField] Transform langParent;
        /// <summary>
        /// Holds the action buttons for someone else's profile; their interactable state follows
        /// the block list.
        /// </summary>
        [SerializeField] GameObject otherPlayer;
        [SerializeField] GameObject otherPlayer2;
        [SerializeField] GameObject panelPlayerStatistics;
        [SerializeField] GameObject ownerElement;
        /// <summary>
        /// Show clicks it programmatically before redrawing the statistics.
        /// </summary>
        [SerializeField] Button statsSingleBtn;

        [SerializeField] public Sprite statusOnline;
        [SerializeField] public Sprite statusOffline;
        [SerializeField] public Sprite statusNeutral;

        [Space]
        [Header("Players comparing")]
        [SerializeField] GameObject compareScreen;
        [SerializeField] Transform compareLangParent;
        /// <summary>
        /// Left and right sides of the compare screen: the current user and the viewed player.
        /// </summary>
        public UserInfoStats myInfo, oponentInfo;
        /// <summary>
        /// Each pair shares one split point: the first bar's anchorMax.x equals the second bar's
        /// anchorMin.x.
        /// </summary>
        public RectTransform winBar, winBar2, pointBar, pointBar2, capitBar, capitBar2, timeOutBar, timeOutBar2;

        [SerializeField] RawImage bgRenderer;

        [Space]
        [Header("Edit")]
        public InputField inputField;
        /// <summary>
        /// First word of the latest name input, the value Apply saves.
        /// </summary>
        public string curName;
        public RawImage avatar;
        /// <summary>
        /// Avatar picked but not yet uploaded; null means no pending change.
        /// </summary>
        public Texture2D avatarTexture;
        public Image avatarFrameEdit;
        /// <summary>
        /// Background picked but not yet uploaded; it is shown only after Apply.
        /// </summary>
        public Texture2D background;
        public GameObject notUniqueName;
        public GameObject smallUsernameGO;
        /// <summary>
        /// True only after the server reported no user with curName and the input has not changed
        /// since.
        /// </summary>
        bool goodName = false;
        public GameObject nextFrameButton;
        public GameObject previousFrameButton;
        /// <summary>
        /// Index into currentAvailableFrames; once that list is non-empty, 0 is the "no frame"
        /// entry.
        /// </summary>
        private int _currentFrameIndex;
        public List<string> currentAvailableFrames;

        public GameObject buyFramesButton;

        [Space]
        [Header("Other")]
        bool comparing = false;
        ProfielDataFilterType filterType = ProfielDataFilterType.stats;
        public Button CompareStatBtn;
        /// <summary>
        /// Toggled by ChangeActiveState; starts false.
        /// </summary>
        bool curShowing = false;

        [SerializeField]
        Transform advParent;
        [SerializeField]
        Adventage_View prefab;
        [SerializeField] GameObject activeAdventage, inActiveAdventage;

        [Space]
        [Header("friends and blocks")]
        [SerializeField] public GameObject addToFriendsGo;
        [SerializeField] public GameObject removeFromFriendsGo;
        [SerializeField] public GameObject addToBlockGo;
        [SerializeField] public GameObject removeFromBlockGo;
        /// <summary>
        /// Lazy accessor: if no instance exists, it loads the "uProfile" prefab from Resources and
        /// clones it under the object named "Canvas". The clone's Awake also assigns instance. It
        /// returns null if the resource is missing, and it needs an active "Canvas" object.
        /// </summary>
        public static UserProfile_view Instance
        {
            get
            {
                if(instance == null)
                {
                    var canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
                    instance = Resources.Load<UserProfile_view>("uProfile");
                    if (instance != null)
                        instance = Instantiate(instance, canvas.transform, false);
                    
                }
                return instance;
            }
        }
        /// <summary>
        /// Subscribes to detail changes so friend and block buttons refresh, and applies the layout
        /// at once instead of waiting for the next rect event.
        /// </summary>
        public void OnEnable()
        {
            UserManager.onDetailsChanged += SetF_B_List;
            GLOBAL.onRectChanged += ChangeViewPort;
            ChangeViewPort(GLOBAL.ScreenRectAspect);
            GLOBAL.Instance.AddDialogToList(Constants.Dialog_Profile);
        }
        /// <summary>
        /// Removes exactly the handlers OnEnable added, so a disabled or destroyed view receives no
        /// further events.
        /// </summary>
        public void OnDisable()
        {
            GLOBAL.onRectChanged -= ChangeViewPort;
            UserManager.onDetailsChanged -= SetF_B_List;
            GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_Profile, true);
        }
        /// <summary>
        /// Ignores the passed rect and only stretches the anchor maximum to the top-right corner.
        /// </summary>
        private void ChangeViewPort(Rect size)
        {
            var rect = GetComponent<RectTransform>();
            rect.anchorMax = new Vector2(1f, 1f);
        }
        /// <summary>
        /// A dialog created with no requested id starts with the profile window hidden; ShowProfile
        /// later sets currentId, and Show reopens the window.
        /// </summary>
        void Awake()
        {
            instance = this;
            
            if (string.IsNullOrEmpty(currentId))
                profileWindow.SetActive(false);
            
        }

        /// <summary>
        /// Loads the current user's data into the edit panel and clears every pending edit, so a
        /// reopened editor never reapplies old picks.
        /// </summary>
        public void EditProfile()
        {
            ExtraInfo data = UserManager.Instance.extra;
            inputField.text = data.displayName;
            // The Facebook picture is used only when no icon is set and an fb_id exists; in every
            // other case the server image for icon and gender is used.
            if (string.IsNullOrEmpty(data.icon) && !string.IsNullOrEmpty(data.fb_id))
            {
                avatar.texture = FBPPManager.getPP(data.fb_id);
            }
            else
            {
                avatar.texture = GLOBAL.Instance.currentServer.GetImage(data.icon, data.gender);
            }

            avatarTexture = null;
            goodName = false;
            background = null;

            //Fil available frames
            currentAvailableFrames = new List<string>();
            // A virtual good counts as a frame if its key contains "frame" and its value, compared
            // in milliseconds, is later than now; the name kept is the part after the first
            // underscore, so "frame_gold" gives "gold".
            foreach (var virtualGood in UserManager.myInfo.virtualGoods)
            {
                if (virtualGood.Key.Contains("frame") &&
                    virtualGood.Value > GLOBAL.CurrentTimeSeconds * 1000)
                {
                    currentAvailableFrames.Add(virtualGood.Key.Split('_')[1]);
                }
            }

            // With no owned frames, the arrows and the frame image are hidden and the frame index
            // is not touched.
            if (currentAvailableFrames.Count == 0)
            {
                nextFrameButton.SetActive(false);
                previousFrameButton.SetActive(false);
                avatarFrameEdit.enabled = false;
            }
            else
            {
                // A leading empty entry makes index 0 mean "no frame": owned ["gold","blue"]
                // becomes ["","gold","blue"]; a current frame of "blue" gives index 2, and an
                // unknown frame gives IndexOf -1, which Max raises to 0.
                currentAvailableFrames.Insert(0, string.Empty);

                // Check if current enabled frame is valid, if found get index from list of available frames
                _currentFrameIndex = !string.IsNullOrEmpty(data.currentFrame)
                    ? Mathf.Max(0, currentAvailableFrames.IndexOf(data.currentFrame))
                    : 0;

                SetAvatarFrameEdit();
            }

            // The buy button stays visible until UserManager reports that every frame is owned.
            buyFramesButton.SetActive(!UserManager.IsAllFramesBought());
        }

        /// <summary>
        /// Keeps only the text before the first space, so "hello world" becomes "hello"; goodName
        /// is cleared at once so Apply cannot save a name until a new check passes.
        /// </summary>
        public void SetName(string newName)
        {
            curName = string.IsNullOrEmpty(newName) ? newName : newName.Split(' ')[0];
            notUniqueName.gameObject.SetActive(false);
            goodName = false;

            // Uniqueness is checked only for names longer than three characters: "abcd" is
            // queried, "abc" is not.
            if (!string.IsNullOrEmpty(curName) && curName.Length > 3)
            {
                string asked = curName;
                GLOBAL.Instance.currentServer.FindByName(curName,
                    (response) =>
                    {
                        // Drops a stale reply whose name was typed before the current one; a
                        // request error is only logged and leaves goodName false.
                        if (asked != curName) return;
                        goodName = response.Count == 0;
                        notUniqueName.gameObject.SetActive(!goodName);
                    },
                    (error) =>
                    {
                        Debug.Log(error);
                    });
            }

            // The short-name hint measures the raw input, not curName: "ab cdef" has length 7, so
            // the hint hides even though curName "ab" is never checked.
            if (smallUsernameGO != null)
                smallUsernameGO.SetActive(string.IsNullOrEmpty(newName) || !(newName.Length > 3));
        }

        /// <summary>
        /// Requests a 208 by 208 picture; it is previewed at once but uploaded only by Apply.
        /// </summary>
        public void PickAvatar()
        {
            ImageLoader.GetPicture((texture) =>
            {
                avatarTexture = texture;
                avatar.texture = texture;
            }, 208, 208, true);
        }

        /// <summary>
        /// Requests a 512 by 104 picture and only stores it; bgRenderer shows it once Apply runs.
        /// </summary>
        public void SetBackground()
        {
            ImageLoader.GetPicture((texture) =>
            {
                background = texture;
            }, 512, 104, false);
        }
        /// <summary>
        /// Steps forward and wraps: with three entries, index 2 goes to 0, the "no frame" entry.
        /// </summary>
        public void NextFrame()
        {
            if(++_currentFrameIndex >= currentAvailableFrames.Count)
                _currentFrameIndex = 0;
            
            SetAvatarFrameEdit();
        }
        /// <summary>
        /// Steps back and wraps: from 0 it goes to the last entry.
        /// </summary>
        public void PreviousFrame()
        {
            if(--_currentFrameIndex < 0)
                _currentFrameIndex = currentAvailableFrames.Count - 1;
            
            SetAvatarFrameEdit();
        }
        /// <summary>
        /// Index 0 hides the frame image; any other index loads the sprite from Resources at
        /// "Iap/frames/" plus the frame name.
        /// </summary>
        public void SetAvatarFrameEdit()
        {
            if (_currentFrameIndex == 0)
            {
                avatarFrameEdit.enabled = false;
                return;
            }
            
            avatarFrameEdit.enabled = true;
            avatarFrameEdit.sprite =
                Resources.Load<Sprite>("Iap/frames/" + currentAvailableFrames[_currentFrameIndex]);
        }

        /// <summary>
        /// Opens the frame store under the "Canvas" object and, when the picker closes, rebuilds
        /// the edit panel so new purchases appear and refreshes the shown frame from the stored
        /// current frame.
        /// </summary>
        public void BuyFrame()
        {
            Instantiate(
                Resources.Load<GameObject>("Store Frame Picker"),
                GameObject.Find("Canvas").GetComponent<Canvas>().transform);

            StoreFramePicker.Instance.OnDisableFramePicker += () =>
            {
                EditProfile();

                if (currentUserShow.avatarFrame != null)
                {
                    currentUserShow.avatarFrame.sprite = UserManager.GetAvatarFrame(UserManager.Instance.extra.currentFrame);
                    currentUserShow.avatarFrame.enabled = !string.IsNullOrEmpty(UserManager.Instance.extra.currentFrame);
                }
            };
        }

        /// <summary>
        /// Sends each pending change and then clears it, so a second Apply does not resend; the
        /// name is saved only when goodName is set.
        /// </summary>
        public void Apply()
        {
            if (goodName)
            {
                UserManager.ChangeDisplayedName(curName);
                goodName = false;
                currentUserShow.usernameTxt.text = curName;
            }
            if (avatarTexture != null)
            {
                GLOBAL.Instance.currentServer.ChangeTexture(avatarTexture, "icon");
                currentUserShow.avatar.texture = avatarTexture;
                avatarTexture = null;
            }
            if (background != null)
            {
                bgRenderer.texture = background;
                GLOBAL.Instance.currentServer.ChangeTexture(background, "bg");
                background = null;
            }

            // Change and apply frame, dont wait for remote to respond
            if (currentAvailableFrames.Count > 0 &&
                UserManager.Instance.extra.currentFrame != currentAvailableFrames[_currentFrameIndex])
            {
                UserManager.Instance.extra.currentFrame = currentAvailableFrames[_currentFrameIndex];

                GLOBAL.Instance.currentServer.SetFrame(currentAvailableFrames[_currentFrameIndex], () =>
                {
                    UserManager.onDetailsChanged();

                    if (currentUserShow.avatarFrame != null)
                    {
                        currentUserShow.avatarFrame.sprite = UserManager.GetAvatarFrame(currentAvailableFrames[_currentFrameIndex]);
                        currentUserShow.avatarFrame.enabled = _currentFrameIndex != 0;
                    }
                }, () => { Debug.Log("Error"); });
            }
        }

        /// <summary>
        /// Escape is handled only while this dialog is last in GLOBAL's dialog list; each press
        /// closes one layer, in this order: advantages panel, editor, compare screen, then the
        /// dialog itself.
        /// </summary>
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && GLOBAL.Instance.IsDialogLast(Constants.Dialog_Profile, true))
            {
                // GameObject.Find returns only active objects, so a found advantages panel blocks
                // the editor and compare checks on this press.
                var advantages = GameObject.Find("ActiveAdvantages");
                var editor = GameObject.Find("EditProfile");
                if (advantages != null)
                {
                    if (advantages.activeSelf)
                        advantages.SetActive(false);
                }
                else if (editor != null)
                {
                    if (editor.activeSelf)
                        editor.SetActive(false);
                }
                else if (comparing)
                {
                    this.GetComponent<Animator>().Play("compareClose");
                    comparing = false;
                }
                else
                {
                    GLOBAL.Instance.RemoveLastDialogFromList();
                    CloseWithDestroy();
                }
            }
        }

        /// <summary>
        /// Entry point: records the id, switches the other-player widgets, and for someone else
        /// disables every button under otherPlayer when the id is on the current user's black list.
        /// Using Instance creates the dialog if needed, and Show receives the profile.
        /// </summary>
        public static void ShowProfile(string id)
        {
            currentId = id;
            bool other = id != UserManager.myInfo.userId;
            Instance.otherPlayer.SetActive(other);
            if(other)
            {
                bool enabled = true;
                for (int i = 0; i < UserManager.Instance.extra.black.Count; i++)
                {
                    if(id == UserManager.Instance.extra.black[i])
                    {
                        enabled = false;
                        break;
                    }
                }
                Button[] buttons = Instance.otherPlayer.GetComponentsInChildren<Button>();
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i].interactable = enabled;
                }
            }
            Instance.otherPlayer2.SetActive(other);
            Instance.ownerElement.SetActive(!other);
            UserManager.GetProfile(id, Instance.Show, false);
        }

        /// <summary>
        /// Brings the dialog to the front and resets compare mode and the language tab before the
        /// id check, so even a stale reply does both.
        /// </summary>
        void Show(ExtraInfo response)
        {
            transform.SetAsLastSibling();
            comparing = false;
            languageChanged("All");

            if (currentId != response._id)
                return;
            
            if (profileWindow != null)
            {
                if(!profileWindow.activeSelf)
                    profileWindow.SetActive(true);
            }

            currentUser = response;
            currentUserShow.usernameTxt.text = User_View.UsernameForm(response.displayName);
            currentUserShow.winsInRowTxt.text = response.winsInRow.ToString();
            if (currentUserShow.avatar != null)
            {
                currentUserShow.avatar.enabled = true;
                // Same avatar rule as EditProfile, written the other way round: the server image
                // unless the icon is empty and an fb_id exists.
                if (!string.IsNullOrEmpty(response.icon) || string.IsNullOrEmpty(response.fb_id))
                {
                    currentUserShow.avatar.texture = GLOBAL.Instance.currentServer.GetImage(response.icon, response.gender);
                }
                else
                {
                    currentUserShow.avatar.texture = FBPPManager.getPP(response.fb_id);
                }
            }
            if (currentUserShow.avatarFrame != null)
            {
                currentUserShow.avatarFrame.sprite = UserManager.GetAvatarFrame(response.currentFrame);
                currentUserShow.avatarFrame.enabled = !string.IsNullOrEmpty(response.currentFrame);
            }

            // Own-profile detection here compares display names, not ids; a matching name gets the
            // neutral status sprite.
            if (UserManager.myInfo.displayName != response.displayName)
            {
                currentUserShow.avatarBackground.sprite = response.isOnline ? statusOnline : statusOffline;
            }
            else
            {
                currentUserShow.avatarBackground.sprite = statusNeutral;
            }

            bool other = response._id != UserManager.myInfo.userId;
            otherPlayer.SetActive(other);
            // Someone else's profile uses tighter statistics spacing, and the clan icon position
            // and visit line depend on the same check.
            panelPlayerStatistics.GetComponent<VerticalLayoutGroup>().spacing = other ? -13.5f : -7f;

            if(!other)
            {
                currentUserShow.clanIcon.rectTransform.anchorMin = new Vector2(0.8f, 0f);
                currentUserShow.clanIcon.rectTransform.anchorMax = new Vector2(0.8f, 0f);
                currentUserShow.clanIcon.rectTransform.anchoredPosition = new Vector2(0f, 10f);
                currentUserShow.lastVisitTime.gameObject.SetActive(false);
            }
            else
            {
                currentUserShow.clanIcon.rectTransform.anchorMin = new Vector2(0.46f, 0f);
                currentUserShow.clanIcon.rectTransform.anchorMax = new Vector2(0.46f, 0f);
                currentUserShow.clanIcon.rectTransform.anchoredPosition = new Vector2(4f, -72f);

                currentUserShow.lastVisitTime.gameObject.SetActive(true);
                if (response.isOnline)
                {
                    currentUserShow.lastVisitTime.resizeTextForBestFit = false;
                    currentUserShow.lastVisitTime.text = LanguageManager.Instance.GetTextValue("Profile/InGame");
                }
                else
                {
                    // lastSeen is read as milliseconds since the Unix epoch in UTC and converted
                    // to local time, so 0 shows 01.01.1970 00:00 UTC in the local zone.
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                    dt = dt.AddMilliseconds(response.lastSeen).ToLocalTime();
                    string result = $"<color=#13618d>{LanguageManager.Instance.GetTextValue("Profile/LastSeen")}</color>\n" + dt.ToString("dd.MM.yyyy - HH:mm");
                    currentUserShow.lastVisitTime.resizeTextForBestFit = true;
                    currentUserShow.lastVisitTime.text = result;
                }
            }            

            // Only on the user's own profile, and only while the flag is "false": the first
            // language entry with at least one win sets PlayerPrefs to "true", and nothing here
            // resets it.
            if (UserManager.myInfo.displayName == response.displayName &&
                PlayerPrefs.GetString(Constants.PP_HaveOneWin, "false") == "false")
            {
                foreach (var item in response.statistics)
                {
                    if (item.Value.won > 0)
                    {
                        PlayerPrefs.SetString(Constants.PP_HaveOneWin, "true");
                        break;
                    }
                }
            }
            currentUserShow.currentFame.text = LanguageManager.Instance.GetTextValue("Profile/Trophies/CurrentFame") + ": <color=#43DE1B>" + response.currentFame + "</color>";

            // The level label depends only on the sum of the last five scores; see GetPlayerLevel
            // for the thresholds.
            currentUserShow.playerLevelTxt.text = GetPlayerLevel(response.last5scores.Sum());

            otherPlayer2.SetActive(other);
            ownerElement.SetActive(!other);
            statsSingleBtn.onClick.Invoke();
            ShowStats(currentUser, currentUserShow);

            SetF_B_List();

            //Set Medals
            currentUserShow.SetMedals(currentUser.medals, currentUser.trophies);
            // Walks star tiers: for each tier up to the earned star count, it subtracts the
            // previous requirement and loads tier i's requirement. With 1 star, requirements
            // [10,20,...] and 25 games: i=0 gives exp 25 and min 10, i=1 gives exp 15 and min 20,
            // so the bar is 0.75 and the text "15/20".
            int min = 0;
            int exp = currentUser.games;
            for (int i = 0; i < currentUserShow.starsImg.Count; i++)
            {
                currentUserShow.starsImg[i].SetActive(i < currentUser.medals.stars);
                if (i <= currentUser.medals.stars)
                {
                    exp -= min;
                    min = GLOBAL.Instance.medalsConfig.expStars[i].req;
                }
            }
            // The bar fill is clamped to 0.1 through 1, so a barely started tier still shows a
            // sliver and surplus experience never overflows.
            currentUserShow.starsBarImg.rectTransform.anchorMax = new Vector2(Mathf.Clamp(exp * 1f / min, 0.1f, 1f), 1f);
            currentUserShow.showingLeft.text = string.Format("{0}/{1}", exp, min);


            bgRenderer.texture = GLOBAL.Instance.currentServer.GetImage(response.bg, "bg");
        }
        /// <summary>
        /// Stores the selection, builds the tabs on first use, and highlights the matching tab in
        /// both rows; a key with no tab leaves every tab unhighlighted.
        /// </summary>
        public void languageChanged(string lang)
        {
            currentLanguage = lang;
            if (langTabs.Count == 0)
                InitLangTabs();
            foreach (var item in langTabs)
            {
                item.Value.SetState(item.Key == lang);
            }
            foreach (var item in langTabsCompare)
            {
                item.Value.SetState(item.Key == lang);
            }
        }
        /// <summary>
        /// The "All" tab is the first existing FromPocket under langParent, not a clone, and it is
        /// registered before languageChanged runs at the end, so that call finds a non-empty
        /// dictionary and does not rebuild. Each loop pass declares its own Lang, so every click
        /// handler keeps its own language.
        /// </summary>
        public void InitLangTabs()
        {
            langTabs = new Dictionary<string, FromPocket>();
            langTabs["All"] = langParent.GetComponentInChildren<FromPocket>();
            langTabs["All"].btn.onClick.AddListener(() =>
            {
                languageChanged("All");
                ShowStats(currentUser, currentUserShow);
            });

            if (langPrefab != null)
                for (int i = 0; i < GLOBAL.Instance.langsList.Length; i++)
                {
                    var Lang = GLOBAL.Instance.langsList[i];
                    var tabLang = Instantiate(langPrefab, langParent);

                    tabLang.Init(Lang,
                        Resources.Load<Sprite>("Flags/" + Lang),
                        Resources.Load<Sprite>("Flags/" + Lang + "_OFF"),
                        GLOBAL.Instance.langSetups[Lang].active, () =>
                        {
                            languageChanged(Lang);
                            ShowStats(currentUser, currentUserShow);
                        });

                    langTabs[Lang] = tabLang;
                }

            languageChanged("All");
        }
        /// <summary>
        /// Mirrors InitLangTabs under compareLangParent; its clicks redraw the comparison instead
        /// of the single profile.
        /// </summary>
        public void InitLangTabsCompare()
        {
            langTabsCompare = new Dictionary<string, FromPocket>();
            langTabsCompare["All"] = compareLangParent.GetComponentInChildren<FromPocket>();
            langTabsCompare["All"].btn.onClick.AddListener(() =>
            {
                languageChanged("All");
                ShowCompareStats();
            });

            if (langPrefab != null)
                for (int i = 0; i < GLOBAL.Instance.langsList.Length; i++)
                {
                    var Lang = GLOBAL.Instance.langsList[i];
                    var tabLang = Instantiate(langPrefab, compareLangParent);

                    tabLang.Init(Lang,
                        Resources.Load<Sprite>("Flags/" + Lang),
                        Resources.Load<Sprite>("Flags/" + Lang + "_OFF"),
                        GLOBAL.Instance.langSetups[Lang].active, () =>
                        {
                            languageChanged(Lang);
                            ShowCompareStats();
                        });

                    langTabsCompare[Lang] = tabLang;
                }

            languageChanged("All");
        }
        /// <summary>
        /// The int comes from UI bindings: 0 is stats, 1 achievs, 2 trophy; the statistics are
        /// redrawn right after.
        /// </summary>
        public void SetCurrentFilter(int type)
        {
            filterType = (ProfielDataFilterType)type;
            ShowStats(currentUser, currentUserShow);
        }

        /// <summary>
        /// Redraws both sides for the selected language and places four split bars; both players
        /// must be loaded, since currentUser and the stored current-user details are read.
        /// </summary>
        public void ShowCompareStats()
        {
            CompareStatBtn.onClick.Invoke();

            var userStats = ShowStats(currentUser, oponentInfo);
            var meStats = ShowStats(UserManager.Instance.extra, myInfo);
            myInfo.SetMedalsCompare(UserManager.Instance.extra.medals, UserManager.Instance.extra.trophies, currentUser.medals, currentUser.trophies);
            // When neither player has games, every split sits at the middle and the percentage
            // texts keep their previous values.
            if (userStats.gamesPlayed == 0 && meStats.gamesPlayed == 0)
            {
                winBar.anchorMax = new Vector2(0.5f, 1f);
                winBar2.anchorMin = new Vector2(0.5f, 0f);

                timeOutBar.anchorMax = new Vector2(0.5f, 1f);
                timeOutBar2.anchorMin = new Vector2(0.5f, 0f);

                capitBar.anchorMax= new Vector2(0.5f, 1f);
                capitBar2.anchorMin = new Vector2(0.5f, 0f);

                pointBar.anchorMax = new Vector2(0.5f, 1f);
                pointBar2.anchorMin = new Vector2(0.5f, 0f);
            }
            else
            {
                float my, op;

                // Rates divide by at least one game. The share is my/(my+op), and a share strictly
                // between 0 and 1 is clamped to 0.18 through 0.82 and then mapped into that range
                // again. For example, 6/10 against 2/10 gives a share of 0.75 and a split of
                // 0.18+0.75*0.64=0.66, and a share of 0 gives 0.18.
                my = (float)meStats.won / Mathf.Max(1, meStats.gamesPlayed);
                op = (float)userStats.won / Mathf.Max(1, userStats.gamesPlayed);
                myInfo.winsShare.text = Mathf.FloorToInt(100 * my) + "%";
                oponentInfo.winsShare.text = Mathf.FloorToInt(100 * op) + "%";
                // Equal zero rates become halves so the share is 0.5 instead of 0/0; the split
                // then lands at 0.18+0.5*0.64=0.5.
                if (my == 0 && op == 0)
                {
                    my = 0.5f;
                    op = 0.5f;
                }
                my = my / (my + op);
                if (my != 0 && my != 1)
                    my = Mathf.Clamp(my, 0.18f, 0.82f);
                my = 0.18f + my * (0.82f - 0.18f) / 1f;
                winBar.anchorMax = new Vector2(my, 1f);
                winBar2.anchorMin = new Vector2(my, 0f);


                // Same steps for losses on the time limit, placed on the time-out bars.
                my = (float)meStats.lostTimeLimit / Mathf.Max(1, meStats.gamesPlayed);
                op = (float)userStats.lostTimeLimit / Mathf.Max(1, userStats.gamesPlayed);
                myInfo.loseTimeOutPercentTxt.text = Mathf.FloorToInt(100 * my) + "%";
                oponentInfo.loseTimeOutPercentTxt.text = Mathf.FloorToInt(100 * op) + "%";

                if (my == 0 && op == 0)
                {
                    my = 0.5f;
                    op = 0.5f;
                }
                my = my / (my + op);
                if (my != 0 && my != 1)
                    my = Mathf.Clamp(my, 0.18f, 0.82f);
                my = 0.18f + my * (0.82f - 0.18f) / 1f;
                timeOutBar.anchorMax = new Vector2(my, 1f);
                timeOutBar2.anchorMin = new Vector2(my, 0f);

                // Same steps for losses by leaving the game, placed on the capitulation bars.
                my = (float)meStats.lostLeft / Mathf.Max(1, meStats.gamesPlayed);
                op = (float)userStats.lostLeft / Mathf.Max(1, userStats.gamesPlayed);
                myInfo.loseCapPercentTxt.text = Mathf.FloorToInt(100 * my) + "%";
                oponentInfo.loseCapPercentTxt.text = Mathf.FloorToInt(100 * op) + "%";
                if (my == 0 && op == 0)
                {
                    my = 0.5f;
                    op = 0.5f;
                }
                my = my / (my + op);
                if (my != 0 && my != 1)
                    my = Mathf.Clamp(my, 0.18f, 0.82f);
                my = 0.18f + my * (0.82f - 0.18f) / 1f;
                capitBar.anchorMax = new Vector2(my, 1f);
                capitBar2.anchorMin = new Vector2(my, 0f);

                // Same steps for losses on points, placed on the point bars.
                my = (float)meStats.lostPoints / Mathf.Max(1, meStats.gamesPlayed);
                op = (float)userStats.lostPoints / Mathf.Max(1, userStats.gamesPlayed);
                myInfo.losePointsPercentTxt.text = Mathf.FloorToInt(100 * my) + "%";
                oponentInfo.losePointsPercentTxt.text = Mathf.FloorToInt(100 * op) + "%";
                if (my == 0 && op == 0)
                {
                    my = 0.5f;
                    op = 0.5f;
                }
                my = my / (my + op);
                if (my != 0 && my != 1)
                    my = Mathf.Clamp(my, 0.18f, 0.82f);
                my = 0.18f + my * (0.82f - 0.18f) / 1f;
                pointBar.anchorMax = new Vector2(my, 1f);
                pointBar2.anchorMin = new Vector2(my, 0f);
            }
        }

        /// <summary>
        /// Under "All" it sums the counters over every language and keeps the largest bestGame and
        /// bestMove; last5 is copied only if at least one entry exists. For a single language it
        /// returns that entry, or an empty Statistic when the player has none, and the caller gets
        /// the same value it drew.
        /// </summary>
        public Statistic ShowStats(ExtraInfo userInfo, UserInfoStats statsView)
        {
            var curStat = new Statistic();
            var curLang = currentLanguage;
            if (curLang == "All")
            {
                foreach (var stat in userInfo.statistics)
                {
                    curStat.won += stat.Value.won;
                    curStat.lostLeft += stat.Value.lostLeft;
                    curStat.gamesPlayed += stat.Value.gamesPlayed;
                    curStat.lostPoints += stat.Value.lostPoints;
                    curStat.lostTimeLimit += stat.Value.lostTimeLimit;

                    curStat.last5 = userInfo.last5;
                    if (curStat.bestGame < stat.Value.bestGame)
                        curStat.bestGame = stat.Value.bestGame;
                    if (curStat.bestMove < stat.Value.bestMove)
                        curStat.bestMove = stat.Value.bestMove;
                }
            }
            else
            {
                if (userInfo.statistics.ContainsKey(curLang))
                    curStat = userInfo.statistics[curLang];
            }
            statsView.SetStats(curStat);
            return curStat;
        }

        /// <summary>
        /// From compare mode it only plays the normal-profile animation; otherwise it plays "close"
        /// and destroys the object 0.5 seconds later, leaving time for the animation. A missing
        /// Animator skips only the animations.
        /// </summary>
        public void CloseWithDestroy()
        {
            var anim = GetComponent<Animator>();
            if (comparing)
            {
                comparing = false;
                if (anim != null)
                    anim.Play("usualProfile");
            }
            else
            {
                if (anim != null)
                    anim.Play("close");
                Destroy(gameObject, 0.5f);
            }
        }

        /// <summary>
        /// The first call only sets the flag; every second call hides the object.
        /// </summary>
        public void ChangeActiveState()
        {
            curShowing = !curShowing;
            if (!curShowing)
                gameObject.SetActive(false);
        }
        /// <summary>
        /// The left side comes from the current user's stored details; the right side copies
        /// widgets Show already filled, so Show must have run first. A fresh own profile is
        /// requested and triggers a redraw, while the final ShowCompareStats fills the screen with
        /// the current data in the meantime.
        /// </summary>
        public void CompareScreen()
        {
            comparing = true;
            if (langTabsCompare.Count == 0)
                InitLangTabsCompare();

            if (!string.IsNullOrEmpty(UserManager.Instance.extra.fb_id) && string.IsNullOrEmpty(UserManager.Instance.extra.icon))
            {
                myInfo.avatar.texture = FBPPManager.getPP(UserManager.Instance.extra.fb_id);
            }
            else
            {
                myInfo.avatar.texture = GLOBAL.Instance.currentServer.GetImage(UserManager.Instance.extra.icon, UserManager.Instance.extra.gender);
            }

            myInfo.avatarFrame.sprite = UserManager.GetAvatarFrame(UserManager.Instance.extra.currentFrame);
            myInfo.avatarFrame.enabled = !string.IsNullOrEmpty(UserManager.Instance.extra.currentFrame);
            myInfo.usernameTxt.text = User_View.UsernameForm(UserManager.Instance.extra.displayName);
            myInfo.playerLevelTxt.text = GetPlayerLevel(UserManager.Instance.extra.last5scores.Sum());

            oponentInfo.avatar.texture = currentUserShow.avatar.texture;
            oponentInfo.avatarFrame.sprite = currentUserShow.avatarFrame.sprite;
            oponentInfo.avatarFrame.enabled = currentUserShow.avatarFrame.isActiveAndEnabled;
            oponentInfo.usernameTxt.text = User_View.UsernameForm(currentUser.displayName);
            oponentInfo.playerLevelTxt.text = GetPlayerLevel(currentUser.last5scores.Sum());

            UserManager.GetProfile(UserManager.Instance.extra._id, s => { UserManager.Instance.extra = s; ShowCompareStats(); }, false);

            myInfo.currentFame.text = UserManager.Instance.extra.currentFame.ToString();
            oponentInfo.currentFame.text = currentUser.currentFame.ToString();
            int min = 0;
            int exp = UserManager.Instance.extra.games;
            // Uses the same star walk as Show; the loop is bounded by currentUserShow's star count
            // but indexes myInfo, so both lists must have the same length.
            for (int i = 0; i < currentUserShow.starsImg.Count; i++)
            {
                myInfo.starsImg[i].SetActive(i < UserManager.Instance.extra.medals.stars);
                if (i <= UserManager.Instance.extra.medals.stars)
                {
                    exp -= min;
                    min = GLOBAL.Instance.medalsConfig.expStars[i].req;
                }
            }
            myInfo.starsBarImg.rectTransform.anchorMax = new Vector2(Mathf.Clamp(exp * 1f / min, 0.1f, 1f), 1f);
            myInfo.showingLeft.text = string.Format("{0}/{1}", exp, min);

            min = 0;
            exp = currentUser.games;
            for (int i = 0; i < oponentInfo.starsImg.Count; i++)
            {
                oponentInfo.starsImg[i].SetActive(i < currentUser.medals.stars);
                if (i <= currentUser.medals.stars)
                {
                    exp -= min;
                    min = GLOBAL.Instance.medalsConfig.expStars[i].req;
                }
            }
            oponentInfo.starsBarImg.rectTransform.anchorMax = new Vector2(Mathf.Clamp(exp * 1f / min, 0.1f, 1f), 1f);
            oponentInfo.showingLeft.text = string.Format("{0}/{1}", exp, min);
            ShowCompareStats();
        }
        /// <summary>
        /// Passes the viewed player's id to KnockKnock.ShowMessage.
        /// </summary>
        public void Write()
        {
            KnockKnock.ShowMessage(currentId);
        }
        /// <summary>
        /// Opens the new-game window with search type 2 and a list holding only the viewed player;
        /// listToShow is set before ShowGuys so that call sees it.
        /// </summary>
        public void Play()
        {
            NewGameWindow.Instance.Show();
            NewGameWindow.Instance.ChangeSearchType(2);
            NewGameWindow.Instance.listToShow = new List<ExtraInfo> { currentUser };
            NewGameWindow.Instance.tabsExtraGos[2].SetActive(false);
            NewGameWindow.Instance.ShowGuys();
        }
        /// <summary>
        /// Clears earlier entries first; Destroy is deferred to the end of the frame, so childCount
        /// stays fixed during the loop. The inactive placeholder remains only if no virtual good
        /// passes CheckAdvantage.
        /// </summary>
        public void ShowAdventages()
        {
            for (int i = 0; i < advParent.childCount; i++)
            {
                Destroy(advParent.GetChild(i).gameObject);
            }
            activeAdventage.SetActive(false);
            inActiveAdventage.SetActive(true);
            foreach (var v in UserManager.myInfo.virtualGoods)
            {
                if (UserManager.myInfo.CheckAdvantage(v.Key))
                {
                    var curObj = Instantiate(prefab, advParent);
                    curObj.SetAdventage(v.Key, v.Value);
                    activeAdventage.SetActive(true);
                    inActiveAdventage.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Thresholds on the five-score sum: 0 is NoStats, below 5000 Beginner, below 7500 Normal,
        /// below 10000 Good, below 12000 High, otherwise Great. For example, 7499 is Normal and
        /// 7500 is Good; a negative sum falls into Beginner.
        /// </summary>
        public string GetPlayerLevel(int last5scoresSum)
        {
            string level;
            if (last5scoresSum == 0)
            {
                level = "NoStats";
            }
            else if (last5scoresSum < 5000)
            {
                level = "Beginner";
            }
            else if (last5scoresSum < 7500)
            {
                level = "Normal";
            }
            else if (last5scoresSum < 10000)
            {
                level = "Good";
            }
            else if (last5scoresSum < 12000)
            {
                level = "High";
            }
            else
            {
                level = "Great";
            }

            return LanguageManager.Instance.GetTextValue($"PlayerLevel/{level}");
        }

        /// <summary>
        /// Runs only for someone else's profile and shows add or remove buttons based on the white
        /// and black lists; it also runs on every onDetailsChanged, so the buttons follow list
        /// edits.
        /// </summary>
        private void SetF_B_List()
        {
            if (!string.IsNullOrEmpty(currentId) && currentId != UserManager.myInfo.userId)
            {
                bool isOnList = UserManager.Instance.extra.white.Contains(currentId);
                addToFriendsGo.SetActive(!isOnList);
                removeFromFriendsGo.SetActive(isOnList);
                isOnList = UserManager.Instance.extra.black.Contains(currentId);
                addToBlockGo.SetActive(!isOnList);
                removeFromBlockGo.SetActive(isOnList);
            }
        }

        /// <summary>
        /// After adding a friend, every button under otherPlayer is enabled again.
        /// </summary>
        public void AddToFriendList()
        {
            UserManager.Add2List(currentId, true);
            Button[] buttons = Instance.otherPlayer.GetComponentsInChildren<Button>();
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].interactable = true;
            }
        }
        /// <summary>
        /// Leaves the buttons' interactable state unchanged; only SetF_B_List updates them after
        /// details change.
        /// </summary>
        public void RemoveFromFriendList()
        {
            UserManager.RemoveFromList(currentId, true);
        }
        /// <summary>
        /// Blocking disables every button under otherPlayer, matching what ShowProfile does for an
        /// already blocked id.
        /// </summary>
        public void AddToBlockList()
        {
            UserManager.Add2List(currentId, false);
            Button[] buttons = Instance.otherPlayer.GetComponentsInChildren<Button> ();
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].interactable = false;
            }
        }
        /// <summary>
        /// Unblocking re-enables every button under otherPlayer.
        /// </summary>
        public void RemoveFromBlockList()
        {
            UserManager.RemoveFromList(currentId, false);
            Button[] buttons = Instance.otherPlayer.GetComponentsInChildren<Button>();
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].interactable = true;
            }
        }

        /// <summary>
        /// Values match the ints SetCurrentFilter casts: 0, 1 and 2 in order.
        /// </summary>
        public enum ProfielDataFilterType
        {
            stats,
            achievs,
            trophy
        }
    }
}
