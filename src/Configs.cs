/*
 * Serializable data holders for language letter settings, medal and star requirement lists, and
 * leaderboard state with current and previous entry sets and trophy tiers. They carry no logic of
 * their own, and field initializers give new instances their defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galranix
{
    /// <summary>
    /// letters maps string keys to ints; LettersPerMove starts at 3 and every other field starts at
    /// its type's default.
    /// </summary>
    [Serializable]
    public class LangConfig
    {
        public string _id;
        public Dictionary<string, int> letters;
        public int LettersPerMove = 3;
        public List<int> wordBonus;
        public int order;
        public List<int> LetterLeftBonus;
        public List<int> longWordBonus;
        public List<int> lwAmount;
        public List<int> wordsAmounts;
        public bool active;
    }

    /// <summary>
    /// Each AchivementConfig pairs a req value with a name, and each StarCofig pairs a req value
    /// with a coins value.
    /// </summary>
    [Serializable]
    public class MedalsConfig
    {
        public List<AchivementConfig> data;
        public List<StarCofig> expStars;
    }

    [Serializable]
    public class StarCofig
    {
        public int req;
        public int coins;
    }

    [Serializable]
    public class AchivementConfig
    {
        public string name;
        public int req;
    }

    /// <summary>
    /// _id starts as "bestPlayer"; both previousLB and currentLB use the same LeaderboardSet shape.
    /// </summary>
    [Serializable]
    public class Lb_Config
    {
        public string _id = "bestPlayer";
        public string keyScore;
        public int tNumber;
        public long expiresAt;
        public long duration;
        public bool hasPrevious;
        public LeaderboardSet previousLB;
        public LeaderboardSet currentLB;
        public List<LBTrophy> trophies;
    }

    /// <summary>
    /// Keeps one entry, myInfo, apart from the guys list.
    /// </summary>
    [Serializable]
    public class LeaderboardSet
    {
        public LeaderBoardEntry myInfo;
        public List<LeaderBoardEntry> guys;
    }

    [Serializable]
    public class LeaderBoardEntry
    {
        /// <summary>
        /// _id starts as an empty string, unlike displayName and trophy, which start null.
        /// </summary>
        public string _id = string.Empty;
        public int score;
        public string displayName;
        public long rank;
        public float rankPercent;
        public string trophy;
        public int coins;
    }

    [Serializable]
    public class LBTrophy
    {
        public string trophy;
        public int rank;
        public float rankPercent;
        public int coins;
        /// <summary>
        /// bg starts as "regular" when no other value is set.
        /// </summary>
        public string bg = "regular";
    }
}
