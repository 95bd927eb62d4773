/*
 * Defines one step of the interactive tutorial. Enabling the step fires onStart, and Action fires
 * onAction only when its argument equals key. Its public methods drive the tutorial, many through
 * Tutorial.langConfig and GamePlayController.instance: picking a language, building a local fake
 * game, placing letters, moving a pointing hand and highlighter, guiding word gathering, showing
 * move statistics and changing scenes. Most step-completing methods end by calling
 * Tutorial.NextStep, so the step order comes from Tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Galranix
{

    public class TutorialStage : MonoBehaviour
    {
        /// <summary>
        /// Matched exactly by Action. SetupLanguage sets it to a language code, and SetLetter sets
        /// it to a letter_row_col string.
        /// </summary>
        public string key;
        public UnityEvent onStart;
        public UnityEvent onAction;
        public UnityEvent timedAction;
        public bool timed;
        /// <summary>
        /// Unused by the methods in this class.
        /// </summary>
        public int saveValue = -1;
        public Transform hand;
        public Transform highlighter;
        public Text textsForWords;
        public GameObject postAction;
        public float moveSpeed = 2f;

        public void OnEnable()
        {
            onStart?.Invoke();
        }

        public void OnDisable()
        {
            // CancelInvoke stops every pending Invoke on this component, not only timedCall.
            if (timed)
                CancelInvoke();
        }

        public void timedCall()
        {
            timedAction?.Invoke();
        }


        public void Action(string value)
        {
            if (key == value && onAction != null)
            {
                onAction.Invoke();
            }
        }


        /// <summary>
        /// Sets key to the tutorial language so Action with that code moves the step on. The hand
        /// placement is delayed by the coroutine.
        /// </summary>
        public void SetupLanguage()
        {
            NewGameWindow.Instance.languageChanged(string.Empty);
            key = Tutorial.langConfig.code;
            StartCoroutine(LangSetups());
        }

        public IEnumerator LangSetups()
        {

            // Positions are read one frame after languageChanged, giving the UI a frame to update.
            yield return null;

            // The indexer throws if no tab exists for the tutorial language code.
            var langPosition = NewGameWindow.Instance.langTabs[key].transform;
            foreach (var pair in NewGameWindow.Instance.langTabs)
            {
                if (pair.Key != key)
                {
                    pair.Value.isActive = false;
                    pair.Value.GetComponent<Button>().interactable = false;
                }
            }

            // The tab's position is expressed in its canvas's local space, then reapplied as local
            // to this stage's transform, which places the hand over the tab.
            Transform parentCanvas = langPosition.GetComponentInParent<Canvas>().transform;
            Vector3 pos2 = parentCanvas.InverseTransformPoint(langPosition.position);

            hand.position = transform.TransformPoint(pos2);
        }


        /// <summary>
        /// Builds a local game with id "Tutorial" on an 11x11 board, with the current user to move.
        /// For a 5-letter horizontal word, placeX=(11-5)/2=3 and placeY=5, so the word fills row 5,
        /// columns 3..7.
        /// </summary>
        public void SetupFakeGame()
        {
            gameInstance game = new gameInstance();
            SessionsController.Instance.currentGame = game;
            game._id = "Tutorial";
            game.lang = Tutorial.langConfig.code;
            game.fieldSize = 11;
            string word = Tutorial.langConfig.horizontalWord;
            GameData data = new GameData();
            data.words = new List<string>();
            data.words.Add(word);
            data.DefaultField();
            int placeX = (game.fieldSize - word.Length) / 2;
            int placeY = game.fieldSize / 2;
            for (int i = 0; i < word.Length; i++)
            {
                data.Cells[placeY, placeX + i] = word[i].ToString();
            }

            word = Tutorial.langConfig.verticalWord;
            data.words.Add(word);
            // The vertical word runs down column placeY starting at row placeX, which comes from
            // the horizontal word's length. Where the two words cross at (5,5), the vertical
            // letter overwrites the horizontal one.
            for (int i = 0; i < word.Length; i++)
            {
                data.Cells[placeX + i, placeY] = word[i].ToString();
            }

            game.gameData = data;
            game.gameState = GameState.RUNNING;
            game.nextPlayer = UserManager.myInfo.userId;
            string tutorName = SmartLocalization.LanguageManager.Instance.GetTextValue("Tutorial/TutorName");
            game.oponent = SetPlayer(" ", tutorName, "female", "Tutorial");
            game.challenger = SetPlayer(UserManager.myInfo.userId, UserManager.Instance.extra.displayName, UserManager.Instance.extra.gender);
            GLOBAL.Loading = true;
            GLOBAL.LoadLevel(2);
            GLOBAL.Loading = false;
        }

        PlayerDetails SetPlayer(string id, string name, string gender, string icon = "")
        {
            PlayerDetails player = new PlayerDetails();
            player._id = id;
            player.displayName = name;
            player.gender = gender;
            // Any non-empty icon argument sets the icon to "Tutorial". The default empty value
            // leaves it unset.
            if (icon != string.Empty)
            {
                player.icon = "Tutorial";
            }
            return player;
        }
        public void NextStep()
        {
            Tutorial.NextStep();
        }

        /// <summary>
        /// id only selects the letter marked active in the dictionary. The letter is always added
        /// at cell [3,4].
        /// </summary>
        public void SetupDictionary(int id)
        {
            string letter = Tutorial.langConfig.letters[id].letter;
            GamePlayController.instance.AddLetter(GamePlayController.instance.cells[3, 4]);
            GamePlayController.instance.LetterActiveInDict(new string[] { letter });
            Tutorial.NextStep();
        }

        /// <summary>
        /// True limits each move to 1 letter, and false restores 3.
        /// </summary>
        public void Block(bool state)
        {
            if (state)
            {
                GamePlayController.instance.curConfig.LettersPerMove = 1;
            }
            else
            {
                GamePlayController.instance.curConfig.LettersPerMove = 3;
            }
        }

        /// <summary>
        /// Cells are indexed [row, column], so a position's y is the row. The target is the board
        /// cell of the first configured letter. The start is the first new-letter cell with that
        /// letter, scanned row by row.
        /// </summary>
        public void MoveHand()
        {

            Transform parentCanvas = GamePlayController.instance.cells[0, 0].GetComponentInParent<Canvas>().transform;

            //Move
            Vector3 pos2 = parentCanvas.InverseTransformPoint(GamePlayController.instance.cells[Tutorial.langConfig.letters[0].position.y, Tutorial.langConfig.letters[0].position.x].transform.position);

            //Where exactly
            Vector3 pos1 = Vector3.zero;
            for (int y = 0; y < GamePlayController.instance.cells.GetLength(0); y++)
            {
                for (int x = 0; x < GamePlayController.instance.cells.GetLength(1); x++)
                {
                    if (GamePlayController.instance.cells[y, x].newLetter && GamePlayController.instance.cells[y, x].letterId == Tutorial.langConfig.letters[0].letter)
                    {
                        pos1 = parentCanvas.InverseTransformPoint(GamePlayController.instance.cells[y, x].transform.position);
                        break;
                    }
                }
                // If no matching cell is found, pos1 stays zero and the hand starts from the
                // canvas origin.
                if (pos1 != Vector3.zero)
                    break;
            }
            Block(true);

            StartCoroutine(MoveHandFromTo(pos1, pos2));
        }

        public IEnumerator MoveHandFromTo(Vector3 pos1, Vector3 pos2)
        {
            if (hand != null)
            {
                pos1 = transform.TransformPoint(pos1);
                pos2 = transform.TransformPoint(pos2);
                // Loops until the coroutine is stopped. Each pass eases the hand toward pos2,
                // stops within 1 unit of it, then jumps back to pos1 and repeats. A null hand ends
                // at once.
                while (true)
                {
                    Vector3 currentPOs = pos1;
                    while (Vector3.Distance(pos2, currentPOs) > 1)
                    {
                        // Lerp on the current position gives exponential easing. At 60 fps with
                        // moveSpeed 2, each frame covers about 3.3% of the remaining distance.
                        currentPOs = Vector3.Lerp(currentPOs, pos2, Time.deltaTime * moveSpeed);
                        hand.position = currentPOs;
                        yield return null;
                    }
                    hand.position = pos1;
                    yield return null;
                }
            }
        }


        /// <summary>
        /// Like SetupDictionary, but it places the letter at its configured position instead of
        /// cell [3,4].
        /// </summary>
        public void SetupDictionaryPresice(int id)
        {
            string letter = Tutorial.langConfig.letters[id].letter;
            GamePlayController.instance.AddLetter(GamePlayController.instance.cells[Tutorial.langConfig.letters[id].position.y, Tutorial.langConfig.letters[id].position.x]);
            GamePlayController.instance.LetterActiveInDict(new string[] { letter });
            Tutorial.NextStep();
        }

        /// <summary>
        /// Only cells holding the given step's letter stay enabled. ReleaseCells reverses this for
        /// every cell.
        /// </summary>
        public void DisableCells(int id)
        {
            for (int i = 0; i < GamePlayController.instance.cells.GetLength(0); i++)
            {
                for (int j = 0; j < GamePlayController.instance.cells.GetLength(1); j++)
                {
                    GamePlayController.instance.cells[i, j].enabled = GamePlayController.instance.cells[i, j].letterId == Tutorial.langConfig.letters[id].letter;
                }
            }
        }

        public void ReleaseCells()
        {
            for (int i = 0; i < GamePlayController.instance.cells.GetLength(0); i++)
            {
                for (int j = 0; j < GamePlayController.instance.cells.GetLength(1); j++)
                {
                    GamePlayController.instance.cells[i, j].enabled = true;
                }
            }
        }

        public void HighLight(int posY, int posX)
        {
            if (highlighter != null)
                highlighter.position = base.transform.TransformPoint(GamePlayController.instance.cells[posY, posX].transform.root.InverseTransformPoint(GamePlayController.instance.cells[posY, posX].transform.position));
        }
        public void SetLetter(int id)
        {
            LetterMove move = Tutorial.langConfig.letters[id];
            // For example, letter "A" at row 5, column 3 gives key "A_5_3". Action must receive
            // exactly this string.
            key = move.letter + "_" + move.position.y + "_" + move.position.x;
            HighLight(move.position.y, move.position.x);
        }

        public void TurnSubmit()
        {
            GamePlayController.instance.Submitting();
            NextStep();
        }

        /// <summary>
        /// The one-word list restarts at index 0, so the hint text always uses "Tutorial/Word0".
        /// </summary>
        public void GatherWord(int index)
        {
            List<WordLetters> list = new List<WordLetters>();
            list.Add(Tutorial.langConfig.firstSetOfWords[index]);
            StartCoroutine(GatherWord(list));
        }

        public void GatherWords()
        {
            // Starts at index 1, so the first word in firstSetOfWords is skipped here.
            StartCoroutine(GatherWord(Tutorial.langConfig.firstSetOfWords, 1));
        }
        public IEnumerator GatherWord(List<WordLetters> words, int startIndex = 0)
        {
            for (int j = startIndex; j < words.Count; j++)
            {
                // postAction is turned on after each word, so the next word waits until it is
                // turned off. Meanwhile the hint panel and highlighter stay hidden.
                while (postAction != null && postAction.activeSelf)
                {
                    yield return null;
                    textsForWords.transform.parent.gameObject.SetActive(false);
                    highlighter.gameObject.SetActive(false);
                }
                highlighter.gameObject.SetActive(true);
                if (textsForWords != null)
                {
                    textsForWords.transform.parent.gameObject.SetActive(true);
                    textsForWords.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Tutorial/Word" + j);
                }
                WordLetters word = words[j];
                List<Cell> cellsToGather = new List<Cell>();
                Cell[,] cells = GamePlayController.instance.cells;
                foreach (LetterPosition item in word.word)
                {
                    cellsToGather.Add(cells[item.posY, item.posX]);
                }
                // Polls every frame until the submission text equals the target word, highlighting
                // the first expected cell the player has not matched in order. For example, with
                // expected c0,c1,c2 and selected c0,c2, c1 is highlighted.
                while (GamePlayController.instance.tempSubmission.value != word.wordString)
                {
                    if (GamePlayController.instance.tempSubmission.letters.Count == 0)
                    {
                        HighLight(cellsToGather[0].cellPosition[0], cellsToGather[0].cellPosition[1]);
                    }
                    else
                    {
                        for (int k = 0; k < cellsToGather.Count; k++)
                        {
                            if (GamePlayController.instance.tempSubmission.letters.Count <= k || GamePlayController.instance.tempSubmission.letters[k] != cellsToGather[k])
                            {
                                HighLight(cellsToGather[k].cellPosition[0], cellsToGather[k].cellPosition[1]);
                                break;
                            }
                        }
                    }
                    yield return null;
                }
                if (postAction != null)
                    postAction.SetActive(true);
            }
            // Runs once, after every word in the list is gathered.
            NextStep();
        }
        public void SendWord()
        {
            GamePlayController.instance.SubmitWord();
        }

        /// <summary>
        /// Builds the move summary locally, with no server round trip. It sums the values of the
        /// new letters on capped cells, and power is the floor of 10% of that: 27 gives 2. It then
        /// raises turnSentSuccessed with the game.
        /// </summary>
        public void ShowStatistics()
        {

            gameInstance currentGame = GamePlayController.instance.gameData;
            currentGame.gameData.lastMove = GamePlayController.instance.currentMove;
            currentGame.gameData.lastMove.medals = new Medals();


            foreach (Cell x in GamePlayController.instance.newLetters)
            {
                if (x.capType != Cell.CapType.none)
                    currentGame.gameData.lastMove.capsUsed += x.value;
            }
            currentGame.gameData.lastMove.power = Mathf.FloorToInt(.1f * (currentGame.gameData.lastMove.capsUsed));
            GamePlayController.instance.turnSentSuccessed.Invoke(currentGame);
        }

        public void HideStatistics()
        {
            // Does nothing if no GamePlayView is in the scene. ShowBottomBar behaves the same way
            // for BottomController.
            GamePlayView gamePlayView = FindObjectOfType<GamePlayView>();
            if (gamePlayView != null)
            {
                gamePlayView.moveResults.SetActive(false);
            }
        }

        public void ShowBottomBar()
        {
            BottomController bottomController = FindObjectOfType<BottomController>();
            if (bottomController != null)
            {
                bottomController.menuAnimation.Play("MenuOpen");
            }
        }

        public void MenuScene()
        {
            GLOBAL.LoadLevel(1);
        }

        public void MenuSceneWithoutRecconect()
        {
            StartCoroutine(MenuSceneRoutine());
        }

        /// <summary>
        /// The Loading flag is set while the menu scene loads. The tutorial moves to its next step
        /// one second later, and only then is the flag cleared.
        /// </summary>
        public IEnumerator MenuSceneRoutine()
        {
            GLOBAL.Loading = true;
            GLOBAL.LoadLevel(1);

            yield return new WaitForSeconds(1);
            NextStep();
            GLOBAL.Loading = false;
        }

        public void SkipTutorial()
        {
            Tutorial.Instance.SkipTutorial();
        }
    }
}
