/*
 * Handles the three answers of a rate-the-game prompt by writing PlayerPrefs flags and then
 * destroying the prompt. Rating opens the store page and, like declining, sets the never-ask flag.
 */
using UnityEngine;

using Galranix;
using UnityEngine.Purchasing;
using System;
using System.Globalization;
using UnityEngine.SceneManagement;

public class RateGameScreen : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}

    public void YesPlease()
    {
        Application.OpenURL("market://details?id=com.example.words");

        PlayerPrefs.SetString(Constants.PP_NeverRateGame, "true");
        Destroy(gameObject);
    }

    public void Later()
    {
        PlayerPrefs.SetString(Constants.PP_JustMadeATurn, "false");
        // Postpones the next prompt by three days, stored as text in the current culture's date
        // format.
        PlayerPrefs.SetString(Constants.PP_TimeOfNextRateDialog,DateTime.Now.AddDays(3).ToString(CultureInfo.CurrentCulture));
        Destroy(gameObject);
    }

    public void NoThanks()
    {
        PlayerPrefs.SetString(Constants.PP_NeverRateGame, "true");
        Destroy(gameObject);
    }
}
