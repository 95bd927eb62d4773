/*
 * Two components bind a UI Text or RawImage to a localization key and refresh it when the language
 * changes. In Start, each one caches its required component, subscribes to
 * LanguageManager.OnChangeLanguage and applies the current value at once. OnDestroy removes the
 * handler only when LanguageManager.HasInstance is true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization.Editor
{
    [RequireComponent(typeof(Text))]
    public class LocalizedText : MonoBehaviour
    {
        private Text textObject = null;

        public string localizedKey = "INSERT_KEY_HERE";

        void Start()
        {
            textObject = GetComponent<Text>();
            var languageManager = LanguageManager.Instance;
            languageManager.OnChangeLanguage += OnChangeLanguage;
            OnChangeLanguage(languageManager);
        }

        void OnDestroy()
        {
            if (LanguageManager.HasInstance)
                LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
        }
        private void OnChangeLanguage(LanguageManager languageManager)
        {
            // This depends on Start having cached textObject first. It ignores its argument and
            // reads from LanguageManager.Instance.
            textObject.text = LanguageManager.Instance.GetTextValue(localizedKey);
        }
    }

    [RequireComponent(typeof(RawImage))]
    public class LocalizedTexture : MonoBehaviour
    {
        private RawImage rawImage = null;

        public string localizedKey = "INSERT_KEY_HERE";

        void Start()
        {
            rawImage = GetComponent<RawImage>();
            var languageManager = LanguageManager.Instance;
            languageManager.OnChangeLanguage += OnChangeLanguage;
            OnChangeLanguage(languageManager);
        }

        void OnDestroy()
        {
            if (LanguageManager.HasInstance)
                LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
        }
        private void OnChangeLanguage(LanguageManager languageManager)
        {
            // Same pattern as the text lookup, using GetTexture to fetch the texture asset.
            rawImage.texture = LanguageManager.Instance.GetTexture(localizedKey);
        }
    }
}
