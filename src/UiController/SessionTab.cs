/*
 * Drives one session tab button: it shows the tab's game count, blinks and plays a sound when the
 * count grows past the value last stored under tabName in PlayerPrefs, and marks itself selected
 * when the active filter matches its state.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Galranix{
	public class SessionTab : MonoBehaviour {
		public Text gameAmountTxt;
		public Button btn;
		public GameObject extraStuff;

		public Animator animator;
	
		public string tabName="default";
		public SessionFilterType state=SessionFilterType.incomeInvite;

		public void SetAmount(int amount)
		{
			if (gameAmountTxt != null)
			{
				// E.g. stored 2 and amount 3 starts the blink and then stores 3; a tab named
				// "default" never blinks.
				int prevAmount = PlayerPrefs.GetInt(tabName, 0);
				gameAmountTxt.text = "<size=16> x </size>" + amount;
				if (tabName != "default" && amount > prevAmount)
				{
					animator.SetBool("NeedBlink", true);
					SoundManager.PlayOnce(playSound.SoundsType.grp_indct.ToString());
				}
				if (amount == 0)
				{
					animator.SetBool("NeedBlink", false);
				}

				PlayerPrefs.SetInt(tabName, amount);
			}
		}

		public void SetActiveTab(SessionFilterType newState)
		{
			btn.interactable = !(newState == this.state);

			if (!btn.interactable && animator.GetBool("NeedBlink"))
			{
				animator.SetBool("NeedBlink", false);
			}

			if(extraStuff!=null)
				extraStuff.SetActive((newState == this.state));

		}
	}

}
