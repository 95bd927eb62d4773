/*
 * Shows the end-of-match screen from a gameInstance. It decides which side is the local player,
 * fills both user frames, the coin, power and caps figures, the win or loss objects, the localized
 * reason texts and the medal counters. Then it presses the stats button. One instance is loaded
 * from Resources on first use, placed under the scene's Canvas, and reused after that.
 */
using System;
using UnityEngine;
using SmartLocalization;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Galranix
{
	public class GameOver : MonoBehaviour
	{
		/// <summary>
		/// Lazily created by Show and reused for later games while the object still exists.
		/// </summary>
		static GameOver instance;
		[SerializeField]
		UserFrame myUser;
		[SerializeField]
		UserFrame oponent;
        [SerializeField]
        List<GameObject> winGos;
        [SerializeField]
        List<GameObject> looseGos;
        public Text reason;
		public Text reasonExpl;
		public Image flag;
		public Text coinsGet;
		public Text powerGet;
        public Text convertedPower;
        public Text capsUsed;
		//Medals
		[Space]
		[Header("Medals")]
		public Text wins25;
		public Text wins10;
		public Text wins5;
		public Text allStars;
		public Text GoodMove;
		public Text PerfMove;
		public Text ExcellMove;
		public Text tactic;
		public Text inCorner;
		public Text words;
		public Text revenge;
		public Text overHit;
		public Text bonusHunter;
		public Text titan;
		public Text grand;
		public Button statsBtn;

		string id;
		/// <summary>
		/// A destroyed instance compares as false under Unity's object equality, so it is loaded
		/// again on the next call.
		/// </summary>
		public static void Show(gameInstance game)
		{
			if (!instance)
			{
				instance = Instantiate(Resources.Load<GameOver>("GameOver"), FindObjectOfType<Canvas>().transform);
			}
			instance.show(game);
		}
		/// <summary>
		/// Returns to the menu scene, and does nothing if the menu is already active.
		/// </summary>
		public void Close()
		{
			if (SceneManager.GetActiveScene().name != Constants.MenuScene)
			{
				GLOBAL.LoadLevel(Constants.MenuScene);
			}
		}
		void show(gameInstance game)
		{
			id = game._id;
			// Moving the object to the last sibling draws it above the other children of its
			// parent.
			transform.SetAsLastSibling();
			gameObject.SetActive(true);
			flag.sprite = Resources.Load<Sprite>("Flags/" + game.lang);
			// Winning is decided by comparing game.winner with the local user id, independent of
			// which side the player was on.
			bool won = game.winner == UserManager.myInfo.userId;
			if (game.challenger._id == UserManager.myInfo.userId)
			{
				myUser.SetGuy(game.challenger, false);
				oponent.SetGuy(game.oponent, false);
				// Coins are 10 for each whole 100 points, and only on a win; for example, a score
				// of 257 gives 257/100 = 2 and shows "+20".
				coinsGet.text = (won ? "+" + (game.challenger.score / 100) * 10 : "0");
                convertedPower.text = game.challenger.power.ToString();
                capsUsed.text = game.challenger.capsUsed.ToString();
                // Power is a tenth of the score rounded down, win or lose; for example, a score of
                // 257 shows "+25".
                powerGet.text = "+"+Mathf.FloorToInt(.1f * game.challenger.score).ToString();
            }
			else
			{
				// Here the local player is the opponent side, so the frames are swapped and the
				// opponent's figures are used.
				oponent.SetGuy(game.challenger, false);
				myUser.SetGuy(game.oponent, false);
                convertedPower.text = game.oponent.power.ToString();
                capsUsed.text = game.oponent.capsUsed.ToString();
                coinsGet.text = (won ? "+" + (game.oponent.score / 100) * 10 : "0");
                powerGet.text = "+" + Mathf.FloorToInt(.1f * game.oponent.score).ToString();
            }
            SoundManager.PlayOnce((won) ? "Win" : "Defeat");
            foreach (var f in winGos)
            {
                f.SetActive(won);
            }
            foreach (var f in looseGos)
            {
                f.SetActive(!won);
            }
            reason.text = LanguageManager.Instance.GetTextValue("GameOver/" + game.reason);
			// The reason key and its "_Expl" variant must both exist in the localization data
			// under GameOver/.
			reasonExpl.text = LanguageManager.Instance.GetTextValue(string.Format("GameOver/{0}_Expl", game.reason));
			// The medals come from the local player's side, chosen with the same challenger-id
			// test as above.
			PlayerDetails player = game.oponent;
			if (UserManager.myInfo.userId == game.challenger._id)
				player = game.challenger;
			SetMedal(wins10, player.medals.w10);
			SetMedal(wins5, player.medals.w5);
			SetMedal(wins25, player.medals.w25);
			SetMedal(GoodMove, player.medals.GoodMove);
			SetMedal(PerfMove, player.medals.PerfMove); 
			SetMedal(ExcellMove, player.medals.ExcelMove);
			SetMedal(tactic, player.medals.tactic); 
			SetMedal(words, player.medals.words); 
			SetMedal(allStars, player.medals.allStars); 
			SetMedal(inCorner, player.medals.inCorner); 
			SetMedal(bonusHunter, player.medals.bonusH); 
			SetMedal(revenge, player.medals.revenge); 
			SetMedal(overHit, player.medals.overhit);
			SetMedal(titan, player.medals.titans);
			SetMedal(grand, player.medals.grand);
			// Invoking the listeners opens the stats view as if the button had been pressed.
			statsBtn.onClick.Invoke();
		}
		void SetMedal(Text txt, int amount)
		{
			// The medal's parent is shown only for counts above zero, so medals the player did not
			// earn stay hidden.
			txt.transform.parent.gameObject.SetActive((amount > 0));
			txt.text = amount.ToString();
		}
	}
}
