/*
 * Controls one square of a word-game board. Init reads the cell's id string and picks one of three
 * looks: a rock, scissors or paper cap; a disabled cell; or a bonus square. A single-character id
 * gives an already placed letter, and an empty id gives a bare cell. Init then loads the matching
 * background from Resources/UI/BG and subscribes HighlightSubmitting to GamePlayController's
 * onSubmitting event. SetLetter, SetValue, SetCellValue and ClearState later rewrite the same
 * letterText, letterCostText and bgImage, so a cell's look depends on which of them ran last.
 * Pointer handlers pass drags, drops and clicks to GamePlayController, and Update eases a released
 * moving tile toward disPosition.
 */
using System;
using System.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Galranix
{
    public class Cell : MonoBehaviour, IBeginDragHandler, IDragHandler, IDropHandler, IPointerClickHandler
    {
        #region Public Variables

        /// <summary>
        /// Member names are matched against id strings and reused as sprite and localization key
        /// names. Order matters because several checks use bonusType &gt; Wx3 to single out b15,
        /// b25 and b50.
        /// </summary>
        public enum BonusType
        {
            none, Lx2, Wx2, Lx3, Wx3, b15, b25, b50
        }

        /// <summary>
        /// Names double as background sprite names, used as is or with an old_ prefix in Init.
        /// </summary>
        public enum CapType
        {
            none, rock, scissors, paper
        }

        /// <summary>
        /// An id of exactly "Disabled" makes Init hide the cell through DisableCell.
        /// </summary>
        public enum OtherCellType
        {
            None, Disabled
        }

        /// <summary>
        /// Null or empty means the cell is free (see EligibleToBePlaced and HighlightSubmitting).
        /// Cap ids are underscore-separated with the number in the third part, e.g. C_R_3.
        /// </summary>
        public string letterId;
        public int capsAmount;

        [Header("Visual config")] public Color letterColor = Color.white;
        public TextAnchor letterAnchor = TextAnchor.LowerCenter;

        [Space]
        public Color BonusColor = Color.white;

        public int bonusFontSize = 22;
        /// <summary>
        /// Max text size applied to the bonuses after Wx3 in Init and ClearState.
        /// </summary>
        public int bonusStarFontSize = 22;
        public TextAnchor bonusAnchor = TextAnchor.MiddleCenter;

        [Space]
        public Color capsColor = Color.black;

        public TextAnchor capsAnchor = TextAnchor.MiddleCenter;

        public BonusType bonusType;

        public CapType capType;
        public OtherCellType otherType;
        public int value;
        [Space]
        public int[] cellPosition = new int[2];
        /// <summary>
        /// True while a tile is the player's own fresh placement. SetLetter does nothing once it is
        /// false, OnBeginDrag only starts a move for it, and it decides input after submitting and
        /// the sprite in Deselect.
        /// </summary>
        public bool newLetter = true;
        /// <summary>
        /// When set before the tutorial is finished, the drag and drop handlers return at once.
        /// </summary>
        public bool fromDict;
        public bool spriteView;

        public Image valueImage;
        public Text letterText;
        public Text letterCostText;
        public Image bgImage;

        /// <summary>
        /// While true, drags move the transform straight to the pointer, and Update eases it to
        /// disPosition after the mouse button is released.
        /// </summary>
        public bool Moving;
        public RectTransform rectT;
        public Vector3 disPosition;

        [SerializeField] private GameObject rightDot;
        [SerializeField] private GameObject bottomDot;

        #endregion Public Variables

        /// <summary>
        /// Must run before other calls rely on rectT or cellPosition. The sprite name starts as
        /// "none" and branches replace it; if no sprite of the final name loads, bgImage keeps its
        /// current sprite. Each call adds another onSubmitting subscription.
        /// </summary>
        public void Init(string letterID, int[] position)
        {
            rectT = GetComponent<RectTransform>();
            cellPosition = position;

            string spriteName = "none";
            letterCostText.alignment = TextAnchor.MiddleRight;

            if (!string.IsNullOrEmpty(letterID))
            {
                letterText.gameObject.SetActive(true);

                // Longer ids are caps, special cells or bonuses; a one-character id is a letter
                // already on the board.
                if (letterID.Length > 1)
                {
                    capType = CheckCapsType(letterID);
                    otherType = CheckOtherCellType(letterID);

                    if (capType != CapType.none)
                    {
                        newLetter = false;
                        // For "C_R_3" the split gives [C, R, 3] and value becomes 3; if that part
                        // does not parse, TryParse sets value to 0.
                        string[] capsValue = letterID.Split('_');
                        int.TryParse(capsValue[2], out value);

                        letterCostText.gameObject.SetActive(false);
                        letterId = letterID;

                        // With the NumCaps advantage the number is drawn over the plain cap
                        // sprite; without it the text is hidden and the old_ sprite variant is
                        // used.
                        if (UserManager.myInfo.CheckAdvantage("NumCaps"))
                        {
                            letterText.color = capsColor;
                            letterText.alignment = capsAnchor;
                            letterText.GetComponent<Outline>().enabled = false;

                            letterText.gameObject.SetActive(true);

                            //У нового образца не работает привязка к центру
                            letterText.alignByGeometry = true;

                            spriteName = capType.ToString();
                            letterText.text = "" +value;
                        }
                        else
                        {
                            letterText.gameObject.SetActive(false);
                            spriteName = "old_" + capType;
                        }
                    }
                    else if (otherType != OtherCellType.None)
                    {
                        DisableCell();
                    }
                    else
                    {
                        bonusType = CheckBonusType(letterID);

                        // Bonuses after Wx3 use their own max font size and show their labels even
                        // when cell values are turned off.
                        if (bonusType > BonusType.Wx3)
                        {
                            letterText.resizeTextMaxSize = bonusStarFontSize;
                        }

                        spriteName = bonusType.ToString();

                        // Texts come from keys such as bonus/Wx2/name and bonus/Wx2/value; below,
                        // the cost text is hidden whenever its string ends up empty.
                        if (isCellValuesEnabled || bonusType > BonusType.Wx3)
                            letterText.text =
                                LanguageManager.Instance.GetTextValue(
                                    string.Format("bonus/{0}/name", spriteName));
                        else
                            letterText.text = string.Empty;

                        if (isCellValuesEnabled || bonusType > BonusType.Wx3)
                            letterCostText.text =
                                LanguageManager.Instance.GetTextValue(
                                    string.Format("bonus/{0}/value", spriteName));
                        else
                            letterCostText.text = string.Empty;


                        letterText.GetComponent<Outline>().enabled = true;
                        letterCostText.alignment = TextAnchor.MiddleLeft;
                        letterCostText.gameObject.SetActive(!string.IsNullOrEmpty(letterCostText.text));
                    }
                }
                else
                {
                    // Outside the tutorial, a letter laid in the last move gets OrangeCell3 and
                    // others get gray; in the tutorial every placed letter is gray.
                    if (GamePlayController.instance.gameData._id != "Tutorial")
                    {
                        LetterMove newl =
                            GamePlayController.instance.gameData.gameData.lastMove.newLetters.Find(
                                x => x.position.x == cellPosition[0] && x.position.y == cellPosition[1]);

                        spriteName = newl == null ? "gray" : "OrangeCell3";
                    } else
                    {
                        spriteName = "gray";
                    }

                    // SetLetter only paints while newLetter is still true, so it must come before
                    // newLetter is cleared. Its newLetter background is then replaced below if the
                    // gray or OrangeCell3 sprite loads.
                    SetLetter(letterID);
                    newLetter = false;
                    letterCostText.gameObject.SetActive(true);
                }
            }
            else
            {
                // With an empty id spriteName stays "none", so the cell shows a sprite of that
                // name if one exists.
                capType = CapType.none;
                letterText.gameObject.SetActive(false);
                letterCostText.gameObject.SetActive(false);
            }

            var spr = Resources.Load<Sprite>("UI/BG/" + spriteName);

            if (spr != null)
            {
                bgImage.sprite = spr;
            }

            GamePlayController.instance.onSubmitting += HighlightSubmitting;
        }

        /// <summary>
        /// Changes nothing unless newLetter is true. The cost text is taken from curConfig.letters
        /// and hidden for letters missing from that map. A cap id placed here shows "1" over its
        /// cap sprite until SetValue replaces the number.
        /// </summary>
        public void SetLetter(string letterID)
        {
            if (newLetter)
            {
                letterId = letterID;
                letterText.gameObject.SetActive(true);
                letterText.text = letterID;

                letterText.GetComponent<Outline>().enabled = true;
                if (GamePlayController.instance.curConfig.letters.ContainsKey(letterID))
                {
                    letterCostText.text = GamePlayController.instance.curConfig.letters[letterId].ToString();
                    letterCostText.gameObject.SetActive(true);
                }
                else
                    letterCostText.gameObject.SetActive(false);

                capType = CheckCapsType(letterID);
                letterCostText.alignment = TextAnchor.MiddleRight;

                if (capType != CapType.none)
                {
                    letterText.color = capsColor;
                    letterText.alignment = capsAnchor;

                    //У нового образца не работает привязка к центру
                    letterText.alignByGeometry = true;

                    letterText.GetComponent<Outline>().enabled = false;
                    bgImage.sprite = Resources.Load<Sprite>("UI/BG/" + capType);
                    letterText.text = "1";
                }
                else
                {
                    letterText.GetComponent<Outline>().enabled = true;
                    letterText.alignByGeometry = false;
                    letterText.color = letterColor;
                    letterText.resizeTextMaxSize = 300;
                    bgImage.sprite = Resources.Load<Sprite>("UI/BG/newLetter");
                }
            }
        }

        /// <summary>
        /// Rewrites the third underscore part of letterId and the shown number. For letterId
        /// "C_R_1" and 4, the id becomes "C_R_4" and the text shows 4. letterId must have at least
        /// three parts.
        /// </summary>
        public void SetValue(int capsAmount)
        {
            value = capsAmount;
            var v = letterId.Split('_');
            v[2] = capsAmount.ToString();
            letterId = string.Join("_", v);
            letterText.text = value.ToString();
            letterText.alignment = capsAnchor;
            letterText.resizeTextMaxSize = 300;
        }

        /// <summary>
        /// Refreshes the bonus texts, e.g. after the cell values setting changes. The cost object
        /// is only ever activated here; with values off it keeps whatever active state it had, with
        /// empty text.
        /// </summary>
        public void SetCellValue()
        {
            var spriteName = bonusType.ToString();

            if (isCellValuesEnabled || bonusType > BonusType.Wx3)
                letterText.text =
                    LanguageManager.Instance.GetTextValue(
                        string.Format("bonus/{0}/name", spriteName));
            else
                letterText.text = string.Empty;

            if (isCellValuesEnabled || bonusType > BonusType.Wx3)
            {
                letterCostText.text =
                    LanguageManager.Instance.GetTextValue(
                        string.Format("bonus/{0}/value", spriteName));
                letterCostText.gameObject.SetActive(true);
            }
            else
                letterCostText.text = string.Empty;
        }

        /// <summary>
        /// The first argument drives the bottom dot and the second the right dot.
        /// </summary>
        public void SetDots(bool bottomD, bool rightD)
        {
            rightDot.SetActive(rightD);
            bottomDot.SetActive(bottomD);
        }

        public void SetRightDot(bool rightD)
        {
            rightDot.SetActive(rightD);
        }

        public void SetBottomDot(bool bottomD)
        {
            bottomDot.SetActive(bottomD);
        }

        /// <summary>
        /// Bonus cells count as free too, since Init's bonus branch leaves letterId untouched.
        /// </summary>
        public bool EligibleToBePlaced()
        {
            return string.IsNullOrEmpty(letterId);
        }

        /// <summary>
        /// The sound plays even when no move starts. A moving tile jumps to the pointer; otherwise
        /// only a new letter starts a move, with MoveLetter's third argument set to true.
        /// </summary>
        public void OnBeginDrag(PointerEventData data)
        {
            if (!SingltonManager<Tutorial>.Instance.TutorialFinished && fromDict)
            {
                return;
            }

            SoundManager.PlayOnce(playSound.SoundsType.letter.ToString());

            if (Moving)
            {
                // Z is taken from the current transform so only x and y follow the pointer.
                var position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
                position.z = transform.position.z;
                transform.position = position;
            }
            else
            {
                if (newLetter)
                    GamePlayController.instance.MoveLetter(this, data, true);
            }
        }

        public void OnDrag(PointerEventData data)
        {
            if (!SingltonManager<Tutorial>.Instance.TutorialFinished && fromDict)
            {
                return;
            }

            if (Moving)
            {
                var position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
                position.z = transform.position.z;
                transform.position = position;
            }
            else
            {
                // Unlike OnBeginDrag, this forwards to MoveLetter whether or not newLetter is set.
                GamePlayController.instance.MoveLetter(this, data, false);
            }
        }

        public void OnDrop(PointerEventData data)
        {
            if (!SingltonManager<Tutorial>.Instance.TutorialFinished && fromDict)
            {
                return;
            }

            if (Moving) GamePlayController.instance.MoveEnd();

            SoundManager.PlayOnce(playSound.SoundsType.letter.ToString());
        }

        /// <summary>
        /// Returns the cell to its bare board look: letterId cleared, cap dropped, background
        /// reloaded from the bonus name (kept if no such sprite exists). newLetter is not changed.
        /// Plain cells hide both texts, while bonus cells get back their localized label and value
        /// under the same rules as Init.
        /// </summary>
        public void ClearState()
        {
            var spriteName = bonusType.ToString();
            var spr = Resources.Load<Sprite>("UI/BG/" + spriteName);
            letterId = string.Empty;
            capType = CapType.none;
            letterText.GetComponent<Outline>().enabled = true;

            if (spr != null)
            {
                bgImage.sprite = spr;
            }

            if (bonusType == BonusType.none)
            {
                letterText.color = letterColor;
                letterText.resizeTextMaxSize = 300;
                letterText.alignment = letterAnchor;
                letterText.gameObject.SetActive(false);
                letterCostText.gameObject.SetActive(false);
            }
            else
            {
                letterText.color = BonusColor;
                letterText.alignment = bonusAnchor;

                if (bonusType > BonusType.Wx3)
                {
                    letterText.resizeTextMaxSize = bonusStarFontSize;
                }

                if (isCellValuesEnabled || bonusType > BonusType.Wx3)
                    letterText.text =
                        LanguageManager.Instance.GetTextValue(
                            string.Format("bonus/{0}/name", spriteName));
                else
                    letterText.text = string.Empty;

                if (isCellValuesEnabled || bonusType > BonusType.Wx3)
                    letterCostText.text =
                        LanguageManager.Instance.GetTextValue(
                            string.Format("bonus/{0}/value", spriteName));
                else
                    letterCostText.text = string.Empty;

                letterCostText.gameObject.SetActive(!string.IsNullOrEmpty(letterCostText.text));

                // Star bonuses are centred, overriding the bonusAnchor set above.
                if (bonusType > BonusType.Wx3)
                    letterText.alignment = TextAnchor.MiddleCenter;

                letterCostText.alignment = TextAnchor.MiddleLeft;
            }
        }

        /// <summary>
        /// Read from PlayerPrefs on every access; a missing key counts as 1, so values show unless
        /// another number was stored.
        /// </summary>
        private static bool isCellValuesEnabled { get { return PlayerPrefs.GetInt(Constants.PP_CellValues, 1) == 1; } }

        public void OnPointerClick(PointerEventData data)
        {
            SoundManager.PlayOnce(playSound.SoundsType.letter.ToString());
            GamePlayController.instance.AddLetter(this);
        }

        /// <summary>
        /// A factor of 10 * deltaTime covers about a sixth of the remaining gap per frame at 60
        /// fps, so the tile slows as it nears. Within 0.02 units MoveEnd is called, and again on
        /// every frame while Moving stays true.
        /// </summary>
        private void Update()
        {
            if (Moving && !Input.GetMouseButton(0))
            {
                rectT.position = Vector3.Lerp(rectT.position, disPosition, 10 * Time.deltaTime);
                if (Vector3.Distance(rectT.position, disPosition) < 0.02f) GamePlayController.instance.MoveEnd();
            }
        }

        /// <summary>
        /// While submitting, empty cells dim to 40% gray and stop taking pointer input, while
        /// occupied ones take it. When submitting ends, every cell turns white and only new letters
        /// take input.
        /// </summary>
        public void HighlightSubmitting(bool submitting)
        {
            if (submitting)
            {
                if (string.IsNullOrEmpty(letterId))
                {
                    bgImage.color = new Color(0.4f, 0.4f, 0.4f, 0.4f);
                    bgImage.raycastTarget = false;
                }
                else
                {
                    bgImage.raycastTarget = true;
                }
            }
            else
            {
                bgImage.color = Color.white;
                bgImage.raycastTarget = newLetter;
            }
        }

        public void Select()
        {
            bgImage.sprite = Resources.Load<Sprite>("UI/BG/Selected");
        }

        /// <summary>
        /// Repeats Init's last-move lookup, but a new letter goes back to the newLetter sprite
        /// instead.
        /// </summary>
        public void Deselect()
        {
            string spriteName;

            if (GamePlayController.instance.gameData._id != "Tutorial")
            {
                LetterMove newl =
                    GamePlayController.instance.gameData.gameData.lastMove.newLetters.Find(
                        x => x.position.x == cellPosition[0] && x.position.y == cellPosition[1]);

                spriteName = newl == null ? "gray" : "OrangeCell3";
            } else
            {
                spriteName = "gray";
            }


            bgImage.sprite = Resources.Load<Sprite>(newLetter ? "UI/BG/newLetter" : "UI/BG/" + spriteName);
        }

        /// <summary>
        /// Only direct children are deactivated; the background image is disabled rather than
        /// deactivated.
        /// </summary>
        public void DisableCell()
        {
            bgImage.enabled = false;

            foreach (Transform tr in transform)
            {
                tr.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Exact, case-sensitive name match: "Wx2" gives Wx2, while "wx2" or "Wx4" gives none.
        /// </summary>
        public static BonusType CheckBonusType(string typeToCheck)
        {
            foreach (BonusType enumValue in Enum.GetValues(typeof(BonusType)))
            {
                if (typeToCheck == enumValue.ToString())
                {
                    return enumValue;
                }
            }

            return BonusType.none;
        }

        /// <summary>
        /// Needs the C_ prefix and at least five characters, and the third character picks the
        /// type: "C_S_2" is scissors and "C_X_2" is none.
        /// </summary>
        public static CapType CheckCapsType(string typeToCheck)
        {
            if (string.IsNullOrEmpty(typeToCheck) || !typeToCheck.StartsWith("C_") || typeToCheck.Length < 5) return CapType.none;

            switch (typeToCheck[2])
            {
                case 'R':
                    return CapType.rock;
                case 'S':
                    return CapType.scissors;
                case 'P':
                    return CapType.paper;
                default:
                    return CapType.none;
            }
        }

        /// <summary>
        /// Case-sensitive: "Disabled" gives Disabled, and anything else, "None" included, gives
        /// None.
        /// </summary>
        public static OtherCellType CheckOtherCellType(string typeToCheck)
        {
            foreach (OtherCellType enumValue in Enum.GetValues(typeof(OtherCellType)))
            {
                if (typeToCheck == enumValue.ToString())
                {
                    return enumValue;
                }
            }

            return OtherCellType.None;
        }
    }
}
