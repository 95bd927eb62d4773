/*
 * Shows a star reward popup. Once the global setups are loaded, it reads the star's required game
 * count and coin reward, lights that many star objects and plays a sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Galranix;

public class StarNotification : MonoBehaviour
{
    [SerializeField]
    public Text CoinAmount;
    [SerializeField]
    public List<GameObject> Stars;
    [SerializeField]
    public Text GamesAmount;

    #region Methods

    public void SetNotificationInfo(int starsAmount)
    {
        StartCoroutine(SetNotificationRoutine(starsAmount));
    }

    private IEnumerator SetNotificationRoutine(int starsAmount)
    {
        // Checks once per frame until setups are loaded, because the medal config is read right
        // after.
        while (!GLOBAL.Instance.setupsLoaded)
        {
            yield return null;
        }

        // starsAmount counts from 1, so 3 stars reads expStars[2]; the required count is shown as
        // complete, for example 10/10.
        int gamesAmount = GLOBAL.Instance.medalsConfig.expStars[starsAmount - 1].req;
        GamesAmount.text = gamesAmount + "/" + gamesAmount;
        CoinAmount.text = "+" + GLOBAL.Instance.medalsConfig.expStars[starsAmount - 1].coins;

        for (int i = 0; i < Stars.Count; i++)
        {
            // Activates the first starsAmount objects: with 3, indexes 0–2 are on and the rest are
            // off.
            Stars[i].SetActive(i < starsAmount);
        }

        SoundManager.PlayOnce("Win");
    }

    public void Close()
    {
        User_View.Instance.IsStarNotificationActive = false;
        Destroy(gameObject);
    }

    #endregion Methods
}
