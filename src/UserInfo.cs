/*
 * Serializable account records. They cover the local user's identity, wallet, location and timed
 * virtual goods, plus the wider ExtraInfo profile with slots, lists, recent scores, statistics and
 * awards.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Galranix
{

	[Serializable]
	public class UserInfo
	{
		public string userId, displayName;
		public bool online;
		public Wallet currencies;
		public Location location;
		public Dictionary<string, long> virtualGoods;

		/// <summary>
		/// Returns false for a null dictionary or a missing id. Otherwise it is true only while the
		/// stored value exceeds GLOBAL.CurrentTimeSeconds times 1000. For example, 5000 is still
		/// active at time 4 but not at time 5.
		/// </summary>
		public bool CheckAdvantage(string id)
		{
			return null != virtualGoods && virtualGoods.ContainsKey(id) && virtualGoods[id] > GLOBAL.CurrentTimeSeconds * 1000;
		}
	}

	[Serializable]
	public class VirtualGoods
	{
		private int NoAds;
		private int ShowAll;
		private int AllSlots;
	}

	[Serializable]
	public class Location
	{
		public string country, city;
	}

	[Serializable]
	public class Wallet
	{
		public int coins, rocks, papers, scissors, shinny;
	}

	[Serializable]
	public class ExtraInfo
	{
		public string _id;
		public string fb_id;
		public int MaxSlots, FreeSlots;
		public int[] Slots;
		public long lastSeen;
		public string icon, bg, displayName;
		public string currentFrame = string.Empty;
		public bool isOnline, socialAccount = true;
		public string gender = "male";
		public int currentFame;
		public List<string> black, white;
		public List<int> last5scores;
		public int last5Sum;
		/// <summary>
		/// Five entries, each -1 until filled.
		/// </summary>
		public int[] last5 = { -1, -1, -1, -1, -1 };
		public Dictionary<string, Statistic> statistics = new Dictionary<string, Statistic>();
		public MiniGameLastUsed minis;
		public Medals medals;
		public Trophies trophies;
		public int power, games;
		public int winsInRow;
		public long VideoTimer;
		public bool IsSlotGifted = false;
	}

}
