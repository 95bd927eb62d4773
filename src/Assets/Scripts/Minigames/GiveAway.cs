/*
 * Runs a one-shot rock-paper-scissors giveaway: the player's choice of cap type always earns some
 * caps, 50 for a win, 10 for a draw or 5 for a loss, plus Minigames' waiting power. Start shows
 * the current cap counts. Play picks the result at random, derives the opponent's cap from it,
 * updates the visuals and profit label, sends the reward to the server and sets the used flag so
 * later calls do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class GiveAway : MonoBehaviour
    {
        public List<GameObject> myActiveCaps;
        public List<GameObject> oponentActiveCaps;

        public GameObject blocking;
        public int won;

        /// <summary>
        /// Set by Play to the cap type at index myMove + 1.
        /// </summary>
        public Cell.CapType myChoose;

        public Text wonTxt, wonPowerTxt;

        public Text papersText, papersProfit;
        public Text rocksText, RocksProfit;
        public Text scissorsText, scissorsProfit;

        /// <summary>
        /// Once Play has run, it sets this flag, and every later Play call returns at once.
        /// </summary>
        public bool used;

        public GameObject drawGO;
        public GameObject winGO;
        public GameObject looseGO;
        public GameObject explanation;
        public Image winCapsIcon;

        private void Start()
        {
            scissorsText.text = UserManager.myInfo.currencies.scissors.ToString();
            rocksText.text = UserManager.myInfo.currencies.rocks.ToString();
            papersText.text = UserManager.myInfo.currencies.papers.ToString();
        }

        void Play(int myMove)
        {
            if (used)
                return;
            

            if (explanation != null)
                Destroy(explanation);

            myChoose = (Cell.CapType)(myMove + 1);
            // Range gives 1 to 100 inclusive, so 91 to 100 is a win (10%), 46 to 90 a draw (45%)
            // and 1 to 45 a loss (45%).
            int opponentMove = Random.Range(1, 101);
            if (opponentMove > 90)//win
            {
                won = 50;
                if (winGO != null)
                    winGO.SetActive(true);
                // On a win the opponent shows the next index: a myMove of 0 gives 1, and 2 wraps
                // to 0.
                opponentMove = (myMove + 1)% 3;

            }
            else if (opponentMove > 45)//draw
            {
                won = 10;
                if (drawGO != null)
                    drawGO.SetActive(true);
                opponentMove = myMove;
            }
            else//loose
            {
                won = 5;
                if (looseGO != null)
                    looseGO.SetActive(true);
                // On a loss the player's cap group moves to the first sibling so it is drawn
                // beneath the others.
                myActiveCaps[myMove].transform.parent.SetAsFirstSibling();
                // On a loss the opponent shows the index two ahead: a myMove of 0 gives 2 and 1
                // gives 0.
                opponentMove = (myMove + 2) % 3;
            }
            wonTxt.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("Chances/Game1/YouWon"),won,SmartLocalization.LanguageManager.Instance.GetTextValue(myChoose.ToString()));
            wonPowerTxt.text = "<size=50>+"+Minigames.Instance.PowerForWaitingRecieved+ "</size>\n" + SmartLocalization.LanguageManager.Instance.GetTextValue("power");
            winCapsIcon.sprite = Resources.Load<Sprite>("UI/BG/old_" + myChoose.ToString());
            myActiveCaps[myMove].SetActive(true);
            oponentActiveCaps[opponentMove].SetActive(true);
            // Shows the blocking overlay once a move has been played.
            blocking.SetActive(true);
            string capsType = string.Empty;
            if (myChoose == Cell.CapType.paper)
            {
                papersProfit.gameObject.SetActive(true);
                papersProfit.text = "+" + won;
                capsType = "papers";
            }
            else if (myChoose == Cell.CapType.rock)
            {
                RocksProfit.gameObject.SetActive(true);
                RocksProfit.text = "+" + won;
                capsType = "rocks";
            }
            else
            {
                scissorsProfit.gameObject.SetActive(true);
                scissorsProfit.text = "+" + won;
                capsType = "scissors";
            }
            // The reward goes to the server with the cap name, the caps won and the waiting power,
            // the same values shown on screen.
            GLOBAL.Instance.currentServer.GiveAway(capsType, won, Minigames.Instance.PowerForWaitingRecieved);
            used = true;
        }

        public void CloseAndDestroy()
        {
            Destroy(gameObject);
        }

    }
}
