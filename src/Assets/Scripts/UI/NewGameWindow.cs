/*
 * Runs the new-game window, where the player picks an opponent, board size, turn duration and game
 * language before starting a challenge. A lazily loaded singleton places the window under the
 * scene's Canvas, and Show resets the language and the search tab. Each tab finds opponents in its
 * own way: random or by statistics through GetOpponents, by name through FindByName, or from the
 * friend list one profile at a time. Results pass through listToShow into LBEntry_View rows whose
 * buttons call StartGame, and replies that arrive after the player has switched tabs are dropped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;
using Facebook.Unity;

namespace Galranix
{
    public class NewGameWindow : MonoBehaviour
    {

        /// <summary>
        /// When searching by statistics, the chosen member's name is sent to the server through
        /// ToString.
        /// </summary>
        public enum SearchValueType
        {
            winShare = 0,
            leftShare = 1,
            timeoutShare = 2
        }


        /// <summary>
        /// The order must match tabsGos and tabsExtraGos, which are indexed by this enum's value.
        /// </summary>
        public enum SearchType
        {
            random,
            statistics,
            name,
            friends
        }

        [System.Serializable]
        public class SearchSliderView
        {
            public SearchValueType serchValueType;
            public Slider slider;
            public Text percentValue;
        }

        static NewGameWindow instance;

        public static NewGameWindow Instance
        {
            get
        {
                // The first access loads the "NewGame" prefab from Resources and instantiates it
                // under the object named Canvas. If the prefab is absent, null is returned on
                // every access.
                if (instance == null)
                {
            instance = Resources.Load<NewGameWindow>("NewGame");
                    if (instance != null)
                    {
                instance = Instantiate(instance, GameObject.Find("Canvas").transform);
                    }
                }

                return instance;
            }
        }

        [SerializeField]
        SearchSliderView[] searchTypeSliders = new SearchSliderView[3];

        [SerializeField]
        SearchValueType searchStatType;
        [SerializeField]
        SearchType searchType = SearchType.statistics;
        /// <summary>
        /// Slider percentage sent with statistics searches. It stays at 50 until a slider moves.
        /// </summary>
        int searchValue = 50;
        int fieldSize = 11;
        /// <summary>
        /// 24 * 60 = 1440, in the same unit that Replay passes to StartChallenge as turnLimit / 60.
        /// </summary>
        int turnDuration = 24 * 60;

        [SerializeField]
        List<Button> tabsGos = new List<Button>();
        public List<GameObject> tabsExtraGos = new List<GameObject>();

        [SerializeField]
        GameObject connectFB;
        [SerializeField]
        GameObject inviteFB;
        string currentLanguage = "en";

        [SerializeField]
        Transform langParent;

        [SerializeField]
        FromPocket langPrefab;
        public Dictionary<string, FromPocket> langTabs;

        [SerializeField]
        Transform oponentsParent;

        /// <summary>
        /// Holds search results between a reply and ShowGuys, which empties the list after building
        /// rows. The friends tab uses it instead to skip profiles that are already shown.
        /// </summary>
        public List<ExtraInfo> listToShow = new List<ExtraInfo>();

        public InputField inputField;

        private bool langTabsInitted;

        [SerializeField]
        private Color colorActive = Color.white;
        [SerializeField]
        private Color colorInActive = Color.black;

        public RectTransform pointer;

        [SerializeField]
        LBEntry_View LBprefab;

        [SerializeField]
        public Text TextSearchingOponents;

        /// <summary>
        /// Registers the window on GLOBAL's dialog stack. OnDisable and Escape pop the stack only
        /// while this window is still on top, so other dialogs are left alone.
        /// </summary>
        private void OnEnable()
        {
            GLOBAL.Instance.AddDialogToList(Constants.Dialog_NewGame);
        }

        private void OnDisable()
        {
            if(GLOBAL.Instance.IsDialogLast(Constants.Dialog_NewGame))
            {
                GLOBAL.Instance.RemoveLastDialogFromList();
            }
        }

        private void Update()
        {
            // Escape closes the window only when it is the topmost dialog. The window is
            // destroyed, not hidden, so the next Instance access loads a fresh copy.
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                if (GLOBAL.Instance.IsDialogLast(Constants.Dialog_NewGame))
                {
                    GLOBAL.Instance.RemoveLastDialogFromList();
                    Destroy(gameObject);
                }
            }
        }

        public void Show()
        {
            // The stored UI language must have at least two characters, because Substring throws
            // otherwise. Setting the language before switching to the first tab means the search
            // that the switch triggers already uses that language.
            transform.SetAsLastSibling();

            gameObject.SetActive(true);
            languageChanged(PlayerPrefs.GetString("UILANG").Substring(0, 2));
            ChangeSearchType(0);
        }

        public void SearchValue(Slider curSlider)
        {
            // The moved slider sets the stat type and the floored value, so 37.8 shows "37 %".
            // Every other slider resets to 100, which leaves only one criterion in effect.
            foreach (SearchSliderView item in searchTypeSliders)
            {
                if (item.slider == curSlider)
                {
                    searchStatType = item.serchValueType;
                    searchValue = Mathf.FloorToInt(item.slider.value);
                    item.percentValue.text = searchValue.ToString() + " %";
                }
                else
                {
                    item.slider.value = 100;
                    item.percentValue.text = "100 %";
                }
            }
        }

        public void SetValueType(int value)
        {
            // Clearing the rows means the next search is made for the new stat type.
            searchStatType = (SearchValueType)value;
            CleanScroll();
        }

        /// <summary>
        /// SetDuration and SetFieldSize only store their values, which StartGame reads when the
        /// challenge is sent.
        /// </summary>
        public void SetDuration(int value)
        {
            Tutorial.ActionTutorial(value.ToString());
            turnDuration = value;
        }

        public void FindOponents()
        {
            // Searching is disabled until the tutorial is finished.
            if(!Tutorial.Instance.TutorialFinished)
            {
                return;
            }

            CleanScroll();

            // Results still held in listToShow are shown without a new request.
            if (listToShow.Count > 0)
            {
                ShowGuys();
            }
            else
            {
                GameObject tabExtraGo = tabsExtraGos[(int)searchType];

                if (tabExtraGo != null)
                {
                    // On the statistics and name tabs, a press while the option panel is hidden
                    // only opens the panel. A press while it is open runs the search and closes
                    // the panel. Random and friends search straight away.
                    if (tabExtraGo.activeSelf || searchType == SearchType.random || searchType == SearchType.friends)
                    {
                        if (searchType == SearchType.name)
                        {
                            FindByName(inputField.text);
                        }
                        else if (searchType == SearchType.friends)
                        {
                            listToShow = new List<ExtraInfo>();

                            CleanScroll();

                            // Each friend id in the white list is fetched on its own, and rows
                            // appear as the replies arrive, with online friends placed first. A
                            // reply is ignored if the tab has changed or the profile is already
                            // listed.
                            foreach (string friend in UserManager.Instance.extra.white)
                            {
                                UserManager.GetProfile(friend, (response) => {
                                    if (searchType == SearchType.friends && !listToShow.Contains(response) && LBprefab != null)
                                    {
                                        listToShow.Add(response);
                                        LBEntry_View LBgo = Instantiate(LBprefab, oponentsParent);
                                        if (response.isOnline)
                                        {
                                            LBgo.transform.SetAsFirstSibling();
                                        }
                                        else
                                        {
                                            LBgo.transform.SetAsLastSibling();
                                        }
                                        LBgo.SetPlayer(response, currentLanguage);
                                        LBgo.btn.onClick.AddListener(() => {
                                            StartGame(response._id);
                                        });
                                    }
                                });
                            }

                            // The status text is hidden right away, since friend rows arrive one
                            // at a time.
                            SetSearchStatus(false);
                        }
                        else
                        {
                            string serchStatTypeStr = string.Empty;

                            int serchStatValue = 0;

                            // Statistics sends the chosen stat name and percentage, while random
                            // sends "random" and 0.
                            switch (searchType)
                            {
                                case SearchType.statistics:
                                    serchStatTypeStr = searchStatType.ToString();
                                    serchStatValue = searchValue;
                                    break;
                                default:
                                    serchStatTypeStr = searchType.ToString();
                                    break;
                            }

                            // Captured so that a late reply is shown only if the same tab is still
                            // selected.
                            SearchType tempRequest = searchType;
                            SetSearchStatus(true, Constants.SearchingForOponents);

                            GLOBAL.Instance.currentServer.GetOpponents(
                                currentLanguage, 
                                serchStatTypeStr, 
                                serchStatValue, 
                                (response) => {
                                    if (tempRequest == searchType)
                                    {
                                        listToShow = response;
                                        ShowGuys();
                                    }
                                },
                                (s) => {
                                    Debug.Log(s);
                                    CleanScroll();
                                    SetSearchStatus(true, Constants.SearchNoMatches);
                                });
                        }

                        tabExtraGo.SetActive(false);
                    }
                    else
                    {
                        tabExtraGo.SetActive(true);
                    }
                }
            }
        }

        public void FindByName(string value)
        {
            tabsExtraGos[(int)searchType].SetActive(false);

            CleanScroll();

            // Names shorter than three characters are not sent to the server and show the
            // no-matches message instead.
            if (string.IsNullOrEmpty(value) || value.Length < 3)
            {
                SetSearchStatus(true, Constants.SearchNoMatches);
            }
            else
            {
                SearchType tempRequest = SearchType.name;

                SetSearchStatus(true, Constants.SearchingForOponents);

                GLOBAL.Instance.currentServer.FindByName(
                    value,
                    (response) => {
                        if (tempRequest == searchType)
                        {
                            listToShow = response;
                            ShowGuys();
                        }
                    },
                    (error) => {
                        Debug.Log(error);
                        CleanScroll();
                        SetSearchStatus(true, Constants.SearchNoMatches);
                    });
            }
        }

        public void ChangeSearchType(int value)
        {
            SetSearchStatus(false);
            listToShow.Clear();
            searchType = (SearchType)value;

            // The selected tab becomes non-interactive and highlighted, and its option panel is
            // shown. The pointer is centred in the tab's quarter: tab 2 sits at 2 × 0.25 + 0.125 =
            // 0.625.
            for (int i = 0; i < tabsGos.Count; i++)
            {
                Button tab = tabsGos[i];
                Text tabText = tab.GetComponentInChildren<Text>();

                if (value == i)
                {
                    tab.interactable = false;
                    if(tabText != null)
                    {
                        tabText.color = colorActive;
                    }
                    pointer.anchorMax = new Vector2(i * 0.25f + 0.125f, 0f);
                    pointer.anchorMin = new Vector2(i * 0.25f + 0.125f, 0f);
                }
                else
                {
                    tab.interactable = true;
                    if (tabText != null)
                    {
                        tabText.color = colorInActive;
                    }
                }

                tabsExtraGos[i].SetActive(!tab.interactable);
            }

            // Switching to statistics resets the first slider to 100 and selects its stat type
            // through SearchValue.
            if (searchType == SearchType.statistics)
            {
                searchTypeSliders[0].slider.value = 100;
                SearchValue(searchTypeSliders[0].slider);
            }

            CleanScroll();

            // The connect prompt shows when the player is not logged in to Facebook, and the
            // invite prompt shows when they are.
            connectFB.SetActive(!UserManager.fb_logged);
            inviteFB.SetActive(UserManager.fb_logged);

            if (searchType == SearchType.random || searchType == SearchType.friends)
            {
                FindOponents();
            }
        }

        public void languageChanged(string lang)
        {
            Tutorial.ActionTutorial(lang);
            currentLanguage = lang;
            if(!langTabsInitted)
            {
                InitLangTabs();
            }
            // Only the flag of the chosen language shows as active.
            foreach(var item in langTabs)
            {
                item.Value.SetState(item.Key == lang);
            }

            // Random and statistics results depend on the language, so they are reloaded; name and
            // friend lists are kept.
            if (searchType == SearchType.random || searchType == SearchType.statistics)
            {
                listToShow.Clear();
                FindOponents();
            }
        }

        public void CleanScroll()
        {
            // Destroy is deferred to the end of the frame, so the forward loop over childCount
            // reaches every row.
            for (int i = 0; i < oponentsParent.childCount; i++)
            {
                Destroy(oponentsParent.GetChild(i).gameObject);
            }
        }

        public void SetFieldSize(int size)
        {
            Tutorial.ActionTutorial(size.ToString());
            fieldSize = size;
        }

        public void StartGame(string oponentID)
        {
            // Sends the challenge with the stored language, size and duration and the mode "none",
            // then hides the window.
            SessionsController.Instance.StartChallenge(oponentID, currentLanguage, fieldSize, turnDuration, "none");
            gameObject.SetActive(false);
        }

        public void ShowGuys()
        {
            // Rows are built only when there are results. listToShow is emptied afterwards, so the
            // next FindOponents call asks for fresh data.
            if (listToShow.Count > 0)
            {
                CleanScroll();

                if (LBprefab != null)
                {
                    foreach (ExtraInfo opponent in listToShow)
                    {
                        LBEntry_View LBgo = Instantiate(LBprefab, oponentsParent);
                        LBgo.SetPlayer(opponent, currentLanguage);

                        // Each button captures its own opponent, so tapping a row challenges that
                        // player.
                        LBgo.btn.onClick.AddListener(() => {
                            StartGame(opponent._id);
                        });
                    }
                }
                listToShow.Clear();
                SetSearchStatus(false);
            }
            else if (listToShow.Count == 0)
            {
                SetSearchStatus(true, Constants.SearchNoMatches);
            }
        }

        public void InitLangTabs()
        {
            langTabs = new Dictionary<string, FromPocket>();

            if(langPrefab != null)
            {
                foreach (var item in GLOBAL.Instance.langsList)
                {
                    FromPocket flag = Instantiate(langPrefab, langParent);
                    // Flags use the Resources sprites "Flags/<code>" and "Flags/<code>_OFF", and
                    // clicking a flag switches to its language. The tabs are built once, guarded
                    // by langTabsInitted.
                    flag.Init(item, Resources.Load<Sprite>("Flags/" + item), Resources.Load<Sprite>("Flags/" + item + "_OFF"), GLOBAL.Instance.langSetups[item].active, () => {
                        languageChanged(item);
                    });
                    langTabs[item] = flag;
                }
            }

            langTabsInitted = true;
        }

        /// <summary>
        /// status is a localization key, looked up only when the text is shown.
        /// </summary>
        public void SetSearchStatus(bool isEnabled, string status = "")
        {
            TextSearchingOponents.gameObject.SetActive(isEnabled);
            if (isEnabled)
            {
                TextSearchingOponents.text = LanguageManager.Instance.GetTextValue(status);
            }
        }
    }
}
