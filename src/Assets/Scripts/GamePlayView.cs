/*
 * Drives the match screen of a word game from the shared GamePlayController. Start works out which
 * player record belongs to the current user and fills both player frames. It then subscribes to
 * the controller's events, so word edits, submissions and turn sending update the buttons and the
 * animated status text. After a turn is sent, or when the last move is requested, MoveSummary
 * fills a results panel with score, bonuses, words, stars and medals. The class also runs the
 * dictionary lookup with its try counter, a paged explanation panel and KnockModule notifications.
 * For 7x7 fields it runs a once-per-second turn countdown hooked to GLOBAL.onSecond.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

namespace Galranix
{
    public class GamePlayView : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so each newly woken view replaces the previous one as the static access
        /// point.
        /// </summary>
        public static GamePlayView Instance;

        public GamePlayController controller;

        public UserFrame myFrame;
        public UserFrame oponentFrame;
        public Text turnTimer;
        public Text scissorsAmount, rockAmount, paperAmount;
        /// <summary>
        /// Seconds left in the current turn, starting at 300 (05:00). InitTimer can only lower it
        /// toward moveTimer, while UpdateTimerAfterResume sets it outright.
        /// </summary>
        public int currentTurnTime = 300;
        public Text currentState;
        public GameObject SubmitGO;
        public GameObject blockScreen;
        public Button acceptBTN, cancelBTN, removeAllLetters, moveBTN, skipBTN;
        /// <summary>
        /// Indexed by SetColor and SetLetterColor: 0 for a zero bonus, 1 for the first matched
        /// tier, 3 for the second matched tier and 2 for any other nonzero amount.
        /// </summary>
        public Color[] colorScoreVariation = new Color[] { Color.grey, Color.green, Color.red, Color.blue };
        public Image flag;
        /// <summary>
        /// Start makes each of these buttons non-interactable when it is not the local player's
        /// move.
        /// </summary>
        public List<Button> ifNotMyTurn;

        public WordFromList wordPrefab;
        public GameObject listOfWordsGO;
        public Transform wordsParent;
        public Button listOfWordsBTN, lastMove;

        public Button helpDictionaryBTN;
        public Text triesLeftTxt, triesLeftTxt2;
        public GameObject blinker;

        [Space, Header("move results")]
        public GameObject moveResults;
        public WordFromList moveResultWord;
        public Transform resWordsParent;
        public GameObject starPrefab;
        public Transform starParent;

        public Text resTotalScore, resLetterBonus, resLetterAmount, resWordsBonus, resWordsAmount, reslongestBonus, reslongestAmount, powerEarned, capsUsed;

        [Space, Header("Medals")]
        public Text wins25;
        public Text wins10, wins5, allStars, GoodMove, PerfMove, ExcellMove, tactic, inCorner, words, revenge, overHit, bonusHunter, titan, grand;

        public Button statsBtn;

        public playSound sound;

        [Space, Header("lastmove")]
        public List<GameObject> lastMoveGO;

        public GameObject ExtraMoveResults;

        public GameObject MoveSkipped;

        [Space, Header("Explanation")]
        public GameObject explanation;
        public List<GameObject> listOfExplanation;
        /// <summary>
        /// When true, NextExplanation wraps around both ends of the page list and keeps both arrows
        /// visible.
        /// </summary>
        [SerializeField]
        private bool cycled;

        private int currentExplanation;
        public GameObject nextExpl, prevExpl;
        public Text vocabWord;
        public Transform vocabularyParent;
        public GameObject Search;
        /// <summary>
        /// Keeps InitTimer from adding TickTurnTimer to GLOBAL.onSecond a second time. OnDisable
        /// clears it along with the subscription.
        /// </summary>
        private bool IsTimerTicking;

        private void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        void Start()
        {
            Tutorial.ActionTutorial("onGameScene");
            controller = GamePlayController.instance;
            // Without a controller the view stays unfilled and none of the controller events below
            // get subscribed.
            if (controller == null) return;

            // An invitee opening a preSet challenge gets an accept/decline alert listing the
            // language, time limit and field size. Accepting marks the game RUNNING, and only 7x7
            // games call OnChallengeOpen right away. Declining returns to the menu scene.
            if (controller.gameData.gameState == GameState.preSet)
                if (controller.gameData.oponent._id == UserManager.myInfo.userId)
                {
                    string description = LanguageManager.Instance.GetTextValue("Game/AcceptInvite");
                    description += "\n" + LanguageManager.Instance.GetTextValue("Game/InvitationAcceptVocabulary") + ": <color=#ff0000ff>" + GamePlayController.instance.gameData.lang.ToUpperInvariant() + "</color>";
                    description += "\n" + LanguageManager.Instance.GetTextValue("Game/InvitationAcceptTimeLimit") + ": <color=#ff0000ff>";
                    // Only field size 11 shows the 24-hour label; every other size shows the
                    // 5-minute label.
                    description += (controller.gameData.fieldSize == 11) ? LanguageManager.Instance.GetTextValue("NewGame/24H") : LanguageManager.Instance.GetTextValue("NewGame/5Min");
                    description += "</color>";
                    description += "\n" + LanguageManager.Instance.GetTextValue("Game/InvitationAcceptFieldSize") + ": <color=#ff0000ff>";
                    description += controller.gameData.fieldSize + "x" + controller.gameData.fieldSize + "</color>";
                    Alert.ShowAlert(description, false, 0, () =>
                    {
                        SessionsController.Instance.AcceptChallenge(controller.gameData._id);
                        controller.gameData.gameState = GameState.RUNNING;
                        if (controller.gameData.fieldSize == 7)
                        {
                            controller.OnChallengeOpen();
                        }

                    }, () =>
                    {
                        SessionsController.Instance.DeclineChallenge(controller.gameData._id);
                        GLOBAL.LoadLevel(Constants.MenuScene);
                    });
                }

            // If the current user is stored as the oponent record, that record is "mine" and the
            // challenger is shown opposite, otherwise the reverse. MyMove decides which frame is
            // drawn as the turn holder, and its negation decides the other.
            int tryLeft = 0;
            if (controller.gameData.oponent._id == UserManager.myInfo.userId)
            {
                tryLeft = controller.gameData.oponent.dictTries;
                myFrame.SetGuy(controller.gameData.oponent, controller.gameData.MyMove);
                oponentFrame.SetGuy(controller.gameData.challenger, !controller.gameData.MyMove);
            }
            else
            {
                tryLeft = controller.gameData.challenger.dictTries;
                myFrame.SetGuy(controller.gameData.challenger, controller.gameData.MyMove);
                oponentFrame.SetGuy(controller.gameData.oponent, !controller.gameData.MyMove);
            }

            // While it is the other player's move, blockScreen stays active over the board.
            blockScreen.SetActive(!controller.gameData.MyMove);

            if (!controller.gameData.MyMove)
            {
                ChangeStateText(LanguageManager.Instance.GetTextValue("Game/OponentMove"));
                foreach (var item in ifNotMyTurn)
                {
                    item.interactable = false;
                }
            }
            else
            {
                ChangeStateText(LanguageManager.Instance.GetTextValue("Game/MyMove"));
            }
            UpdateCaps();


            controller.onSubmitting += Submitting;
            controller.onWordCorrected += ModificationMade;
            controller.onWordSubmitted += WordSubmitted;
            controller.onWordSubmittionFailed += WordSubmittionFailed;
            controller.letterAmountChanged += LettersAmountChanged;
            // The controller sends a localization key here, and it is shown translated.
            controller.onPartialEvent += (s) => { ChangeStateText(LanguageManager.Instance.GetTextValue(s)); };

            controller.turnSentSuccessed += TurnSent;
            controller.turnSendFailed += TurnNotSent;

            if (controller.gameData.gameState != GameState.preSet)
                lastMove.interactable = true;
            else
                lastMove.interactable = false;

            // Both buttons stay disabled until WordSubmitted sees at least one submitted word.
            listOfWordsBTN.interactable = false;
            moveBTN.interactable = false;

            // The sprite path is built from the game's language code, for example lang "en" loads
            // "Flags/en".
            flag.sprite = Resources.Load<Sprite>("Flags/" + controller.gameData.lang);

            // With the "voc" advantage, the local try count is forced to 1000 so the help button
            // enables, and the labels show infinity. Otherwise a negative stored count is shown as
            // 0.
            if (UserManager.myInfo.CheckAdvantage("voc"))
            {
                tryLeft = 1000;
                triesLeftTxt.text = triesLeftTxt2.text = "∞";
            }
            else
            {
                triesLeftTxt.text = triesLeftTxt2.text = Mathf.Max(0, tryLeft).ToString();
            }

            helpDictionaryBTN.interactable = tryLeft > 0;

            // The countdown label is only shown on 7x7 fields, matching InitTimer and
            // UpdateTurnTimeLeft.
            turnTimer.gameObject.SetActive(controller.gameData.fieldSize == 7);

            if (!UserManager.myInfo.CheckAdvantage(Constants.Boost_OffAds))
            {
                // Caches the interstitial ad so ShowAds can display it later; skipped for users
                // with the ads-off boost.
                AdsManager.Instance.CacheInterstitialAd();
            }
        }

        /// <summary>
        /// Shows the previous move: all lastMoveGO objects are re-enabled and the extra results are
        /// hidden. When MoveSkipped is assigned, a skipped move shows it and hides lastMoveGO[2],
        /// so the list needs at least three entries.
        /// </summary>
        public void ShowLastMove()
        {
            foreach (GameObject g in lastMoveGO)
            {
                g.SetActive(true);
            }

            ExtraMoveResults.SetActive(false);
            if (MoveSkipped != null)
            {
                MoveSkipped.SetActive(controller.gameData.skipped);
                lastMoveGO[2].SetActive(!controller.gameData.skipped);
            }

            MoveSummary(controller.gameData.gameData.lastMove);
        }

        /// <summary>
        /// Accept and cancel are disabled whatever the state; SubmitGO is shown only while state is
        /// true.
        /// </summary>
        private void Submitting(bool state)
        {
            acceptBTN.interactable = cancelBTN.interactable = false;
            if (SubmitGO != null) SubmitGO.SetActive(state);
        }

        /// <summary>
        /// Runs when the controller reports a sent turn. It mirrors ShowLastMove in reverse by
        /// showing ExtraMoveResults and hiding the last-move objects. It adopts the returned game
        /// state, silences sound once the game is COMPLETED and hands the move to the other player.
        /// </summary>
        private void TurnSent(gameInstance data)
        {
            if (data.gameState == GameState.COMPLETED && sound != null) sound.enabled = false;

            ExtraMoveResults.SetActive(true);
            foreach (GameObject g in lastMoveGO)
            {
                g.SetActive(false);
            }

            controller.gameData.gameState = data.gameState;


            MoveSkipped.SetActive(false);
            MoveSummary(data.gameData.lastMove);
            controller.gameData.MyMove = false;
        }

        /// <summary>
        /// First moves the session's current game to RUNNING unless it is still preSet. Then it
        /// opens the results panel and calls statsBtn's click listeners as if it had been pressed,
        /// and fills every label from the LastMove data.
        /// </summary>
        private void MoveSummary(LastMove data)
        {
            if (SessionsController.Instance.currentGame != null && SessionsController.Instance.currentGame.gameState != GameState.preSet)
                SessionsController.Instance.currentGame.gameState = GameState.RUNNING;


            moveResults.SetActive(true);
            statsBtn.onClick.Invoke();
            resTotalScore.text = data.totalScore.ToString();
            resWordsAmount.text = data.words.Count.ToString();
            powerEarned.text = data.power.ToString();
            capsUsed.text = data.capsUsed.ToString();

            // Word-count and longest-word bonuses go through SetColor, while the letter bonus goes
            // through SetLetterColor. Each is compared against its own tier list from the
            // controller's config.
            SetColor(resWordsBonus, data.amountBonus, controller.curConfig.wordBonus);

            resLetterAmount.text = data.newLetters.Count.ToString();
            SetLetterColor(resLetterBonus, data.letterBonus, controller.curConfig.LetterLeftBonus);

            reslongestAmount.text = data.LongestWordLength.ToString();
            SetColor(reslongestBonus, data.longBonus, controller.curConfig.longWordBonus);

            // Destroy only takes effect at the end of the frame, so childCount and the child
            // indices stay stable while this loop runs.
            for (int i = 0; i < resWordsParent.childCount; i++)
            {
                Destroy(resWordsParent.GetChild(i).gameObject);
            }
            foreach (var item in data.words)
            {
                WordFromList newWord = Instantiate(moveResultWord, resWordsParent);
                newWord.wordStringTxt.text = item.word;
                newWord.wordValueTxt.text = item.value.ToString();
            }

            for (int i = 0; i < starParent.childCount; i++)
            {
                Destroy(starParent.GetChild(i).gameObject);
            }
            foreach (var item in data.stars)
            {
                GameObject newStar = Instantiate(starPrefab, starParent);
                newStar.GetComponentInChildren<Text>().text = item.ToString();
                // The star's value picks its background, for example a star of 3 loads "UI/BG/b3".
                newStar.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/BG/b" + item);
            }

            // Each medal row stays hidden unless its count is positive.
            SetMedal(wins10, data.medals.w10);
            SetMedal(wins5, data.medals.w5);
            SetMedal(wins25, data.medals.w25);
            SetMedal(GoodMove, data.medals.GoodMove);
            SetMedal(PerfMove, data.medals.PerfMove);
            SetMedal(ExcellMove, data.medals.ExcelMove);
            SetMedal(tactic, data.medals.tactic);
            SetMedal(words, data.medals.words);
            SetMedal(allStars, data.medals.allStars);
            SetMedal(inCorner, data.medals.inCorner);
            SetMedal(bonusHunter, data.medals.bonusH);
            SetMedal(revenge, data.medals.revenge);
            SetMedal(overHit, data.medals.overhit);
            SetMedal(titan, data.medals.titans);
            SetMedal(grand, data.medals.grand);
        }

        /// <summary>
        /// Shows the text's parent row only when amount is above zero, so negative counts are
        /// hidden too. The number is still written either way.
        /// </summary>
        private void SetMedal(Text txt, int amount)
        {
            txt.transform.parent.gameObject.SetActive(amount > 0);
            txt.text = amount.ToString();
        }

        /// <summary>
        /// Example with variance [10, 20]: 0 is grey, 10 green, 20 blue and 15 red. A nonzero
        /// amount needs variance[0], and one that misses it also needs variance[1].
        /// </summary>
        private void SetColor(Text txt, int amount, List<int> variance)
        {
            txt.text = "+" + amount.ToString();
            if (amount == 0) txt.color = colorScoreVariation[0];
            else
       if (amount == variance[0]) txt.color = colorScoreVariation[1];
            else
                if (amount == variance[1]) txt.color = colorScoreVariation[3]; else
                txt.color = colorScoreVariation[2];
        }

        /// <summary>
        /// Matches on variance[2] before variance[1]. For example, with [5, 10, 15], 15 is green,
        /// 10 blue, and 5 or 7 red. Any nonzero amount needs at least three entries.
        /// </summary>
        private void SetLetterColor(Text txt, int amount, List<int> variance)
        {
            txt.text = "+" + amount.ToString();
            if (amount == 0) txt.color = colorScoreVariation[0];
            else
       if (amount == variance[2]) txt.color = colorScoreVariation[1];
            else
                if (amount == variance[1]) txt.color = colorScoreVariation[3]; else
                txt.color = colorScoreVariation[2];
        }

        /// <summary>
        /// The reason is not shown. Retrying calls DoTurn again. Giving up loads scene 1, and a
        /// preSet challenge is closed on the server first.
        /// </summary>
        private void TurnNotSent(string reason)
        {
            Alert.ShowAlert("Game/notSent", true, 3,
                  () => { controller.DoTurn(); },
                  () =>
                  {
                      if (controller.gameData.gameState == GameState.preSet)
                      {
                          SessionsController.Instance.CloseChallenge(GamePlayController.instance.gameData._id);
                      }
                      GLOBAL.LoadLevel(1);
                  });
        }

        /// <summary>
        /// Accept needs a word that mixes at least one newly placed letter with at least one letter
        /// already on the board. For example, a word made only of new letters keeps it disabled.
        /// Cancel needs at least one letter.
        /// </summary>
        private void ModificationMade(GamePlayController.WordsSubmitted tempWord)
        {
            ChangeStateText(string.Format(LanguageManager.Instance.GetTextValue("Game/CurWordFormat"), tempWord.value, tempWord.calculatedValue));
            bool oldLetter = false;
            bool newLetter = false;
            foreach (var item in tempWord.letters)
            {
                if (item.newLetter)
                    newLetter = true;
                else
                    oldLetter = true;
            }
            acceptBTN.interactable = (newLetter && oldLetter);
            cancelBTN.interactable = (tempWord.letters.Count > 0);
        }

        private void LettersAmountChanged(int amount)
        {
            removeAllLetters.interactable = amount > 0;
        }
        private void WordSubmitted(GamePlayController.WordsSubmitted tempWord)
        {
            // The status line shows the submitted-word count, the move's running total and its
            // letter bonus from the controller.
            ChangeStateText(string.Format(LanguageManager.Instance.GetTextValue("Game/CurscoreFormat"), controller.wordsSubmitted.Count, controller.currentMove.totalScore, controller.currentMove.letterBonus));
            moveBTN.interactable = listOfWordsBTN.interactable = controller.wordsSubmitted.Count > 0;
            acceptBTN.interactable = cancelBTN.interactable = false;
        }

        /// <summary>
        /// The reason may be a localization key or plain text. When the lookup returns null or
        /// empty, the raw reason is shown.
        /// </summary>
        private void WordSubmittionFailed(string reason)
        {
            string result = LanguageManager.Instance.GetTextValue(reason);
            if (string.IsNullOrEmpty(result))
                ChangeStateText(reason);
            else
                ChangeStateText(result);
        }

        /// <summary>
        /// Adds one row per submitted word but does not clear old rows; Hide does that. Clicking a
        /// row removes that word from the controller and destroys the row, and removing the last
        /// one closes the panel.
        /// </summary>
        public void ShowWords()
        {
            listOfWordsGO.SetActive(true);
            foreach (var item in controller.wordsSubmitted)
            {
                var newWord = Instantiate(wordPrefab, wordsParent);
                newWord.wordStringTxt.text = item.Key;
                newWord.wordValueTxt.text = item.Value.calculatedValue.ToString();
                newWord.btn.onClick.AddListener(() =>
                {
                    // The row's displayed text is used as the key, which matches the dictionary
                    // key written into it above.
                    controller.RemoveWord(newWord.wordStringTxt.text);
                    Destroy(newWord.gameObject);
                    if (controller.wordsSubmitted.Count == 0)
                        Hide();
                });
            }
        }

        public void ChangeStateText(string text)
        {
            // Setting NeedPlay on every change replays the label's animation. The currentState
            // object must carry an Animator.
            currentState.gameObject.GetComponent<Animator>().SetBool("NeedPlay", true);
            currentState.text = text;
        }

        public void Hide()
        {
            for (int i = 0; i < wordsParent.childCount; i++)
            {
                Destroy(wordsParent.GetChild(i).gameObject);
            }
            listOfWordsGO.SetActive(false);
        }

        public void ShowExplanation()
        {
            explanation.SetActive(true);
            currentExplanation = 0;
            // A step of 0 only applies the bounds and toggles visibility for page 0.
            NextExplanation(0);
        }
        /// <summary>
        /// Moves by increament pages and shows only the selected one. Example with 4 pages: cycled
        /// from 0 by -1 gives (-1 + 4) % 4 = 3, while non-cycled clamps into 0..3 and stays at 0.
        /// Adding Count first keeps single steps back positive. Cycled mode needs a non-empty list,
        /// since the modulo divides by Count.
        /// </summary>
        public void NextExplanation(int increament)
        {
            currentExplanation += increament;
            if (cycled)
            {
                currentExplanation = (currentExplanation + listOfExplanation.Count) % listOfExplanation.Count;
            }
            else
            {
                currentExplanation = Mathf.Clamp(currentExplanation, 0, listOfExplanation.Count - 1);
            }
            for (int i = 0; i < listOfExplanation.Count; i++)
            {
                listOfExplanation[i].SetActive((i == currentExplanation));
            }
            nextExpl.SetActive((cycled || currentExplanation < listOfExplanation.Count - 1));
            prevExpl.SetActive((cycled || currentExplanation > 0));
        }

        public void GoToMenu()
        {
            // Leaving a preSet game asks to cancel the invitation, and confirming closes the
            // challenge before loading scene 1.
            if (controller.gameData.gameState == GameState.preSet)
            {
                Alert.ShowAlert("Game/InviteCancel", true, AlertButton.TWO_BUTTONS, () =>
                {
                    SessionsController.Instance.CloseChallenge(GamePlayController.instance.gameData._id);

                    GLOBAL.LoadLevel(1);
                }, () =>
                {

                });
            }
            else
            {
                // Only a player whose move it is gets a quit confirmation; otherwise scene 1 loads
                // immediately.
                if (controller.gameData.MyMove)
                {
                    Alert.ShowAlert("Menu/ConfirmQuit", true, AlertButton.TWO_BUTTONS, () =>
                    {
                        GLOBAL.LoadLevel(1);
                    }, () => { });
                }
                else
                    GLOBAL.LoadLevel(1);
            }
        }

        /// <summary>
        /// Copies the user's three currencies into the labels and into the controller's fields. It
        /// runs in Start and again whenever UserManager.onDetailsChanged fires, while the view is
        /// enabled.
        /// </summary>
        public void UpdateCaps()
        {
            scissorsAmount.text = UserManager.myInfo.currencies.scissors.ToString();
            rockAmount.text = UserManager.myInfo.currencies.rocks.ToString();
            paperAmount.text = UserManager.myInfo.currencies.papers.ToString();
            GamePlayController.instance.rocks = UserManager.myInfo.currencies.rocks;
            GamePlayController.instance.scissors = UserManager.myInfo.currencies.scissors;
            GamePlayController.instance.paper = UserManager.myInfo.currencies.papers;
        }

        public Sprite activeCell, inactiveCell;
        /// <summary>
        /// Dictionary lookup for the typed text. Old results are cleared first. Without the "voc"
        /// advantage, each lookup spends one try on the current user's player record, refreshes the
        /// labels and button, shows the Search indicator and reports the use to the server. With no
        /// tries left, nothing is searched.
        /// </summary>
        public void ShowWords(string data)
        {
            for (int i = 0; i < vocabularyParent.childCount; i++)
            {
                Destroy(vocabularyParent.GetChild(i).gameObject);
            }
            {
                // Falls back to the challenger record unless the current user is the oponent, the
                // same choice Start makes.
                PlayerDetails playableOpponent = controller.gameData.challenger;
                if (controller.gameData.oponent._id == UserManager.myInfo.userId)
                    playableOpponent = controller.gameData.oponent;

                if (UserManager.myInfo.CheckAdvantage("voc"))
                {
                    // The "voc" advantage rewrites the stored count to 1000, so the check below
                    // always passes and nothing is spent.
                    playableOpponent.dictTries = 1000;
                }

                if (playableOpponent.dictTries > 0)
                {
                    if (!UserManager.myInfo.CheckAdvantage("voc"))
                    {
                        playableOpponent.dictTries--;
                        helpDictionaryBTN.interactable = playableOpponent.dictTries > 0;
                        triesLeftTxt.text = triesLeftTxt2.text = Mathf.Max(0, playableOpponent.dictTries).ToString();
                        Search.SetActive(true);
                        GLOBAL.Instance.currentServer.DictUsed(controller.gameData._id, (result) => { });
                    }
                    else
                        triesLeftTxt.text = triesLeftTxt2.text = "∞";
                    // The search runs as a coroutine so it starts one frame later.
                    StartCoroutine(FindWordDelay(data));
                }
            }
        }
        /// <summary>
        /// The one-frame yield lets the Search indicator draw before the synchronous DBManager
        /// query runs. Empty input skips the query. The input is upper-cased, and one vocabWord
        /// copy is added per match.
        /// </summary>
        IEnumerator FindWordDelay(string data)
        {
            yield return null;
            if (data.Length > 0)
            {
                var result = DBManager.instance.FindWords(data.ToUpper());

                for (int i = 0; i < result.Count; i++)
                {
                    Text newWord = Instantiate(vocabWord, vocabularyParent);
                    newWord.text = result[i].WordText;
                }
            }
            Search.SetActive(false);
        }

        /// <summary>
        /// In a preSet game this defers to GoToMenu. Otherwise, after confirmation, the server is
        /// told the player resigns and the menu scene loads.
        /// </summary>
        public void Capitulate()
        {
            if (controller.gameData.gameState == GameState.preSet)
            {
                GoToMenu();
            }
            else
            {
                Alert.ShowAlert("Alert/Resign", true, 3, () =>
                {
                    SessionsController.Instance.Capitulate(controller.gameData._id);
                    GLOBAL.LoadLevel(Constants.MenuScene);

                }, () => { });
            }
        }
        /// <summary>
        /// Does nothing unless it is the local player's move. In preSet it defers to GoToMenu.
        /// Otherwise, after confirmation, the server pass is sent, success loads scene 1 and a
        /// failure is only logged.
        /// </summary>
        public void Pass()
        {
            if (controller.gameData.MyMove)
            {
                if (controller.gameData.gameState == GameState.preSet)
                {
                    GoToMenu();
                }
                else
                {
                    Alert.ShowAlert("Alert/Pass", true, 2, () =>
                    {
                        GLOBAL.Instance.currentServer.Pass(controller.gameData._id, () => { GLOBAL.LoadLevel(1); }, Debug.Log);
                    }, () => { });
                }
            }
        }

        /// <summary>
        /// These two subscriptions are paired with the removals in OnDisable.
        /// </summary>
        public void OnEnable()
        {
            KnockModule.onKnocking += OnKnocking;
            UserManager.onDetailsChanged += UpdateCaps;
        }

        public void OnDisable()
        {
            KnockModule.onKnocking -= OnKnocking;
            UserManager.onDetailsChanged -= UpdateCaps;
            // Disabling also stops the countdown and clears IsTimerTicking, so InitTimer must run
            // again to resume ticking.
            GLOBAL.onSecond -= TickTurnTimer;
            IsTimerTicking = false;
        }

        /// <summary>
        /// Opens a message to whichever of the two players is not the current user.
        /// </summary>
        public void Write()
        {
            if (controller.gameData.challenger._id == UserManager.myInfo.userId)
                KnockKnock.ShowMessage(controller.gameData.oponent._id);
            else
                KnockKnock.ShowMessage(controller.gameData.challenger._id);
        }

        /// <summary>
        /// Reacts only to knocks whose two ids are this game's challenger and oponent, in either
        /// order; other knocks leave the blinker as it is. The blinker lights when the knock is
        /// unread, addressed to the current user and has a positive newAmount.
        /// </summary>
        private void OnKnocking(Knock kn)
        {
            if (controller.gameData.challenger._id == kn.ids[0])
            {
                if (controller.gameData.oponent._id == kn.ids[1])
                    blinker.SetActive(!kn.read && kn.receiver == UserManager.myInfo.userId && kn.newAmount > 0);
            }
            else
         if (controller.gameData.challenger._id == kn.ids[1] && controller.gameData.oponent._id == kn.ids[0])
            {
                blinker.SetActive(!kn.read && kn.receiver == UserManager.myInfo.userId && kn.newAmount > 0);
            }
        }

        public void Show()
        {
            // Opens the current user's own profile.
            UserProfile_view.ShowProfile(UserManager.myInfo.userId);
        }

        public void ShowAds()
        {

            if (!UserManager.myInfo.CheckAdvantage(Constants.Boost_OffAds))
            {
                AdsManager.Instance.ShowInterstitialAd();

            }
        }

        /// <summary>
        /// Called once per second through GLOBAL.onSecond. It draws before decrementing, so a start
        /// of 300 shows 05:00 on the first tick. When the count reaches exactly 0, a preSet game
        /// shows a time-up alert leading to the menu. Otherwise the server is told the player lost
        /// on time and the menu loads.
        /// </summary>
        public void TickTurnTimer()
        {
            SetupTimerText();

            if (currentTurnTime == 0)
            {
                if (controller.gameData.gameState == GameState.preSet)
                {
                    Alert.ShowAlert("Game/7x7FirstTurnTimeIsUp", true, 2, () =>
                    {
                        GLOBAL.LoadLevel(Constants.MenuScene);
                    }, null);
                }
                else
                {
                    SessionsController.Instance.LoseByTimeLimit(controller.gameData._id);
                    GLOBAL.LoadLevel(Constants.MenuScene);
                }
            }

            currentTurnTime--;
        }

        /// <summary>
        /// Negative values leave the label untouched. Example: 125 seconds gives 2 minutes and 5
        /// seconds, shown as "02:05".
        /// </summary>
        public void SetupTimerText()
        {
            if (currentTurnTime < 0)
            {
                return;
            }

            int minutes = currentTurnTime / 60;
            int seconds = currentTurnTime % 60;

            turnTimer.text = minutes.ToString("00") + ":" + seconds.ToString("00");
        }

        /// <summary>
        /// Only for 7x7 fields. It keeps the smaller of moveTimer and the current count; for
        /// example, moveTimer 120 with 300 left gives 120. It subscribes the tick handler only if
        /// it is not already ticking.
        /// </summary>
        public void InitTimer()
        {
            if (controller.gameData.fieldSize == 7)
            {
                currentTurnTime = GamePlayController.instance.gameData.moveTimer < currentTurnTime ? (int)controller.gameData.moveTimer : currentTurnTime;
                SetupTimerText();

                if (!IsTimerTicking)
                {
                    GLOBAL.onSecond += TickTurnTimer;
                    IsTimerTicking = true;
                }
            }
        }

        /// <summary>
        /// Both arguments are millisecond timestamps. For example, 90500 ms remaining becomes 90
        /// seconds by integer division, and a past deadline becomes 0. InitTimer may then lower the
        /// count further to moveTimer.
        /// </summary>
        public void UpdateTimerAfterResume(long challengeExpiresAfterOpen, long currentTime)
        {
            int finalTimer = (int)((challengeExpiresAfterOpen - currentTime) / 1000);
            currentTurnTime = finalTimer < 0 ? 0 : finalTimer;
            InitTimer();
        }

        public void UpdateTurnTimeLeft()
        {
            if (GamePlayController.instance.gameData.fieldSize == 7)
            {
                // Sends the remaining time back in milliseconds; for example, 90 seconds is sent
                // as 90000.
                GLOBAL.Instance.currentServer.UpdateTurnTimeLeftData(controller.gameData._id, currentTurnTime * 1000);
            }
        }
    }

    /// <summary>
    /// Inspector-configured header for one player. SetGuy fills whichever parts are assigned,
    /// skipping null ones, and uses turnHolder to choose the score colour and frame sprite.
    /// </summary>
    [Serializable]
    public class UserFrame
    {
        public Text username, clanName;
        public RawImage avatar;
        public Image avatarFrame;
        public RawImage clanIcon;
        public Image frame;
        public Button btn;
        public Text score;
        public Color turnHolderColor, notInturnColor;
        public Sprite turnHolderSprite, notInturnSprite;
        public void SetGuy(PlayerDetails details, bool turnHolder)
        {
            if (username != null)
                username.text = User_View.UsernameForm(details.displayName);

            if (avatar != null)
            {
                // Avatar source: the icon "Tutorial" loads the bundled GameLogo. A set icon, or a
                // player with no fb_id, gets the server image by icon and gender. Otherwise the
                // picture comes from FBPPManager by fb_id.
                if (details.icon != "Tutorial" && (!string.IsNullOrEmpty(details.icon) || string.IsNullOrEmpty(details.fb_id)))
                    avatar.texture = GLOBAL.Instance.currentServer.GetImage(details.icon, details.gender);
                else
                    if (details.icon == "Tutorial")
                {
                    avatar.texture = Resources.Load<Texture2D>("UI/GameLogo");
                }
                else
                    avatar.texture = FBPPManager.getPP(details.fb_id);
            }
            if (avatarFrame != null)
            {
                // The frame image is enabled only when the player has a currentFrame name.
                avatarFrame.enabled = !string.IsNullOrEmpty(details.currentFrame);
                avatarFrame.sprite = UserManager.GetAvatarFrame(details.currentFrame);
            }
            if (score != null)
            {
                score.text = details.score.ToString();
                score.color = (turnHolder) ? turnHolderColor : notInturnColor;
            }

            if (btn != null)
                btn.onClick.AddListener(() =>
                {
                    UserProfile_view.ShowProfile(details._id);
                });
            if (frame != null)
                frame.sprite = turnHolder ? turnHolderSprite : notInturnSprite;
        }
    }

    /// <summary>
    /// Renders a row of result icons from an array of states.
    /// </summary>
    public class Last5 : MonoBehaviour
    {
        public List<Image> winsSet = new List<Image>();
        public Sprite lostImage, winImage;

        /// <summary>
        /// Shows one icon per state. Negative means hidden, 1 means win and any other value means
        /// loss. When states is shorter than winsSet, its last entry is repeated. For example, five
        /// images with [1, 0, -1] give win, loss, then three hidden. states must not be empty.
        /// </summary>
        public void Set(int[] states)
        {
            for (int i = 0; i < winsSet.Count; i++)
            {
                var imgIndex = states[Mathf.Min(i, states.Length - 1)];
                if (imgIndex < 0)
                    winsSet[i].gameObject.SetActive(false);
                else
                {
                    winsSet[i].gameObject.SetActive(true);
                    winsSet[i].sprite = imgIndex == 1 ? winImage : lostImage;
                }
            }
        }
    }
}
