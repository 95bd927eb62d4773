/*
 * Fills a connection-error dialog from a type key. The key picks the header sprite and what the
 * single button does, and it also forms the three localization keys for the texts. The button
 * either reconnects and removes the dialog, or quits the application.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

using Galranix;

public class NoConnectionNotification : MonoBehaviour
{
    #region Fields

    public Text headerText;
    public Text mainText;
    public Text buttonText;

    public Sprite redHeader;
    public Sprite blueHeader;

    public Image Header;
    public Button button;

    #endregion Fields

    #region Methods

    /// <summary>
    /// Для локального проблемы присылаем ConnectionErrorLocalProblem
    /// Для инвалидной версии присылаем ConnectionErrorInvalidVersion
    /// </summary>
    public void Init(string type)
    {
        // Only the local-problem key gets the red header and a reconnect button; any other key,
        // including null, gets the blue header and the quit action.
        if (type == Constants.ConnectionErrorLocalProblem)
        {
            Header.sprite = redHeader;
            button.onClick.AddListener(Recconect);
        }
        else
        {
            Header.sprite = blueHeader;
            button.onClick.AddListener(Application.Quit);
        }

        // Keys have the form NoConnectionDialog/<type>/Header, so each type needs its own three
        // entries in the localization data.
        headerText.text = LanguageManager.Instance.GetTextValue("NoConnectionDialog/" + type + "/Header");
        mainText.text = LanguageManager.Instance.GetTextValue("NoConnectionDialog/" + type + "/MainText");
        buttonText.text = LanguageManager.Instance.GetTextValue("NoConnectionDialog/" + type + "/ButtonText");
    }

    public void Recconect()
    {
        Debug.Log("Recconect");
        // Clears the loading flag before asking for a reconnect, then destroys the dialog itself.
        GLOBAL.Loading = false;
        GLOBAL.Instance.Reconnect();
        Destroy(gameObject);
    }

    #endregion Methods
}
