// Stand-in for SmartLocalization's LanguageManager (the localization package is not rebuilt here).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace SmartLocalization
{
    // Languages come from Assets/Resources/Localization/languages.json, texts from <languageCode>.json
    // (a flat object key -> text) beside it; textures from Resources "Localization/<languageCode>/<key>".
    public class LanguageManager : MonoBehaviour
    {
        private static LanguageManager instance;
        private List<SmartCultureInfo> supportedLanguages;
        private Dictionary<string, string> texts = new Dictionary<string, string>();

        public event Action<LanguageManager> OnChangeLanguage;

        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

        public static bool HasInstance => instance != null;

        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("LanguageManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<LanguageManager>();
                    instance.ChangeLanguage("en-US");
                }
                return instance;
            }
        }

        private static string Folder => Path.Combine(Application.dataPath, "Resources", "Localization");

        public List<SmartCultureInfo> GetSupportedLanguages()
        {
            if (supportedLanguages == null)
                supportedLanguages = JsonConvert.DeserializeObject<List<SmartCultureInfo>>(File.ReadAllText(Path.Combine(Folder, "languages.json")));
            return supportedLanguages;
        }

        public void ChangeLanguage(string languageCode)
        {
            var culture = GetSupportedLanguages().Find(c => c.languageCode == languageCode);
            if (culture == null)
            {
                Debug.LogError("LanguageManager: the language " + languageCode + " is not supported");
                return;
            }
            texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(Folder, languageCode + ".json")));
            CurrentlyLoadedCulture = culture;
            OnChangeLanguage?.Invoke(this);
        }

        public string GetTextValue(string key)
        {
            return key != null && texts.TryGetValue(key, out var text) ? text : null;
        }

        public Texture2D GetTexture(string key)
        {
            return Resources.Load<Texture2D>("Localization/" + CurrentlyLoadedCulture.languageCode + "/" + key);
        }
    }
}
