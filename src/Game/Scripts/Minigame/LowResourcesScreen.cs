using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System;

public enum LowResourceName
{
	Coin,
	Power,
	Paper,
	Scissors,
	Rock
}

public class LowResourcesScreen : MonoBehaviour
{
	[Serializable]
	public class LowResource
	{
		public LowResourceName ResourceName;
		public string ResourceTranslationKey;
		public Sprite ResourceImage;
	}

    public List<LowResource> ResourcesList;
	public GameObject ResourceParent;
	public GameObject ResourcePrefab;
	public Text  ResourcesListText;

	public void InitScreen()
	{
		List<LowResourceName> lowResources = new List<LowResourceName> ();
		if (Galranix.UserManager.myInfo.currencies.coins < 1000) {
			lowResources.Add (LowResourceName.Coin);
		}
		if (Galranix.UserManager.Instance.extra.power < 100) {
			lowResources.Add (LowResourceName.Power);
		}		
		if (Galranix.UserManager.myInfo.currencies.rocks < 100) {
			lowResources.Add (LowResourceName.Rock);
		}
		if (Galranix.UserManager.myInfo.currencies.scissors < 100) {
			lowResources.Add (LowResourceName.Scissors);
		}
		if (Galranix.UserManager.myInfo.currencies.papers < 100) {
			lowResources.Add (LowResourceName.Paper);
		}

		string commonResources = string.Empty;
		string chipsResources = string.Empty;

		foreach(LowResourceName resourse in lowResources)
		{
			GameObject resourceObj = Instantiate(ResourcePrefab, ResourceParent.transform);
			resourceObj.GetComponent<Image>().sprite = ResourcesList.Find(x=> x.ResourceName.Equals(resourse)).ResourceImage;
			resourceObj.SetActive(true);
			if (resourse.Equals (LowResourceName.Coin) || resourse.Equals (LowResourceName.Power))
				commonResources += " " + LanguageManager.Instance.GetTextValue( ResourcesList.Find(x=> x.ResourceName.Equals(resourse)).ResourceTranslationKey ) + ",";
			else
				chipsResources += " " + LanguageManager.Instance.GetTextValue( ResourcesList.Find(x=> x.ResourceName.Equals(resourse)).ResourceTranslationKey ) + ",";
		}

		if (commonResources.Length > 0 && commonResources [commonResources.Length - 1] == ',' && chipsResources.Length == 0)
			commonResources = commonResources.Remove (commonResources.Length - 1);
		if (chipsResources.Length > 0 && chipsResources [chipsResources.Length - 1] == ',')
			chipsResources = chipsResources.Remove (chipsResources.Length - 1);

		if (chipsResources.Length == 0) {
			ResourcesListText.text = string.Format (LanguageManager.Instance.GetTextValue ("LowResources/ResourcesList"), commonResources, string.Empty, string.Empty);
		} else {
			ResourcesListText.text = string.Format (LanguageManager.Instance.GetTextValue ("LowResources/ResourcesList"), commonResources, 
				" " + LanguageManager.Instance.GetTextValue("LowResources/ChipsOf"), chipsResources);
        }
	}

	public void Win()
	{
		FindObjectOfType<Galranix.BottomController>().OpenModule("Minigames");
		PlayerPrefs.SetString (Constants.PP_TimeOfNextLowResourcesDialog, DateTime.Now.AddDays (1).ToString());
		PlayerPrefs.SetString (Constants.PP_JustMadeATurn, "false");
		Destroy (this.gameObject);
	}

	public void Buy()
	{
		Galranix.IAPController.ShowStoreCategory ("prom");
		PlayerPrefs.SetString (Constants.PP_TimeOfNextLowResourcesDialog, DateTime.Now.AddDays (1).ToString());
		PlayerPrefs.SetString (Constants.PP_JustMadeATurn, "false");
		Destroy (this.gameObject);
	}

	public void NotNow()
	{
		PlayerPrefs.SetString (Constants.PP_TimeOfNextLowResourcesDialog, DateTime.Now.AddDays (1).ToString());
		PlayerPrefs.SetString (Constants.PP_JustMadeATurn, "false");
		Destroy (this.gameObject);
	}
}
