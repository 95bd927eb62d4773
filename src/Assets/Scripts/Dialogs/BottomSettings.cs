/*
 * Drives the settings dialog: it mirrors the Facebook login, sound, ad consent and cell value
 * settings as paired on/off objects, and it builds one language tab per supported culture. On
 * enable it registers with the GLOBAL dialog list and listens to UserManager.onDetailsChanged; on
 * disable it undoes both. Init builds the tabs once and reads the sound and cell value state. Each
 * toggle method writes the new value to its owner (SoundManager, PlayerPrefs, AdsManager) and then
 * refreshes its own pair of objects from that value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Responses;
using UnityEngine.Purchasing;
using Facebook.Unity;

namespace Galranix
{
    public class BottomSettings : BottomModule
    {


        public GameObject facebookOn;
        public GameObject facebookOff;
        public GameObject MuteOn;
        public GameObject MuteOff;
        public GameObject ConsentOn;
        public GameObject ConsentOff;
        public GameObject CellValuesOn;
        public GameObject CellValuesOff;
        /// <summary>
        /// Cached 1/0 flag for cell value display, read from PlayerPrefs with a default of 1; any
        /// other value leaves both CellValues objects hidden.
        /// </summary>
        private int isCellValuesEnabled = 1;

        public FromPocket langPrefab;
        public RectTransform langParent;
        /// <summary>
        /// Keyed by the full culture code, such as "en-US", which is the id languageChanged
        /// compares against.
        /// </summary>
        private Dictionary<string, FromPocket> langTabs = new Dictionary<string, FromPocket>();

        public GameObject ChipsTutorial;

        public void OnEnable()
        {
            GLOBAL.Instance.AddDialogToList(Constants.Dialog_Services);
            UserManager.onDetailsChanged += OnAccountUpdate;
            // Called at once so the indicators are correct before any details change fires.
            OnAccountUpdate();
        }

        public void OnDisable()
        {
            GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_Services);
            UserManager.onDetailsChanged -= OnAccountUpdate;

        }
        public void Update()
        {
            // Escape only closes this dialog when it is the last one in the GLOBAL dialog list, so
            // a dialog opened above it handles the key first.
            if (Input.GetKeyDown(KeyCode.Escape))
                if (GLOBAL.Instance.IsDialogLast(Constants.Dialog_Services))
                    Close();
        }

        public override void Init(List<GameObject> sceneGos)
        {
            // The tabs are instantiated only on the first Init; later calls reuse them.
            if (langTabs.Count == 0) InitLangTabs();
            MuteOn.SetActive(SoundManager.soundsOn);
            MuteOff.SetActive(!SoundManager.soundsOn);
            isCellValuesEnabled = PlayerPrefs.GetInt(Constants.PP_CellValues, 1);
            CellValuesOn.SetActive(isCellValuesEnabled == 1);
            CellValuesOff.SetActive(isCellValuesEnabled == 0);
            base.Init(sceneGos);
        }

        public void OnAccountUpdate()
        {
            facebookOn.SetActive(UserManager.fb_logged);
            facebookOff.SetActive(!UserManager.fb_logged);
            ConsentSetups();
        }

        public void ConnectFB()
        {
            UserManager.Connect_FB(false);
        }

        public void DisconnectFB()
        {
            UserManager.LogOut_FB();
        }

        public void InitLangTabs()
        {
            if (langPrefab != null)
            {
                foreach (SmartLocalization.SmartCultureInfo langPair in SmartLocalization.LanguageManager.Instance.GetSupportedLanguages())
                {
                    FromPocket pocket = Instantiate(langPrefab, langParent);
                    // Keeps only the part before the first '-', so "en-US" becomes "en", which
                    // names the flag sprites "Flags/en" and "Flags/en_OFF".
                    string code = langPair.languageCode.Split('-')[0];
                    // English is moved to the front of the tab row whatever order the languages
                    // come in.
                    if (code == "en")
                        pocket.transform.SetAsFirstSibling();
                    if (code.Length > 3)
                        code = code.Remove(3, code.Length - 3);
                    // Each click switches the UI language and then highlights the matching tab,
                    // using the full culture code captured for that iteration.
                    pocket.Init(code, Resources.Load<Sprite>("Flags/" + code), Resources.Load<Sprite>("Flags/" + code + "_OFF"), true, () => { UserManager.ChangeUILanguage(langPair.languageCode); languageChanged(langPair.languageCode);});
                    langTabs[langPair.languageCode] = pocket;
                }
            }
            // Highlights the tab of the culture that is already loaded; this runs even when
            // langPrefab is null and no tabs exist.
            languageChanged(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        }

        public void languageChanged(string id)
        {
            foreach(KeyValuePair<string, FromPocket> tab in langTabs)
            {
                tab.Value.SetState(tab.Key == id);
            }
            // Sends only the first two characters to the server, so "en-US" becomes "en"; an id
            // must have at least two characters.
            GLOBAL.Instance.currentServer.UpdateLanguage(id.Substring(0, 2), null, null);
        }

        public void ConsentSetups()
        {
            ConsentOn.SetActive(AdsManager.consent);
            ConsentOff.SetActive(!AdsManager.consent);
        }

        public void SetConsent()
        {
            // Consent is toggled only in the callback, after the restart alert is confirmed; the
            // on/off objects update later through OnAccountUpdate.
            Alert.ShowAlert("restartRequired", true, 3, () => { AdsManager.Instance.SetConsent(!AdsManager.consent); });
        }

        public void Mute(bool mute)
        {
            SoundManager.MuteSound(mute);

            MuteOn.SetActive(SoundManager.soundsOn);
            MuteOff.SetActive(!SoundManager.soundsOn);
        }

        /// <summary>
        /// Expects 1 for shown and 0 for hidden, matching the PlayerPrefs default read in Init.
        /// </summary>
        public void SetCellValuesDisplay(int isEnabled)
        {
            PlayerPrefs.SetInt(Constants.PP_CellValues, isEnabled);
            isCellValuesEnabled = isEnabled;
            CellValuesOn.SetActive(isCellValuesEnabled == 1);
            CellValuesOff.SetActive(isCellValuesEnabled == 0);
        }

        public override void Close()
        {
            // Lets a running game board rebuild its cells before the dialog closes.
            if (GamePlayController.instance != null)
                GamePlayController.instance.ResetupCells();
            base.Close();
        }

        public void StartTutorial()
        {
            Tutorial.StartTutorial();
        }

        public void StartChipsTutorial()
        {
            // Parents the loaded "Chips Tutorial" prefab under the object named "Canvas" in the
            // scene.
            Instantiate(Resources.Load<GameObject>("Chips Tutorial"), GameObject.Find("Canvas").GetComponent<Canvas>().transform);
        }
    }
}
