/*
 * Binds a player's statistics, medal counts and trophy counts to Unity UI elements assigned in the
 * inspector. SetStats writes the game, win and loss counts with their percentage shares and passes
 * the last-five record to a Last5 view. SetMedals fills one MedalView per medal and trophy for a
 * single player, while SetMedalsCompare fills the same views with two players' counts side by
 * side. Each MedalView swaps its icon between an active and a grey sprite depending on whether a
 * shown count is positive. The class keeps no state beyond its serialized references, so its
 * methods can be called repeatedly and in any order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
	/// <summary>
	/// Marked serializable, so Unity stores and shows these fields inline when the class is a field
	/// of a component.
	/// </summary>
	[System.Serializable]
    public class UserInfoStats
    {
        public Text usernameTxt;
        public Text userClanTxt;
        public RawImage avatar;
        public Image avatarBackground;
        public Image avatarFrame;
		public RawImage clanIcon;
		public Text lastVisitTime;
		public Text playerLevelTxt;
        public Text winsAmountTxt;
        public Text winsInRowTxt;
        public Text gamesAmountTxt;
        public Text winsShare;
        public Text loseTimeOutTxt;
        public Text loseTimeOutPercentTxt;
        public Text losePointsTxt;
        public Text losePointsPercentTxt;
        public Text loseCapitulationTxt;
        public Text loseCapPercentTxt;
        public Text bestGame;
        public Text bestMove;
        public Last5 last5;
		public List<GameObject> starsImg;
		public Image starsBarImg;
		public Text showingLeft;
		public Text currentFame;

		/// <summary>
		/// Groups the icon, its two sprites and up to two count labels for one medal or trophy.
		/// </summary>
		[System.Serializable]
		public class MedalView
		{
			public Image icon;
			public Sprite activeSprite;
			public Sprite greySprite;
			public Text amountTxt;
			public Text amount2Txt;

			/// <summary>
			/// A count of zero or below shows greySprite, and any positive count shows
			/// activeSprite. With native set, SetNativeSize resizes the icon's rect to the pixel
			/// size of the sprite just assigned, so it has to come after the sprite swap.
			/// amount2Txt is not touched here.
			/// </summary>
			public void SetAmount(int amount, bool native = false)
			{
				if(amount > 0)
				{
					icon.sprite = activeSprite;
				}
				else
				{
					icon.sprite = greySprite;
				}

				if(native)
				{
					icon.SetNativeSize();
				}

				amountTxt.text = amount.ToString();
			}
			/// <summary>
			/// The icon is active when either count is positive, so it turns grey only when both
			/// are zero or below. Unlike SetAmount, this also writes amount2Txt, so that label must
			/// be assigned.
			/// </summary>
			public void SetCompareAmount(int amount1, int amount2, bool native = false)
			{
				if(amount1 > 0 || amount2 > 0)
				{
					icon.sprite = activeSprite;
				}
				else
				{
					icon.sprite = greySprite;
				}

				if(native)
				{
					icon.SetNativeSize();
				}

				amountTxt.text = amount1.ToString();
				amount2Txt.text = amount2.ToString();
			}
		}

		[Space]
		[Header("Medals")]
		public MedalView wins25;
		[Space]public MedalView wins10;
		[Space]public MedalView wins5;
		[Space]public MedalView allStars;
		[Space]public MedalView GoodMove;
		[Space]public MedalView PerfMove;
		[Space]public MedalView ExcellMove;
		[Space]public MedalView tactic;
		[Space]public MedalView inCorner;
		[Space]public MedalView words;
		[Space]public MedalView titans;
		[Space]public MedalView grand;
		[Space]public MedalView bonusH;
		[Space]public MedalView overhit;
		[Space]public MedalView revenge;
		[Space]
		[Header("Trophy")]
		public MedalView normalPlayer;
		public MedalView goodPlayer;
		public MedalView betterPlayer;
		public MedalView bestPlayer;
		[Space]public MedalView normalPower;
		public MedalView goodPower;
		public MedalView betterPower;
		public MedalView bestPower;
		[Space]public MedalView normalTrophy;
		public MedalView goodTrophy;
		public MedalView betterTrophy;
		public MedalView bestTrophy;

		public void SetStats(Statistic stats)
		{
			// The percentage per game is computed once in floating point and each share is the
			// count times this factor. For example, 40 games gives 2.5 per game, so 13 wins is
			// 32.5.
			float percentPerGame = 100f / stats.GamesPlayed;
			// gamesAmountTxt, bestGame, bestMove and last5 are optional and are skipped when
			// unassigned. The count labels passed to SetStat are used without a check.
			if(gamesAmountTxt != null)
				gamesAmountTxt.text = stats.gamesPlayed.ToString();
			SetStat(winsAmountTxt, winsShare, stats.won, percentPerGame);
			SetStat(loseTimeOutTxt, loseTimeOutPercentTxt, stats.lostTimeLimit, percentPerGame);
			SetStat(losePointsTxt, losePointsPercentTxt, stats.lostPoints, percentPerGame);
			SetStat(loseCapitulationTxt, loseCapPercentTxt, stats.lostLeft, percentPerGame);
			if(bestGame != null)
				bestGame.text = stats.bestGame.ToString();
			if(bestMove != null)
				bestMove.text = stats.bestMove.ToString();
			if(last5 != null)
			{
				last5.Set(stats.last5);
			}
		}

		/// <summary>
		/// Trophy views pass native as true, so their icons take the sprite's own size. Medal views
		/// keep the size set in the layout.
		/// </summary>
		public void SetMedals(Medals medals, Trophies trophy)
		{
			wins25.SetAmount(medals.w25);
			wins10.SetAmount(medals.w10);
			wins5.SetAmount(medals.w5);
			allStars.SetAmount(medals.allStars);
			PerfMove.SetAmount(medals.PerfMove); 
			GoodMove.SetAmount(medals.GoodMove);
			ExcellMove.SetAmount(medals.ExcelMove);
			inCorner.SetAmount(medals.inCorner);
			words.SetAmount(medals.words);
			tactic.SetAmount(medals.tactic);
			titans.SetAmount(medals.titans);
			grand.SetAmount(medals.grand);
			bonusH.SetAmount(medals.bonusH);
			overhit.SetAmount(medals.overhit);
			revenge.SetAmount(medals.revenge);

			normalPlayer.SetAmount(trophy.NormalGamer, true);
			goodPlayer.SetAmount(trophy.GoodGamer, true);
			betterPlayer.SetAmount(trophy.BetterGamer, true);
			bestPlayer.SetAmount(trophy.BestGamer, true);
			normalPower.SetAmount(trophy.NormalPower, true);
			goodPower.SetAmount(trophy.GoodPower, true);
			betterPower.SetAmount(trophy.BetterPower, true);
			bestPower.SetAmount(trophy.BestPower, true);
			normalTrophy.SetAmount(trophy.NormalTriumf, true);
			goodTrophy.SetAmount(trophy.GoodTriumf, true);
			betterTrophy.SetAmount(trophy.BetterTriumf, true);
			bestTrophy.SetAmount(trophy.BestTriumf, true);
		}

		/// <summary>
		/// Each view gets the same member from both players' records, with the first player's count
		/// in amountTxt. Every view used here needs amount2Txt assigned.
		/// </summary>
		public void SetMedalsCompare(Medals medals, Trophies trophies1, Medals medals2, Trophies trophies2)
		{
			wins25.SetCompareAmount(medals.w25, medals2.w25);
			wins10.SetCompareAmount(medals.w10, medals2.w10);
			wins5.SetCompareAmount(medals.w5, medals2.w5);
			allStars.SetCompareAmount(medals.allStars, medals2.allStars);
			PerfMove.SetCompareAmount(medals.PerfMove, medals2.PerfMove); 
			GoodMove.SetCompareAmount(medals.GoodMove, medals2.GoodMove);
			ExcellMove.SetCompareAmount(medals.ExcelMove, medals2.ExcelMove);
			inCorner.SetCompareAmount(medals.inCorner, medals2.inCorner);
			words.SetCompareAmount(medals.words, medals2.words);
			tactic.SetCompareAmount(medals.tactic, medals2.tactic);
			titans.SetCompareAmount(medals.titans, medals2.titans);
			grand.SetCompareAmount(medals.grand, medals2.grand);
			bonusH.SetCompareAmount(medals.bonusH, medals2.bonusH);
			overhit.SetCompareAmount(medals.overhit, medals2.overhit);
			revenge.SetCompareAmount(medals.revenge, medals2.revenge);

			normalPlayer.SetCompareAmount(trophies1.NormalGamer, trophies2.NormalGamer, true);
			goodPlayer.SetCompareAmount(trophies1.GoodGamer, trophies2.GoodGamer, true);
			betterPlayer.SetCompareAmount(trophies1.BetterGamer, trophies2.BetterGamer, true);
			bestPlayer.SetCompareAmount(trophies1.BestGamer, trophies2.BestGamer, true);
			normalPower.SetCompareAmount(trophies1.NormalPower, trophies2.NormalPower, true);
			goodPower.SetCompareAmount(trophies1.GoodPower, trophies2.GoodPower, true);
			betterPower.SetCompareAmount(trophies1.BetterPower, trophies2.BetterPower, true);
			bestPower.SetCompareAmount(trophies1.BestPower, trophies2.BestPower, true);
			normalTrophy.SetCompareAmount(trophies1.NormalTriumf, trophies2.NormalTriumf, true);
			goodTrophy.SetCompareAmount(trophies1.GoodTriumf, trophies2.GoodTriumf, true);
			betterTrophy.SetCompareAmount(trophies1.BetterTriumf, trophies2.BetterTriumf, true);
			bestTrophy.SetCompareAmount(trophies1.BestTriumf, trophies2.BestTriumf, true);
		}

		void SetStat(Text txtValue, Text txtShare, int value, float percentPerGame)
		{
			txtValue.text = value.ToString();
			// txtShare is tested through Unity's bool conversion, which is false when the label is
			// unassigned or destroyed, so a count can be shown without a percentage.
			if(txtShare)
			{
				// FloorToInt rounds down, so the 32.5 from the example above is shown as "32%".
				txtShare.text = Mathf.FloorToInt(value * percentPerGame) + "%";
			}
		}
    }
}
