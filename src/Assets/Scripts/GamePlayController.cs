/*
 * Runs one match screen of a word game on a square board of Cell objects. Letters come from a
 * palette of letter cells and are dragged onto the board through a single drag cell (activeCell).
 * Placed letters are kept in newLetters, and their count in LettersAmount, whose setter refreshes
 * the neighbour dots and the submit button. In word-selection mode, taps and drags build
 * tempSubmission. SubmitWord checks it against the word database and stores it in wordsSubmitted,
 * and CalculateMove turns those words into the score and bonuses of currentMove. Caps are placed
 * or broken through a slider dialog that spends rocks, paper or scissors, and doTurn sends the new
 * letters and words to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;


namespace Galranix
{
    public class GamePlayController : MonoBehaviour
    {
        /// <summary>
        /// Current session game, taken from SessionsController in Start; every board and rules
        /// check reads it.
        /// </summary>
        public gameInstance gameData;
        public LangConfig curConfig;
        public static GamePlayController instance;
        /// <summary>
        /// The one floating cell that shows the letter being dragged; MoveEnd reads its letter, cap
        /// and world position to decide where the drop lands.
        /// </summary>
        [SerializeField] private Cell activeCell;

        /// <summary>
        /// Board cells indexed [row, column], both from 0 to fieldSize - 1, built by SetupField in
        /// the same order as gameData.gameData.Cells.
        /// </summary>
        public Cell[,] cells;
        [SerializeField] private GridLayoutGroup grid;
        [SerializeField] private Cell cellPrefab;
        [SerializeField] private Cell cellDictPrefab;
        [SerializeField] private RectTransform dictionary;
        /// <summary>
        /// Palette cells created by SetupDict, one per letter key in the language config;
        /// LetterActiveInDict enables or greys them.
        /// </summary>
        private List<Cell> cellsInDictionary = new List<Cell>();
        /// <summary>
        /// Count of uncapped letters placed this turn; set it through LettersAmount so the
        /// dictionary button, listeners and dots stay in step.
        /// </summary>
        public int lettersAmount;
        public int LettersAmount
        {
            // Setting this also refreshes the dictionary button's interactable state, raises
            // letterAmountChanged and redraws every dot with SetDots.
            get => lettersAmount;
            set
            {
                lettersAmount = value;
                if (dicionaryBTN != null)
                {
                    dicionaryBTN.interactable = letterEligible;
                }
                letterAmountChanged?.Invoke(value);
                SetDots();
            }
        }
        public System.Action<int> letterAmountChanged;

        /// <summary>
        /// Board cells that received a letter or cap this turn; doTurn and CalculateMove build the
        /// outgoing move from this list.
        /// </summary>
        public List<Cell> newLetters = new List<Cell>();

        public System.Action<string> turnSendFailed;
        public System.Action<gameInstance> turnSentSuccessed;

        /// <summary>
        /// Local currency balances, copied from the user profile in Start and spent or refunded as
        /// caps are placed, lifted or broken.
        /// </summary>
        public int rocks;
        public int paper;
        public int scissors;

        public Button dicionaryBTN;
        public GameObject dictGO;
        /// <summary>
        /// Board cell chosen as the next drop target; AddLetter, MoveLetter and MoveEnd set it and
        /// clear it back to null once a letter lands.
        /// </summary>
        public Cell cellToPut;

        /// <summary>
        /// Cell whose cap amount is being edited in the slider dialog; ApplyAmount nulls it, and
        /// ChangeCapsAmount does nothing while it is null.
        /// </summary>
        public Cell lastCell;

        /// <summary>
        /// True while fewer uncapped letters have been placed than the language config allows per
        /// move.
        /// </summary>
        public bool letterEligible { get => lettersAmount < curConfig.LettersPerMove; }
    
        [SerializeField] private Slider capsSlider;
        [SerializeField] private GameObject amountGo;
        [SerializeField] private Text fakeCapTxt;
        [SerializeField] private Text rocksTxt;
        [SerializeField] private Text paperTxt;
        [SerializeField] private Text maxCapsTxt;
        [SerializeField] private Text scissorTxt;
        [SerializeField] private Transform holeInBlack;
        /// <summary>
        /// Whole-number amount from the slider, stored by ChangeCapsAmount and spent by
        /// ApplyAmount.
        /// </summary>
        private int currentCapsAmount;
        /// <summary>
        /// Currency the open dialog spends, which is not always the cell's own cap type; see
        /// ShowAmount.
        /// </summary>
        private Cell.CapType cType;
    
        [Space]
        [Header("Submitting")]
        [SerializeField] private Button submiteBTN;
        /// <summary>
        /// While true, board input selects letters for a word instead of placing or moving them.
        /// </summary>
        public bool submitting = false;
        public Action<bool> onSubmitting;
        public Action<string> onPartialEvent;

        public Action<WordsSubmitted> onWordCorrected;
        public Action<WordsSubmitted> onWordSubmitted;
        public Action<string> onWordSubmittionFailed;
    
        /// <summary>
        /// Words accepted by the database this turn, keyed by their text, so the same word cannot
        /// be stored twice.
        /// </summary>
        public Dictionary<string, WordsSubmitted> wordsSubmitted = new Dictionary<string, WordsSubmitted>();
        /// <summary>
        /// Word being selected right now; SubmitWord moves it into wordsSubmitted once the database
        /// accepts it.
        /// </summary>
        public WordsSubmitted tempSubmission = new WordsSubmitted();

        /// <summary>
        /// Score breakdown of the pending turn, rebuilt from scratch by each CalculateMove.
        /// </summary>
        public LastMove currentMove = new LastMove();

        private void Awake()
        {
            // Without a loaded session game there is nothing to show, so the scene returns to the
            // menu and instance is not set; Start then sees instance != this and stops.
            if (SessionsController.Instance == null || SessionsController.Instance.currentGame == null || SessionsController.Instance.currentGame.gameData == null)
            {
                GLOBAL.LoadLevel(Constants.MenuScene);
                return;
            }

            instance = this;
        }

        /// <summary>
        /// Coroutine: the board is built first, then one frame passes before the palette is
        /// created.
        /// </summary>
        private IEnumerator Start()
        {
            if (instance != this) yield break;
            gameData = SessionsController.Instance.currentGame;
            // The word database is opened for the game's language before any word check.
            DBManager.InitDB(gameData.lang);
            curConfig = GLOBAL.Instance.langSetups[gameData.lang];
            SetupField();
            // Waits one frame after building the board; Destroy on the old children is deferred in
            // Unity, so they are gone by the time the coroutine resumes.
            yield return null;
            SetupDict();
            rocks = UserManager.myInfo.currencies.rocks;
            paper = UserManager.myInfo.currencies.papers;
            scissors = UserManager.myInfo.currencies.scissors;
            // On a size-7 board in the preSet state the view's timer is started.
            if (gameData.fieldSize == 7 && gameData.gameState == GameState.preSet)
            {
                GamePlayView.Instance.InitTimer();
            }
            FindObjectOfType<BottomController>().OnKnocking(null);

            // Any size-7 game whose state is not the enum default also tells the server the
            // challenge is open.
            if (gameData.fieldSize == 7 && gameData.gameState != default(GameState))
            {
                OnChallengeOpen();
            }
        }

        /// <summary>
        /// Unity calls this on pause and on resume. A size-7 game still in preSet is closed and the
        /// menu loaded in both cases; a running size-7 game asks the server for the timer only on
        /// resume (pauseStatus false).
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (gameData.fieldSize == 7 && gameData.gameState == GameState.preSet)
            {
                SessionsController.Instance.CloseChallenge(gameData._id);
                GLOBAL.LoadLevel(Constants.MenuScene);
            }
            if (!pauseStatus && gameData.fieldSize == 7 && gameData.gameState != GameState.preSet && gameData.gameState != default(GameState))
            {
                GLOBAL.Instance.currentServer.On7x7ChallengeResume(gameData._id,GamePlayView.Instance.UpdateTimerAfterResume);
            }
        }

        public void OnChallengeOpen()
        {
            // The server is told the challenge is open, and only after that call succeeds is the
            // timer resumed.
            GLOBAL.Instance.currentServer.On7x7ChallengeOpen(gameData._id, () =>
            {
                GLOBAL.Instance.currentServer.On7x7ChallengeResume(gameData._id,GamePlayView.Instance.UpdateTimerAfterResume);
            });
        }

        void SetupDict()
        {
            // One palette cell per letter key in the config, in the dictionary's enumeration
            // order; fromDict marks them as sources rather than board cells.
            foreach (var letter in curConfig.letters)
            {
                Cell cell = Instantiate(cellDictPrefab, dictionary);
                cell.fromDict = true;
                cell.SetLetter(letter.Key);
                cellsInDictionary.Add(cell);
            }
        }

        /// <summary>
        /// Greys out palette letters that have reached their per-game limit. For each limited
        /// letter the used count is what the local player has already played, plus copies placed
        /// this turn, plus one if the drag cell shows it. Example: limit 2, one played earlier, one
        /// in newLetters gives 2 &gt;= 2, so that palette cell is disabled.
        /// </summary>
        public void CheckLetterLimits()
        {
            var letterLimits = gameData.letterLimitsData;
            // The local player is whichever of opponent or challenger has the current user id;
            // their lettersUsed list holds the counts already played.
            List<UsedLetter> usedLetters = gameData.oponent._id == UserManager.myInfo.userId ? gameData.oponent.lettersUsed : gameData.challenger.lettersUsed;
            // Nothing is changed when there are no limits or no usage data.
            if (letterLimits == null || letterLimits.lettersLimit.Count == 0 || usedLetters==null)
            {
                return;
            }
            var letterCells = dictionary.GetComponentsInChildren<Cell>().ToList();
            foreach (LetterLimit letterLimit in letterLimits.lettersLimit)
            {
                UsedLetter usedLetter = usedLetters.Find((x) => x.letter == letterLimit.letter);
                int currentAmount = usedLetter != null ? usedLetter.count : 0;
                int newLetterCount = newLetters.FindAll((cell) => cell.letterId == letterLimit.letter).Count;
                // A letter still being dragged counts toward the limit only while the drag cell is
                // visible.
                int activeLetter = activeCell.letterId == letterLimit.letter && activeCell.gameObject.activeSelf ? 1 : 0;
                Image img =  letterCells.Find((cell) => cell.letterId == letterLimit.letter).bgImage;
                img.type = Image.Type.Simple;
                // A disabled cell gets the inactive sprite and stops receiving raycasts, so it can
                // no longer be tapped or dragged.
                if (newLetterCount + currentAmount + activeLetter >= letterLimit.limit)
                {
                    img.sprite = GamePlayView.Instance.inactiveCell;
                    img.raycastTarget = false;
                    img.type = Image.Type.Simple;

                }
                else
                {
                    img.sprite = GamePlayView.Instance.activeCell;
                    img.raycastTarget = true;
                }
            }
        }

        /// <summary>
        /// Opens the palette with only the given letters usable: every cell is first greyed and
        /// made unclickable, and then matching cells are restored to white and clickable.
        /// </summary>
        public void LetterActiveInDict(string[] letters2use)
        {
            dictGO.SetActive(true);
            foreach (Cell cell in cellsInDictionary)
            {
                cell.bgImage.raycastTarget = false;
                cell.bgImage.color = new Color(0.7f,0.7f,0.7f);
                foreach (string s in letters2use)
                {
                    if (cell.letterId == s)
                    {
                        cell.bgImage.raycastTarget = true;
                        cell.bgImage.color = Color.white;
                    }
                }
            }
        }

        /// <summary>
        /// Calls SetCellValue on board cells that are still empty and whose bonus type is ordered
        /// at or before Wx3 in the enum.
        /// </summary>
        public void ResetupCells()
        {
            foreach (Cell cell in grid.GetComponentsInChildren<Cell>())
            {
                if (cell.bonusType <= Cell.BonusType.Wx3 && cell.letterId == String.Empty)
                {
                    cell.SetCellValue();
                }
            }
        }

        /// <summary>
        /// Rebuilds the board for gameData.fieldSize. The background texture is tiled fieldSize
        /// times in each direction, and the square cell size is worked out from the shorter side of
        /// the grid rect.
        /// </summary>
        void SetupField()
        {
            RawImage img = grid.GetComponent<RawImage>();
            if (img != null)
            {
                img.uvRect = new Rect(0, 0, gameData.fieldSize, gameData.fieldSize);
            }
            grid.constraintCount = gameData.fieldSize;

            RectTransform gridRTransform = (RectTransform)grid.transform;

            float size = gridRTransform.rect.width <= gridRTransform.rect.height ? gridRTransform.rect.width : gridRTransform.rect.height;
            // Cell size is the shorter side minus the gaps between cells and the horizontal
            // padding, divided by the cell count and floored. Example: 700 px, 7 cells, spacing 5,
            // padding 10 + 10 gives (700 - 30 - 20) / 7 = 92.86, floored to 92.
            int sizeCell = Mathf.FloorToInt((size - (gameData.fieldSize - 1) * grid.spacing.x - grid.padding.left - grid.padding.right) / gameData.fieldSize);
            grid.cellSize = new Vector2(sizeCell, sizeCell);
        
            // Old cells are removed so that a rebuild never leaves two sets of cells in the
            // layout.
            for (int childIndex = 0; childIndex < gridRTransform.childCount; childIndex++)
            {
                Destroy(gridRTransform.GetChild(childIndex).gameObject);
            }
        
            cells = new Cell[gameData.fieldSize, gameData.fieldSize];
            for (int i = 0; i < gameData.fieldSize; i++)
            {
                for (int j = 0; j < gameData.fieldSize; j++)
                {
                    // Cells are created row by row, so the grid layout's child order matches
                    // cells[i, j]; each one is set up from the saved field data and its {row,
                    // column} position.
                    var newCell = Instantiate(cellPrefab, gridRTransform);
                    cells[i, j] = newCell;
                    newCell.Init(gameData.gameData.Cells[i, j], new[] {i, j});
                }
            }

            SetDots();
        }

        /// <summary>
        /// Draws the link dots between neighbouring letter cells and turns on submit when a new
        /// letter touches an existing one. A dot is shown to the right or below a cell only when
        /// both cells hold a letter and have no cap. With no arguments the whole board is scanned.
        /// </summary>
        void SetDots(int indexI = 0, int indexJ = 0, int sizeI = 0, int sizeJ = 0)
        {
            sizeI = sizeI == 0 ? gameData.fieldSize : Mathf.Min(sizeI, gameData.fieldSize);
            sizeJ = sizeJ == 0 ? gameData.fieldSize : Mathf.Min(sizeI, gameData.fieldSize);

            bool newLetterFound = false;
            indexI = Mathf.Max(indexI, 0);
            indexJ = Mathf.Max(indexJ, 0);

            for (int i = indexI; i < sizeI; i++)
            {
                for (int j = indexJ; j < sizeJ; j++)
                {
                    var cell = cells[i, j];
                    // Empty or capped cells show no dots, and they also never count as a link.
                    if (string.IsNullOrEmpty(cell.letterId) || cell.capType != Cell.CapType.none)
                    {
                            cell.SetDots(false, false);                        

                        continue;
                    }

                    if (i < sizeI - 1)
                    {
                        Cell c = cells[i + 1, j];
                        var show = !string.IsNullOrEmpty(c.letterId) && c.capType == Cell.CapType.none;
                        cell.SetBottomDot(show);
                        if (!newLetterFound)
                        {
                            if (show)
                            {
                                // A link counts only when exactly one of the two cells is new this
                                // turn, so new letters sitting only next to each other do not
                                // unlock submit.
                                if ((cell.newLetter && !c.newLetter) || (!cell.newLetter && c.newLetter))
                                {
                                    newLetterFound = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The last row has no cell below it, so its bottom dot is turned off.
                        cell.SetBottomDot(false);
                    }
                    if (j < sizeJ - 1)
                    {
                        Cell c = cells[i, j + 1];
                        var show = !string.IsNullOrEmpty(c.letterId) && c.capType == Cell.CapType.none;
                        cell.SetRightDot(show);
                        if (!newLetterFound)
                        {
                            if (show)
                            {
                                if ((cell.newLetter && !c.newLetter) || (!cell.newLetter && c.newLetter))
                                {
                                    newLetterFound = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        cell.SetRightDot(false);
                    }
                }
            }

            // Submit is possible only on the player's own move and only once some new letter is
            // linked to an existing letter.
            submiteBTN.interactable = gameData.MyMove && newLetterFound;
        }

        /// <summary>
        /// Tap handler for board and palette cells. In selection mode it toggles the cell in the
        /// current word. Otherwise tapping an empty board cell picks it as the target and opens the
        /// palette, and tapping a palette letter sends it to that target, or to a free cell chosen
        /// near the board centre.
        /// </summary>
        public void AddLetter(Cell cell)
        {
            if (submitting)
            {
                if (cell.capType == Cell.CapType.none)
                {
                    // drag is false here, so a tap on a letter that is already selected cuts the
                    // word from that letter onward.
                    AddOrRemoveToSubmittion(cell, false);
                }
                return;
            }
            if (cell.capType != Cell.CapType.none)
            {
                return;
            }
            // Once the per-move letter limit is reached, taps do nothing.
            if (!letterEligible)
            {
                return;
            }

            if (string.IsNullOrEmpty(cell.letterId))
            {
                cellToPut = cell;
                dictGO.SetActive(true);
            }
            else if(cell.fromDict)
            {
                dictGO.SetActive(false);
                if (cellToPut == null)
                {
                    // Without a chosen target, the letter goes to the free cell nearest the
                    // centre. Example: fieldSize 7 gives centre (3, 3), since 7 * 0.5 = 3.5 is
                    // floored to 3.
                    cellToPut = FindClosest(Vector2.one*Mathf.FloorToInt(gameData.fieldSize*0.5f));
                }

                if (cellToPut != null)
                {
                    activeCell.gameObject.SetActive(true);
                    activeCell.SetLetter(cell.letterId);
                    // The drag cell starts from its own origin and is given the target's world
                    // position as disPosition.
                    activeCell.rectT.localPosition = Vector3.zero;
                    activeCell.disPosition = cellToPut.transform.position;
                    cellToPut = null;
                }
            }
            SetDots();
        }

        /// <summary>
        /// Finds the empty, enabled cell with at least one orthogonal neighbour holding a letter,
        /// nearest to center in grid units (row, column). The comparison is strict, so on a tie the
        /// first cell in row-major order wins. Returns null when no cell qualifies or all are 100
        /// or more units away.
        /// </summary>
        Cell FindClosest(Vector2 center)
        {
            Cell closest = null;
            int sizeMinus = gameData.fieldSize - 1;
            float minDist = 100;
            for (int i = 0; i < gameData.fieldSize; i++)
            {
                for (int j = 0; j < gameData.fieldSize; j++)
                {
                    Cell currentC = cells[i, j];

                    if (string.IsNullOrEmpty(currentC.letterId))
                    {
                        if (i > 0 && !string.IsNullOrEmpty(cells[i - 1, j].letterId) && currentC.otherType != Cell.OtherCellType.Disabled)
                        {
                            var dist = DistanceFromCenter(i, j, center);
                            if (minDist > dist)
                            {
                                closest = currentC;
                                minDist = dist;
                            }
                        }
                        else if (j > 0 && !string.IsNullOrEmpty(cells[i, j - 1].letterId) && currentC.otherType != Cell.OtherCellType.Disabled)
                        {
                            var dist = DistanceFromCenter(i, j, center);
                            if (minDist > dist)
                            {
                                closest = currentC;
                                minDist = dist;
                            }
                        }
                        else if (i < sizeMinus && !string.IsNullOrEmpty(cells[i + 1, j].letterId) && currentC.otherType != Cell.OtherCellType.Disabled)
                        {
                            var dist = DistanceFromCenter(i, j, center);
                            if (minDist > dist)
                            {
                                closest = currentC;
                                minDist = dist;
                            }
                        }
                        else if (j < sizeMinus && !string.IsNullOrEmpty(cells[i, j + 1].letterId) && currentC.otherType != Cell.OtherCellType.Disabled)
                        {
                            var dist = DistanceFromCenter(i, j, center);
                            if (minDist > dist)
                            {
                                closest = currentC;
                                minDist = dist;
                            }
                        }
                    }
                }
            }

            return closest;       
        }

        /// <summary>
        /// Plain Euclidean distance in grid units; x is the row and y the column.
        /// </summary>
        public float DistanceFromCenter(int x, int y, Vector2 center)
        {
            return Vector2.Distance(new Vector2(x, y), center);
        }

        /// <summary>
        /// Drag handler for cells. Outside selection mode, starting a drag on a new letter or a
        /// palette letter moves it into the drag cell; lifting a board letter gives back its letter
        /// slot and refunds its cap value. In selection mode the drag extends or trims the word
        /// under the pointer. The currency labels are refreshed at the end either way.
        /// </summary>
        public void MoveLetter(Cell cell, PointerEventData data, bool start)
        {
            cellToPut = null;
        
            if (!submitting)
            {
                if (start)
                {
                    if (cell.newLetter && !string.IsNullOrEmpty(cell.letterId))
                    {
                        // A cap taken from the palette needs at least one unit of its currency;
                        // otherwise the drag never starts, and the method returns before the dots
                        // or labels are refreshed.
                        if (cell.capType != Cell.CapType.none && cell.fromDict)
                        {
                            switch (cell.capType)
                            {
                                case Cell.CapType.paper:
                                    if (paper < 1)
                                    {
                                        return;
                                    }

                                    break;
                                case Cell.CapType.rock:
                                    if (rocks < 1)
                                    {
                                        return;
                                    }

                                    break;
                                case Cell.CapType.scissors:
                                    if (scissors < 1)
                                    {
                                        return;
                                    }

                                    break;
                            }
                        }

                        // Lifting a placed letter without a cap frees its slot, so LettersAmount
                        // goes down by one.
                        if (cell.capType == Cell.CapType.none && !cell.fromDict)
                        {
                            LettersAmount--;
                        }
                    
                        activeCell.gameObject.SetActive(true);
                        activeCell.OnBeginDrag(data);
                        activeCell.SetLetter(cell.letterId);
                        // Moves the event system's drag target to the drag cell, so the rest of
                        // the gesture drives that cell and not the source.
                        data.pointerDrag = activeCell.gameObject;
                        if (cell.fromDict)
                        {
                            dictGO.SetActive(false);
                        }
                        else
                        {
                            // A board cell loses its place in newLetters, and any cap amount
                            // placed on it goes back to the matching balance.
                            newLetters.Remove(cell);
                            switch (cell.capType)
                            {
                                case Cell.CapType.paper:
                                    paper += cell.value;
                                    break;
                                case Cell.CapType.rock:
                                    rocks += cell.value;
                                    break;
                                case Cell.CapType.scissors:
                                    scissors += cell.value;
                                    break;
                            }
                        }
                        EventSystem.current.SetSelectedGameObject(activeCell.gameObject, data);
                    }

                    if (!cell.fromDict)
                    {
                        // Any board cell that starts a drag is taken out of every submitted word
                        // that contains it and is cleared.
                        RemoveCellFromWords(cell);
                        cell.ClearState();
                    }
                }

                SetDots();
            }
            else
            {
                if (start)
                {
                    // A new gesture in selection mode deselects the previous selection and starts
                    // a fresh word with this cell.
                    for (int i = 0; i < tempSubmission.letters.Count; i++)
                    {
                        tempSubmission.letters[i].Deselect();
                    }

                    tempSubmission = new WordsSubmitted();
                    AddOrRemoveToSubmittion(cell, true);
                }
                else
                {
                    // Reads the mouse position in world space and uses the drag cell's z, so
                    // FindCurrentCell compares points on the same plane.
                    var pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
                    pos.z = activeCell.transform.position.z;
                    AddOrRemoveToSubmittion(FindCurrentCell(pos), true);
                }
            }

            rocksTxt.text = rocks.ToString();
            paperTxt.text = paper.ToString();
            scissorTxt.text = scissors.ToString();
        }

        /// <summary>
        /// Undoes the whole turn: clears all new letter cells, resets the letter count, which also
        /// redraws the dots, drops all words, rebuilds currentMove and tells listeners with null.
        /// </summary>
        public void RemoveLetters()
        {
            foreach (Cell cell in newLetters)
            {
                cell.ClearState();
            }
            LettersAmount = 0;
            newLetters.Clear();
            wordsSubmitted.Clear(); 
            CalculateMove();
            onWordSubmitted(null);
        }

        /// <summary>
        /// Drop handler for the drag cell. Nothing happens in selection mode, and an uncapped
        /// letter is dropped only while letter slots remain. It works out the target under the drag
        /// cell, places the letter or cap there, and either counts the letter or opens the amount
        /// dialog for a cap.
        /// </summary>
        public void MoveEnd()
        {
            if (submitting)
            {
                return;
            }
        
            activeCell.gameObject.SetActive(false);
            if (letterEligible || activeCell.capType != Cell.CapType.none)
            {
                Cell targetCell = FindCurrentCell(activeCell.transform.position);
                // A drop outside the board or on a disabled cell discards the dragged letter,
                // since the drag cell is already hidden.
                if (targetCell != null && targetCell.otherType != Cell.OtherCellType.Disabled)
                {
                    // The target is a new cell of this turn: an empty one takes the letter
                    // directly, an occupied one is handled by cap type below.
                    if (targetCell.newLetter)
                    {
                        if(!string.IsNullOrEmpty(targetCell.letterId))
                        {
                            switch (targetCell.capType)
                            {
                                case Cell.CapType.none:
                                    // An uncapped letter already sits here, so the drop moves to
                                    // the nearest free cell beside the letters around this
                                    // position; this may be null, and then nothing is placed.
                                    targetCell = FindClosest(new Vector2(targetCell.cellPosition[0],targetCell.cellPosition[1]));
                                    break;
                                // A new cap already sits here and will be replaced, so its amount
                                // is refunded first.
                                case Cell.CapType.paper:
                                    paper += targetCell.value;
                                    break;
                                case Cell.CapType.rock:
                                    rocks += targetCell.value;
                                    break;
                                case Cell.CapType.scissors:
                                    scissors += targetCell.value;
                                    break;
                            }
                        
                            rocksTxt.text = rocks.ToString();
                            paperTxt.text = paper.ToString();
                            scissorTxt.text = scissors.ToString();
                        }
                        cellToPut = targetCell;
                    }
                    else
                    {
                        // Dropping a cap on an existing cap is an attempt to break it: a matching
                        // pair, checked by the enum-value rule, opens the break dialog for the
                        // target, and any other pair shows a wrong-cap alert. Either way nothing
                        // is placed.
                        if (activeCell.capType != Cell.CapType.none && targetCell.capType != Cell.CapType.none)
                        {
                            if ((int)activeCell.capType % 3 == (int)targetCell.capType - 1)
                            {
                                ShowAmount(targetCell);
                            }
                            else
                            {
                                Alert.ShowAlert("Game/WrongCap", true, 1, null, null);
                            }
                            return;
                        }
                        // Dropping on an existing letter places the dragged letter in the nearest
                        // free cell next to the letters around it.
                        cellToPut = FindClosest(new Vector2(targetCell.cellPosition[0],targetCell.cellPosition[1]));
                    }

                    if (cellToPut != null)
                    {
                        newLetters.Add(cellToPut);
                        cellToPut.SetLetter(activeCell.letterId);

                        // Before the tutorial is finished, the tutorial also gets an action named
                        // after the letter and its row and column.
                        if (!SingltonManager<Tutorial>.Instance.TutorialFinished)
                        {
                            Tutorial.ActionTutorial(activeCell.letterId+"_"+cellToPut.cellPosition[0]+"_"+cellToPut.cellPosition[1]);
                        }
                        Tutorial.ActionTutorial("letterAdded");
                        switch (activeCell.capType)
                        {
                            case Cell.CapType.paper:
                                ShowAmount(cellToPut);
                                break;
                            case Cell.CapType.rock:
                                ShowAmount(cellToPut);
                                break;
                            case Cell.CapType.scissors:
                                ShowAmount(cellToPut);
                                break;
                            case Cell.CapType.none:
                                // Only uncapped letters take a letter slot; caps open the amount
                                // dialog instead.
                                LettersAmount++;
                                break;
                        }
                        cellToPut = null;
                    }
                    SetDots();
                }
            }
        }

        /// <summary>
        /// Opens the amount dialog at the cell and sets the currency it spends. A new cap spends
        /// its own type. Breaking an existing cap spends the type that beats it: paper is broken
        /// with scissors, rock with paper, and any other cap with rock. The slider goes up to the
        /// balance of that currency, at most 99.
        /// </summary>
        void ShowAmount(Cell cell)
        {
            amountGo.SetActive(true);
            fakeCapTxt.transform.parent.position = cell.transform.position;

            lastCell = cell;
            cType = lastCell.capType;
            if (!lastCell.newLetter)
            {
                if (cType == Cell.CapType.paper)
                {
                    cType = Cell.CapType.scissors;
                }
                else if (cType == Cell.CapType.rock)
                {
                    cType = Cell.CapType.paper;
                }
                else
                {
                    cType = Cell.CapType.rock;
                }
            }

            switch (cType)
            {
                case Cell.CapType.paper:
                    capsSlider.maxValue = Mathf.Min(99, paper);
                    // Moves the highlight cut-out over the counter of the currency being spent.
                    holeInBlack.position = new Vector3(paperTxt.transform.parent.position.x, holeInBlack.position.y, holeInBlack.position.z);
                    break;
                case Cell.CapType.rock:
                    capsSlider.maxValue = Mathf.Min(99, rocks);
                    holeInBlack.position = new Vector3(rocksTxt.transform.parent.position.x, holeInBlack.position.y, holeInBlack.position.z);
                    break;
                case Cell.CapType.scissors:
                    capsSlider.maxValue = Mathf.Min(99, scissors);
                    holeInBlack.position = new Vector3(scissorTxt.transform.parent.position.x, holeInBlack.position.y, holeInBlack.position.z);
                    break;
                case Cell.CapType.none:
                    // A cell without a cap needs no amount, so the panel is hidden again.
                    amountGo.SetActive(false);
                    break;
            }

            // Starts the preview at 1, matching the slider value set just after.
            ChangeCapsAmount(1);
            Tutorial.ActionTutorial("capPlaced");
            maxCapsTxt.text = capsSlider.maxValue.ToString();
            capsSlider.value = 1;
            // The cap icon sprite is loaded from Resources using the enum name of the spent
            // currency.
            fakeCapTxt.GetComponentInParent<Image>().sprite = Resources.Load<Sprite>("UI/BG/" + cType);
        }

        /// <summary>
        /// Closing the dialog without applying removes a newly placed cap and puts the real
        /// balances back on the labels, which ChangeCapsAmount had changed only as a preview.
        /// </summary>
        public void CancelCaps()
        {
            if (lastCell != null && lastCell.newLetter)
            {
                lastCell.ClearState();
            }
            amountGo.SetActive(false);
            rocksTxt.text = rocks.ToString();
            paperTxt.text = paper.ToString();
            scissorTxt.text = scissors.ToString();
        }

        /// <summary>
        /// Slider callback: shows the floored amount and a preview of the remaining balance on the
        /// label only, and stores the amount. Example: paper 10, slider at 3 gives "7" on the
        /// label, and paper itself stays 10 until ApplyAmount.
        /// </summary>
        public void ChangeCapsAmount(float amount)
        {
            if (lastCell == null)
            {
                return;
            }

            fakeCapTxt.text = Mathf.FloorToInt(amount).ToString();

            switch (cType)
            {
                case Cell.CapType.paper:
                    paperTxt.text = (paper - amount).ToString();
                    break;
                case Cell.CapType.rock:
                    rocksTxt.text = (rocks - amount).ToString();
                    break;
                case Cell.CapType.scissors:
                    scissorTxt.text = (scissors - amount).ToString();
                    break;
            }
            currentCapsAmount = Mathf.FloorToInt(amount);
        }

        /// <summary>
        /// Commits the dialog. A new cap just takes the amount and spends it now; breaking an
        /// existing cap goes through the server and spends only when the server succeeds.
        /// </summary>
        public void ApplyAmount()
        {
            Tutorial.ActionTutorial("amountSetted");
            amountGo.SetActive(false);
            if (lastCell == null)
            {
                return;
            }

            if (!lastCell.newLetter)
            {
                onPartialEvent?.Invoke("Game/unblocking");
                
                // The cell is saved in a local because lastCell is set to null before the server
                // answers; cType and currentCapsAmount, however, are read from the fields when the
                // reply arrives.
                Cell tempCell = lastCell;
                GLOBAL.Instance.currentServer.RemoveCap(gameData._id,
                new LetterMove(tempCell.letterId, lastCell.cellPosition, (int) cType, currentCapsAmount),
                (field) =>
                {
                    switch (cType)
                    {
                        case Cell.CapType.paper:
                            paper -= currentCapsAmount;
                            break;
                        case Cell.CapType.rock:
                            rocks -= currentCapsAmount;
                            break;
                        case Cell.CapType.scissors:
                            scissors -= currentCapsAmount;
                            break;
                    }

                    // The server returns the cell's new data, which replaces both the saved field
                    // entry and the cell's state.
                    gameData.gameData.Cells[tempCell.cellPosition[0], tempCell.cellPosition[1]] = field;
                    tempCell.Init(field,  tempCell.cellPosition);

                    // If the cap is gone, the cell becomes an empty new cell that can take a
                    // letter this turn; if a cap remains, the amount was not enough to break it.
                    if (tempCell.capType == Cell.CapType.none)
                    {
                        tempCell.newLetter = true;
                        tempCell.letterId = string.Empty;
                    }
                    if (onPartialEvent != null)
                    {

                        if (tempCell.capType != Cell.CapType.none)
                        {
                            onPartialEvent.Invoke("Game/NotEnoughCap");
                        }
                        else
                        {
                            onPartialEvent.Invoke("Game/unlocked");
                        }
                    }
                },
                (er) =>
                {
                    onPartialEvent?.Invoke(er);
                }
                );
            }
            else
            {
                // The cap's value is taken from the slider, and that same value is then removed
                // from the balance.
                lastCell.SetValue(currentCapsAmount);
                switch (cType)
                {
                    case Cell.CapType.paper:
                        paper -= lastCell.value;
                        break;
                    case Cell.CapType.rock:
                        rocks -= lastCell.value;
                        break;
                    case Cell.CapType.scissors:
                        scissors -= lastCell.value;
                        break;
                }
            }
            lastCell = null;
        }

        /// <summary>
        /// Returns the first board cell, scanning row by row, whose centre lies within half a grid
        /// step of position on both x and y, so each cell has a square hit area. The half step
        /// (cell size plus spacing, halved) is converted from grid space to world space so that it
        /// matches world positions. Returns null when no cell is that close.
        /// </summary>
        Cell FindCurrentCell(Vector3 position)
        {

            Vector3 temp = grid.transform.TransformVector((grid.cellSize.x + grid.spacing.x) * 0.5f * Vector3.right);
            float distance = temp.magnitude;
            for (int i = 0; i < gameData.fieldSize; i++)
            {
                for (int j = 0; j < gameData.fieldSize; j++)
                {
                    Cell currentC = cells[i, j];

                    var dif = currentC.rectT.position - position;
                    if (Mathf.Abs(dif.x) < distance && Mathf.Abs(dif.y) < distance)
                    {
                        return currentC;
                    }
                }
            }

            return null;
        }

        public void DoTurn()
        {
            // Asks the player to confirm before anything is sent; doTurn runs only on confirm.
            Alert.ShowAlert("Alert/CompleteMove", true, 0, doTurn, () => { });
        }

        /// <summary>
        /// Builds the move sent to the server. Each submitted word adds its text, value and every
        /// letter position, and each new letter in a word is sent once, the first time a word uses
        /// it. Leftover new cells are sent only if they hold a cap, so plain letters outside every
        /// word are dropped.
        /// </summary>
        void doTurn()
        {
            PlayerMove playerMove = new PlayerMove();
            playerMove.newLetters = new List<LetterMove>();

            List<Cell> tempCells = new List<Cell>(newLetters);

            // capsUsed counts the new letters found in words; power is taken from it here, while
            // it is still 0.
            currentMove.capsUsed = 0;
            currentMove.power = currentMove.capsUsed;

            playerMove.words = new List<IndexedWord>();
            foreach (var ws in wordsSubmitted)
            {
                var letters = ws.Value.letters;
                IndexedWord word = new IndexedWord();
                word.text = ws.Value.value;
                word.value = ws.Value.calculatedValue;
                foreach (var v in letters)
                {
                    word.positions.Add(new letterPosition(v.cellPosition));
                    // Removing the cell from the copy keeps a letter shared by two words from
                    // being sent twice.
                    if (tempCells.Contains(v))
                    {
                        tempCells.Remove(v);
                        LetterMove move = new LetterMove(v.letterId, v.cellPosition, (int) v.capType, v.value);
                        playerMove.newLetters.Add(move);
                        currentMove.capsUsed++;
                    }
                }

                playerMove.words.Add(word);
            }

            foreach (var cell in tempCells)
            {
                if (cell.capType != Cell.CapType.none)
                {
                    LetterMove move = new LetterMove(cell.letterId, cell.cellPosition, (int) cell.capType, cell.value);
                    playerMove.newLetters.Add(move);
                }
            }

            // A flag is stored before the request to mark that a turn was just made.
            PlayerPrefs.SetString(Constants.PP_JustMadeATurn, "true");
            GLOBAL.Instance.currentServer.DoTurn(gameData._id, playerMove, turnSentSuccessed, turnSendFailed);
        }

        /// <summary>
        /// Toggles word-selection mode. At 7 or more stored words the mode is forced off and a
        /// too-many-words failure is reported. While selecting, the dictionary button is disabled;
        /// on leaving, the unfinished selection is cleared.
        /// </summary>
        public void Submitting()
        {
            GamePlayView.Instance.ChangeStateText(SmartLocalization.LanguageManager.Instance.GetTextValue("Game/WordMustContainBothLetters"));
            if (wordsSubmitted.Count >= 7)
            {
                submitting = false;
                onSubmitting?.Invoke(submitting);
                onWordSubmittionFailed?.Invoke("Game/TooManyWords");
                return;
            }
            submitting = !submitting;
            dicionaryBTN.interactable = !submitting && letterEligible;
            if (!submitting)
            {
                ClearSubmittedWord();
            }

            onSubmitting?.Invoke(submitting);
        }

        /// <summary>
        /// Checks the current selection and stores it as a word. A selection worth 0 is ignored.
        /// The selection is cleared at once, and the word kept in a local, so the player can start
        /// the next word while the database lookup runs.
        /// </summary>
        public void SubmitWord()
        {
            if (tempSubmission.calculatedValue > 0)
            {
                if (wordsSubmitted.Count >= 7)
                {
                    onWordSubmittionFailed?.Invoke("Game/TooManyWords");
                    return;
                }
                var wordUnderTheCheck = tempSubmission;
                ClearSubmittedWord();

                // Words already on the board or already submitted this turn are rejected before
                // the lookup.
                if (CheckNewWordsForRepeat(wordUnderTheCheck.value))
                {
                    onWordSubmittionFailed?.Invoke("Game/Exists");
                    return;                
                }

                DBManager.CheckWord(wordUnderTheCheck.value,
                    (success, value) =>
                    {
                        if (success)
                        {
                            // Only words the database accepts are stored, keyed by their text;
                            // reaching 7 words ends selection mode through Submitting, whose
                            // 7-word check turns it off.
                            wordsSubmitted[wordUnderTheCheck.value] = wordUnderTheCheck;
                            CalculateMove();
                            if (wordsSubmitted.Count >= 7)
                            {
                                Submitting();
                            }
                            onWordSubmitted?.Invoke(wordUnderTheCheck);
                        }
                        else
                        {
                            onWordSubmittionFailed?.Invoke("Game/notFound");
                        }
                    });

            }
        }

        /// <summary>
        /// True when the word is already among the game's words or among this turn's submissions.
        /// </summary>
        public bool CheckNewWordsForRepeat(string value)
        {
            if (gameData.gameData.words.Contains(value) || wordsSubmitted.ContainsKey(value))
            {
                return true;
            }

            return false;
        }

        public void RemoveWord(string id)
        {
            if (wordsSubmitted.ContainsKey(id))
            {
                wordsSubmitted.Remove(id);
                CalculateMove();
                onWordSubmitted?.Invoke(null);

            }            
        }

        /// <summary>
        /// Drops every submitted word that uses the given cell. Keys are collected first because a
        /// Dictionary cannot be changed while it is being enumerated. The score is rebuilt and
        /// listeners told only if some word was removed.
        /// </summary>
        public void RemoveCellFromWords(Cell letter)
        {
            List<string> keysToRemove = new List<string>();
            foreach (var item in wordsSubmitted)
            {
                if (item.Value.letters.Contains(letter))
                {
                    keysToRemove.Add(item.Key);
                }
            }

            if (keysToRemove.Count > 0)
            {
                foreach (var key in keysToRemove)
                {
                    wordsSubmitted.Remove(key);
                }
                CalculateMove();
                if (onWordSubmitted != null)
                {
                    onWordSubmitted.Invoke(null);
                }
            }
        }

        public void RemoveAll()
        {
            wordsSubmitted.Clear();
            CalculateMove();
            onWordSubmitted?.Invoke(null);
        }

        /// <summary>
        /// Rebuilds currentMove from wordsSubmitted and newLetters. Word values are added up, and
        /// star bonus cells are counted once even when two words share them. The word-count,
        /// letters-used and longest-word bonuses apply only when the word score is positive.
        /// </summary>
        public void CalculateMove()
        {
            currentMove = new LastMove();
            int tempScore = 0;
            List<Cell> usedCells = new List<Cell>();
            foreach (var w in wordsSubmitted)
            {
                int value = w.Value.calculatedValue;
                tempScore += value;
                currentMove.words.Add(new WordValueClass(w.Key, value));

                foreach (var v in w.Value.bonusCells)
                {
                    if (!usedCells.Contains(v))
                    {
                        usedCells.Add(v);
                        switch (v.bonusType)
                        {
                            case Cell.BonusType.b15:
                                currentMove.stars.Add(15);
                                break;
                            case Cell.BonusType.b25:
                                currentMove.stars.Add(25);
                                break;
                            case Cell.BonusType.b50:
                                currentMove.stars.Add(50);
                                break;
                        }
                    }
                }
            }

            if (tempScore > 0)
            {
                // wordsAmounts holds rising thresholds: the bonus of the last one reached is used,
                // and the loop stops at the first one missed. Example: thresholds [2, 4] with 3
                // words gives wordBonus[0].
                for (int i = 0; i < curConfig.wordsAmounts.Count; i++)
                {
                    if (wordsSubmitted.Count >= curConfig.wordsAmounts[i])
                    {
                        currentMove.amountBonus = curConfig.wordBonus[i];
                    }
                    else
                    {
                        break;
                    }
                }

                // Index into LetterLeftBonus: the letters used minus one, kept between 0 and
                // LettersPerMove - 1. Example: with 5 per move, 0 letters gives index 0 and 3
                // letters gives index 2.
                int leftIndex = Mathf.Clamp(lettersAmount - 1, 0, curConfig.LettersPerMove - 1);

                currentMove.letterBonus = curConfig.LetterLeftBonus[leftIndex];
                // No break in this loop, so the last threshold in list order that the longest word
                // meets sets longBonus.
                for (int i = 0; i < curConfig.lwAmount.Count; i++)
                {
                    if (currentMove.LongestWordLength >= curConfig.lwAmount[i])
                    {
                        currentMove.longBonus = curConfig.longWordBonus[i];
                    }
                }
            }

            foreach (var cell in newLetters)
            {
                currentMove.newLetters.Add(new LetterMove(cell.letterId, cell.cellPosition,(int)cell.capType, cell.value));
            }

            currentMove.totalScore = tempScore + currentMove.bonusPoints + currentMove.longBonus + currentMove.letterBonus +
                                     currentMove.amountBonus;
        }

        /// <summary>
        /// Deselects and discards the selection in progress, then tells listeners with null.
        /// </summary>
        public void ClearSubmittedWord()
        {
            foreach (Cell letter in tempSubmission.letters)
            {
                letter.Deselect();
            }
            tempSubmission = new WordsSubmitted();
            onWordSubmitted(null);
        }    

        /// <summary>
        /// Adds a cell to the word being selected, or trims the word; only cells with a letter and
        /// no cap take part. Dragging back onto the second-to-last letter removes the last one, and
        /// tapping a selected letter cuts the word from that letter onward.
        /// </summary>
        void AddOrRemoveToSubmittion(Cell cell, bool drag)
        {
            if (cell != null &&!string.IsNullOrEmpty(cell.letterId) && cell.capType == Cell.CapType.none)
            {
                if (tempSubmission.letters.Contains(cell))
                {
                    if (drag)
                    {
                        if (tempSubmission.letters.Count > 1 && tempSubmission.letters[tempSubmission.letters.Count - 2] == cell)
                        {
                            tempSubmission.RemoveLetter(tempSubmission.letters[tempSubmission.letters.Count - 1]);
                            onWordCorrected?.Invoke(tempSubmission);
                        }                
                    }
                    else
                    {
                        tempSubmission.RemoveLettersFrom(cell);
                        onWordCorrected?.Invoke(tempSubmission);
                    }
                }
                else if (tempSubmission.letters.Count > 0)
                {
                    var dist = new Vector2(cell.cellPosition[0] - tempSubmission.letters[tempSubmission.letters.Count - 1].cellPosition[0],
                        cell.cellPosition[1] - tempSubmission.letters[tempSubmission.letters.Count - 1].cellPosition[1]);
                    // The 1.1 limit allows a step of one cell up, down, left or right (distance 1)
                    // but not a diagonal step (about 1.41). Example: from (2, 3), (2, 4) is
                    // accepted and (3, 4) is refused.
                    if (dist.magnitude <= 1.1f)
                    {
                        tempSubmission.AddLetter(cell);
                        onWordCorrected?.Invoke(tempSubmission);
                    }
                }
                else
                {
                    tempSubmission.AddLetter(cell);
                    onWordCorrected?.Invoke(tempSubmission);                    
                }
            }
        }

        [Serializable]
        public class WordsSubmitted
        {
            public int calculatedValue;
            public string value;

            public List<Cell> letters = new List<Cell>();
            public List<Cell> bonusCells = new List<Cell>();

            /// <summary>
            /// Rebuilds the text and value from letters. Letter bonuses multiply that letter's
            /// value, word bonuses multiply the whole word, and other bonus types are saved as star
            /// cells. Example: letters worth 1, 3 and 2, with Lx2 on the second and Wx3 on the
            /// third, give (1 + 6 + 2) * 3 = 27. Letters missing from the config add to the text
            /// but not to the value.
            /// </summary>
            public void ReCalculate()
            {
                value = string.Empty;
                calculatedValue = 0;
                int coeff = 1;
                // Reads the config through the static controller instance, so scoring needs a live
                // GamePlayController.
                var currentConfig = instance.curConfig;
                bonusCells = new List<Cell>();
                foreach (var l in letters)
                {
                    value += l.letterId;
                    if (currentConfig.letters.ContainsKey(l.letterId))
                    {
                        int lC = 1;
                        switch (l.bonusType)
                        {
                            case Cell.BonusType.none:
                                break;
                            case Cell.BonusType.Lx2:
                                lC = 2;
                                break;
                            case Cell.BonusType.Lx3:
                                lC = 3;
                                break;
                            case Cell.BonusType.Wx2:
                                // Word multipliers stack: two Wx2 cells give x4.
                                coeff *= 2;
                                break;
                            case Cell.BonusType.Wx3:
                                coeff *= 3;
                                break;
                            default:
                                bonusCells.Add(l);
                                break;
                        }
                        calculatedValue += lC*currentConfig.letters[l.letterId];
                    }
                }

                calculatedValue *= coeff;
            }

            /// <summary>
            /// Selects the cell, adds it only if it is not already in the list, and then rescores.
            /// </summary>
            public void AddLetter(Cell letter)
            {
                letter.Select();
                if (!letters.Contains(letter))
                {
                    letters.Add(letter);
                }
                ReCalculate();
            }

            public void RemoveLetter(Cell letter)
            {
                letter.Deselect();
                if (letters.Contains(letter))
                {
                    letters.Remove(letter);
                }
                ReCalculate();
            }

            /// <summary>
            /// Deselects the given letter and every letter after it, then cuts them from the list
            /// and rescores. If the letter is not in the list, index stays 0 and the whole list is
            /// removed without any of it being deselected.
            /// </summary>
            public void RemoveLettersFrom(Cell letter)
            {
                bool find = false;
                int index = 0;
                for (int j = 0; j < letters.Count; j++)
                {
                    if (find)
                    {
                        letters[j].Deselect();
                        continue;
                    }

                    if (letter == letters[j])
                    {
                        index = j;
                        find = true;
                        letters[j].Deselect();
                    }
                }

                letters.RemoveRange(index, letters.Count-index);
                ReCalculate();
            }
        }
    }
}
