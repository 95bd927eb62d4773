/*
 * Serializable game records exchanged with the server. A gameInstance holds both players, the
 * state, timers and a GameData board, and the smaller classes describe letters, moves, scores and
 * limits. The board arrives as a flat cell list and is turned lazily into a square matrix.
 * DefaultField supplies an 11×11 layout when none was received. Derived properties compute time
 * remaining, whose turn it is relative to UserManager.myInfo, and per-move totals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galranix
{
	[Serializable]
	public class gameInstance
	{
		public PlayerDetails challenger;
		public PlayerDetails oponent;
		public GameState gameState;
		public string _id = string.Empty;
		public string winner;
		public string reason;
		public string nextPlayer;
		public int fieldSize = 11;
		public long inviteExpires;
		public long moveTimer;
		public long CreationTime;
		public long challExpires;
		public long turnLimit;
		public long endTime;
		public bool skipped;
		public long lastReminded;
		public string lang = "en";
		public GameData gameData;
		public LetterLimitsData letterLimitsData;
		public bool isResultSentToAnalytics = false;

        /// <summary>
        /// Picks the deadline by state: ISSUED uses inviteExpires, RUNNING and preSet use
        /// moveTimer, and any other state uses challExpires. It subtracts GLOBAL.CurrentTimeSeconds
        /// and floors the result to int, so the value turns negative once the deadline has passed.
        /// </summary>
        public long expires
        {
            get
            {
                switch (gameState)
                {
                    case GameState.ISSUED:
                        return Mathf.FloorToInt(inviteExpires - GLOBAL.CurrentTimeSeconds);
                    case GameState.RUNNING:
					case GameState.preSet:
						return Mathf.FloorToInt(moveTimer - GLOBAL.CurrentTimeSeconds);
                    default:
                        return Mathf.FloorToInt(challExpires - GLOBAL.CurrentTimeSeconds);
                }

			}
        }

		/// <summary>
		/// Only enum values 0 to 4 are tried, matched by name and case-sensitively. A string that
		/// matches none of them leaves gameState unchanged.
		/// </summary>
		public void SetState(string state)
		{
			for (int i = 0; i < 5; i++)
			{
				if (state == ((GameState)i).ToString())
				{
					gameState = (GameState)i;
					break;
				}
			}
		}

		/// <summary>
		/// Reading compares nextPlayer with the local user id. Setting true gives the turn to the
		/// local user's side and false gives it to the other side. A local user who is not the
		/// challenger is treated as the opponent.
		/// </summary>
		public bool MyMove
		{
			get
			{
				return nextPlayer == UserManager.myInfo.userId;
			}
			set
			{
				if (UserManager.myInfo.userId == challenger._id)
					nextPlayer = value ? challenger._id : oponent._id;
				else
					nextPlayer = value ? oponent._id : challenger._id;
			}
		}
	}

	[Serializable]
	public class PlayerDetails
	{
		public string displayName;
		public string _id;
		public string icon;
		public string currentFrame;
		public string fb_id;
		public string gender;
		public bool useSocial;
		public bool isOnline;
		public int score;
		public int power;
		public int dictTries = 9;
		public long challengeOpenTime = -1;
		public long challengeExpiresAfterOpen = -1;
		public int capsUsed;
		public int coinReward;
		public int powerReward;
		public Medals medals;
		public List<UsedLetter> lettersUsed;
	}

	[Serializable]
	public class UsedLetter
	{
		public string letter;
		public int count;
	}
	[Serializable]
	public class LetterLimitsData
	{
		public string _id;
		public List<LetterLimit> lettersLimit;
	}

	[Serializable]
	public class LetterLimit
	{
		public string letter;
		public int limit;
	}

	[Serializable]
	public class GameData
	{
		/// <summary>
		/// Flat cell list as serialised. cellsMatrix is built from it on the first read of Cells
		/// and is not rebuilt afterwards, so later changes to cells go unseen unless DefaultField
		/// rebuilds.
		/// </summary>
		[SerializeField]
		private List<string> cells;
		public List<string> words;
		public LastMove lastMove;
		private string[,] cellsMatrix;

		public string[,] Cells
		{
			get
			{

				if (null == cellsMatrix)
				{
					if (null == cells)
						cells = new List<string>();
					// Side is the floor of the square root of the count. 121 cells give 11, while
					// 120 give 10 and only the first 100 are used. An empty list gives an empty
					// matrix.
					int side = Mathf.FloorToInt(Mathf.Sqrt(cells.Count));
					cellsMatrix = new string[side, side];
					// The list is read row by row with y as the row, so cell (x, y) comes from
					// index x + y * side. Writing through Cells re-enters the getter, which
					// returns the matrix just assigned.
					for (int x = 0; x < side; x++)
						for (int y = 0; y < side; y++)
							Cells[x, y] = cells[x + (y * side)];
				}
				return cellsMatrix;
			}
		}

		/// <summary>
		/// Fills cells with the built-in 121-entry layout only when nothing was received. It then
		/// always rebuilds an 11×11 matrix, which needs at least 121 entries.
		/// </summary>
		public void DefaultField()
		{
			if (null == cells)
			{
				cells = new List<string> {
				  "Wx3", string.Empty, string.Empty, "Wx2", string.Empty, "Lx2", string.Empty, "Wx2", string.Empty, string.Empty, "Wx3"
				, string.Empty, "Lx3", "Lx2", "b25", "Lx2", "Lx3", "Lx2", string.Empty, "Lx2", "Lx3", string.Empty
				, string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", "b15", "Lx2", string.Empty, "Lx2", string.Empty
				, "Wx2", string.Empty, "Lx3", string.Empty, "Lx3", string.Empty, "Lx3", string.Empty, "Lx3", string.Empty, "Wx2"
				, string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", string.Empty
				, "Lx2", "Lx3", "Lx2", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "Lx2", "Lx3", "Lx2"
				, string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", string.Empty
				, "Wx2", string.Empty, "Lx3", string.Empty, "Lx3", string.Empty, "Lx3", string.Empty, "Lx3", string.Empty, "Wx2"
				, string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", string.Empty, "Lx2", string.Empty
				, string.Empty, "Lx3", "Lx2", string.Empty, "Lx2", "Lx3", "Lx2", string.Empty, "Lx2", "Lx3", string.Empty
				, "Wx3", string.Empty, "b50", "Wx2", string.Empty, "Lx2", string.Empty, "Wx2", string.Empty, string.Empty, "Wx3"
				};
			}



			cellsMatrix = new string[11, 11];
			for (int x = 0; x < 11; x++)
				for (int y = 0; y < 11; y++)
					Cells[x, y] = cells[x + (y * 11)];
		}

	}
	[Serializable]
	public class LastMove
	{
		public List<int> stars = new List<int>();
		public List<WordValueClass> words = new List<WordValueClass>();
		public int totalScore;
		public int letterBonus;
		public int longBonus;
		public int amountBonus;
		public int capsUsed;
		public int power;
		public Medals medals;
		public List<LetterMove> newLetters = new List<LetterMove>();

        /// <summary>
        /// Sum of all entries in stars, 0 when the list is empty.
        /// </summary>
        public int bonusPoints
        {
            get
            {
                int sum = 0;
                for (int i = 0; i < stars.Count; i++)
                    sum += stars[i];
                return sum;
            }
        }

        /// <summary>
        /// Length of the longest word, skipping null or empty entries; 0 when there are none.
        /// </summary>
        public int LongestWordLength
        {
            get
            {
                int maxLenth = 0;
                for (int i = 0; i < words.Count; i++)
                    if (!string.IsNullOrEmpty(words[i].word))
                        if (words[i].word.Length > maxLenth)
                            maxLenth = words[i].word.Length;
                return maxLenth;
            }
        }

	}

	public class PlayerMove
	{
		public List<IndexedWord> words;
		public List<LetterMove> newLetters;
	}
	[Serializable]
	public class LetterMove
	{
		public string letter;
		public letterPosition position;
		public int capT;
		public int cost;

		public LetterMove(string id, int[] pos, int capType, int value)
		{
			letter = id;
			position = new letterPosition(pos);
			cost = value;
			capT = capType;
		}
	}
	[Serializable]
	public class CapsMove
	{
		public string capType;
		public letterPosition position;
		public int amount;

		public CapsMove(string id, int[] pos, int amountN)
		{
			capType = id;
			position = new letterPosition(pos);
			amount = amountN;
		}
	}
	[Serializable]
	public class WordValueClass
	{
		public string word;
		public int value;

		public WordValueClass(string text, int newValue)
		{
			word = text;
			value = newValue;
		}
	}
	[Serializable]
	public class letterPosition
	{
		public int x;
		public int y;

		/// <summary>
		/// Takes x from pos[0] and y from pos[1], so pos needs at least two elements.
		/// </summary>
		public letterPosition(int[] pos)
		{
			x = pos[0];
			y = pos[1];
		}
	}


}
