/*
 * Builds one tab per supported localization culture from a prefab under langParent and highlights
 * the tab whose key matches the active culture. Each tab's click switches the UI language through
 * UserManager and then calls languageChanged to move the highlight. After the tabs are built,
 * languageChanged runs once more for the culture that is currently loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using Galranix;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoginScreen : MonoBehaviour
{
    public FromPocket langPrefab;
    public RectTransform langParent;

    /// <summary>
    /// Keyed by the full culture code, so cultures that share a base language still get separate
    /// tabs.
    /// </summary>
    private Dictionary<string, FromPocket> langTabs = new Dictionary<string, FromPocket>();

    void Start()
    {
        InitLangTabs();
    }

    void OnDisable()
    {
    }

    public void InitLangTabs()
    {
        if (langPrefab != null)
            foreach (SmartCultureInfo langPair in LanguageManager.Instance.GetSupportedLanguages())
            {
                FromPocket fp = Instantiate(langPrefab, langParent);
                
                // The code is cut at its first hyphen and then to three characters. This short
                // form is used as the label and to look up the Flags/ sprite and its "_OFF"
                // variant. For example, "en-US" becomes "en", and that tab is moved to the first
                // position.
                string language = langPair.languageCode.Split('-')[0];
                if (language == "en")
                    fp.transform.SetAsFirstSibling();

                if(language.Length > 3) language = language.Remove(3,language.Length-3);

                fp.Init(language, Resources.Load<Sprite>("Flags/" + language), Resources.Load<Sprite>("Flags/" + language + "_OFF"), true, () =>
                {
                    UserManager.ChangeUILanguage(langPair.languageCode);
                    languageChanged(langPair.languageCode);
                });

                fp.transform.Find("Label").GetComponent<Text>().color = Color.white;

                langTabs[langPair.languageCode] = fp;
            }

        languageChanged(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
    }

    public void languageChanged(string id)
    {
        foreach (var item in langTabs)
        {
            item.Value.SetState(item.Key == id);
        }
    }
}
