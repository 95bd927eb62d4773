/*
 * Serializable data holders for a player's record: win and game counters, losses by three causes,
 * a five-slot history, best values, medal counts, twelve trophy counters in three groups of four
 * tiers, and two long values kept for mini games. They hold no logic except one clamped property,
 * and [Serializable] lets Unity store them and show them as inspector fields.
 */
using System;
using UnityEngine;

namespace Galranix
{
    [Serializable]
    public class Statistic
    {
        #region Fields

        public int won;

        public int lostPoints;

        public int lostTimeLimit;

        public int lostLeft;

        public int gamesPlayed;

        /// <summary>
        /// Each of the five slots starts at -1, so an unset slot can be told apart from a stored
        /// value of 0 or more.
        /// </summary>
        public int[] last5 = new int[5] { -1, -1, -1, -1, -1 };

        public int bestMove;

        public int bestGame;

        #endregion Fields

        #region Properties

        public int GamesPlayed
        {
            get
            {
                // Never returns less than 1: a raw count of 0 reads as 1 while 7 stays 7, so
                // dividing by it cannot hit zero.
                return Mathf.Max(gamesPlayed, 1);
            }
        }

        #endregion Properties
    }

    [Serializable]
    public class Medals
    {
        #region Fields

        public int tactic;
        public int PerfMove;
        public int GoodMove;
        public int ExcelMove;
        public int allStars;
        public int stars;
        public int inCorner;
        public int words;
        public int w25;
        public int w10;
        public int w5;
        public int bonusH;
        public int revenge;
        public int overhit;
        public int titans;
        public int grand;

        #endregion Fields
    }

    [Serializable]
    public class Trophies
    {
        #region Fields

        public int NormalGamer;
        public int GoodGamer;
        public int BetterGamer;
        public int BestGamer;
        /// <summary>
        /// [Space] only adds a gap between the groups in the Unity inspector and has no effect on
        /// the stored values.
        /// </summary>
        [Space]
        public int NormalPower;
        public int GoodPower;
        public int BetterPower;
        public int BestPower;
        [Space]
        public int NormalTriumf;
        public int GoodTriumf;
        public int BetterTriumf;
        public int BestTriumf;

        #endregion Fields
    }

    [Serializable]
    public class MiniGameLastUsed
    {
        #region Fields

        public long giveAway;
        public long videoWatch;

        #endregion Fields
    }
}
