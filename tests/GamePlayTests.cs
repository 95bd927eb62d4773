/*
 * Drives the game scene end to end. Each test builds a Host, starts the game, opens a challenge
 * whose board comes from Game, and then clicks, drags and submits through the real controller and
 * view. The constructor registers the alert prefab, points scene loads at BuildGame and fixes the
 * server's answers. BuildGame rebuilds the scene's objects on every game-scene load, and Fill
 * supplies any UI field still empty. Helpers such as Put, Drag, Path and Submit send pointer
 * events and return what the state line shows, while the asserts check cell sprites, texts,
 * counters and the JSON the host recorded as sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Galranix.Tests
{
    /// <summary>Jobs 12-16: a move, caps, pass/capitulate/7x7 timer, dictionary help, game over; then the score, placing and refusal rules.</summary>
    public class GamePlayTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own Host
        /// and, with it, a reset engine, fresh statics and the default answers.
        /// </summary>
        readonly Host host = new Host();
        /// <summary>
        /// Set by BuildGame when the game scene loads and set again on each later load, so after a
        /// second Open these point at the new scene's objects.
        /// </summary>
        GamePlayController gc;
        GamePlayView view;
        GridLayoutGroup grid;
        /// <summary>
        /// The dictionary panel; Open waits until it holds one letter cell per letter, 26 in all.
        /// </summary>
        Transform alphabet;
        /// <summary>
        /// The moving cell that receives the drag and drop events sent by Drag.
        /// </summary>
        Cell active;
        /// <summary>
        /// The dictionary chips with ids C_R_1, C_S_1 and C_P_1, in that order; tests drag caps[0]
        /// and caps[2] onto the board.
        /// </summary>
        readonly List<Cell> caps = new List<Cell>();

        // The board: CART on row 5 (its T from the last move), bonus cells around it, a cap of each kind, a disabled cell.
        const string Board = "5,4:C 5,5:A 5,6:R 5,7:T 5,8:b15 4,7:b25 6,5:b50 5,3:Wx3 4,6:Lx3 4,5:Wx2 6,7:Lx2 2,2:C_R_4 2,3:C_S_2 2,4:C_P_1 0,0:Disabled";

        /// <summary>
        /// Field initializers run first, so the Host already exists here. The answers set below
        /// replace the server.json answers with the same keys, and a test can still change them
        /// before host.Start.
        /// </summary>
        public GamePlayTests()
        {
            Host.AlertPrefab();
            Engine.OnSceneLoad = BuildGame;
            // Each of these requests only needs a success reply; the tests check what was sent,
            // not what came back.
            foreach (string key in new[] { "Pass_move", "Capitulate", "dictUsed", "OnLoseByTimeLimit", "RemoveChallenge", Constants.On7x7ChallengeOpen })
                host.Answers[key] = JObject.Parse("{scriptData:{ok:1}}");
            // The two values differ by 3000, and the 7x7 test expects the timer to open at 00:03
            // and count down to a loss.
            host.Answers[Constants.On7x7ChallengeResume] = JObject.Parse("{scriptData:{challengeExpiresAfterOpen:1765000003000,currentTime:1765000000000}}");
            // The freed cell takes the kind named in inCell, which the caps test reads back as the
            // Lx3 sprite.
            host.Answers["FreeCap"] = JObject.Parse("{scriptData:{inCell:'Lx3'}}");
            // The results panel in the first test shows these numbers: total 20, one word, power
            // 3, letter bonus +0, the ARTS row, a star of 15 and the GoodMove medal. The refusal
            // test replaces this key with an error.
            host.Answers["turn"] = JObject.Parse("{scriptData:{state:'RUNNING',lastMove:{totalScore:20,letterBonus:0,stars:[15],power:3,capsUsed:1,"
                + "words:[{word:'ARTS',value:5}],newLetters:[{letter:'S',position:{x:6,y:7}}],medals:{GoodMove:1}}}}");
        }

        /// <summary>
        /// Builds a challenge as the ChallengeData answer carries it. The challenger p1 is next to
        /// move, dictTries starts at 9, and the last move's new letter is the T at (5, 7).
        /// </summary>
        static JObject Game(string id = "g1", int size = 11, string state = "RUNNING", string marks = Board)
        {
            // One entry per cell, all empty unless a mark names it.
            string[] cells = Enumerable.Repeat("", size * size).ToArray();
            // Each mark splits on ',' and ':' into i, j and the cell's code, stored at i + j *
            // size. With size 11, "5,7:T" lands at 5 + 77 = 82 and shows as gc.cells[5, 7].
            foreach (string[] m in marks.Split(' ').Select(m => m.Split(',', ':')))
                cells[int.Parse(m[0]) + int.Parse(m[1]) * size] = m[2];
            // The T in lastMove.newLetters is why the first test expects [5, 7] drawn as
            // OrangeCell3 while C is gray. words lists CART, and the refusal test expects marking
            // CART again to fail.
            return JObject.FromObject(new
            {
                _id = id, state, fieldSize = size, lang = "en", nextPlayer = "p1", moveTimer = 1765086400,
                challenger = new { _id = "p1", displayName = "Alice", dictTries = 9 }, oponent = new { _id = "p2", displayName = "Bob" },
                gameData = new { cells, words = new[] { "CART" }, lastMove = new { newLetters = new[] { new { letter = "T", position = new { x = 5, y = 7 } } } } }
            });
        }

        // SessionsController opens the game (ChallengeData), the game scene loads; the grid lays its cells out as Unity's layout would.
        void Open(JObject game)
        {
            // The ChallengeData answer is replaced on each call, so the next request for it
            // returns this game.
            host.Answers["ChallengeData"] = new JObject { ["scriptData"] = new JObject { ["gameData"] = game } };
            // Only the id is passed; the board arrives through the ChallengeData answer set above.
            SessionsController.Instance.OpenGame(new gameInstance { _id = (string)game["_id"] });
            // The scene is ready once BuildGame has run and the dictionary panel holds all 26
            // letters.
            host.Until(() => alphabet != null && alphabet.childCount == 26);
            host.Frames(2);
            // No layout pass runs, so each cell is placed by hand: column along x, row down y, one
            // cell width apart. A cell with cellPosition (5, 7) lands at (7, -5) times the width.
            // Drag turns these positions into mouse positions, so it needs them.
            foreach (Cell c in gc.cells) c.transform.localPosition = new Vector3(c.cellPosition[1], -c.cellPosition[0], 0) * grid.cellSize.x;
        }

        /// <summary>
        /// Hooked to every scene load; it builds by hand the objects the game scene would hold, for
        /// whichever challenge is being opened.
        /// </summary>
        void BuildGame(string scene)
        {
            // Other scenes, such as the menu, need nothing from this test.
            if (scene != Constants.GameScene) return;
            // A canvas, camera and event system for the scene; Drag builds its pointer data on
            // EventSystem.current.
            new GameObject("Canvas").AddComponent<Canvas>();
            new GameObject("Camera").AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            GameObject bottom = new GameObject("Bottom");
            // Unity holds back Awake on an inactive object, so the bar stays inactive until its
            // blink objects are set.
            bottom.SetActive(false);
            BottomController bc = bottom.AddComponent<BottomController>();
            Host.Set(bc, "blinkNewMessage", Host.Child(bottom.transform, "Blink"));
            Host.Set(bc, "mainMenuButtonBlinkNewMessage", Host.Child(bottom.transform, "MenuBlink"));
            bottom.SetActive(true);

            GameObject root = new GameObject("Game");
            // Inactive for the same reason: the controller and view wake only at the end, with
            // every field in place.
            root.SetActive(false);
            gc = root.AddComponent<GamePlayController>();
            view = root.AddComponent<GamePlayView>();
            Cell cell = CellPrefab("Cell");
            Host.Set(gc, "cellPrefab", cell);
            Host.Set(gc, "cellDictPrefab", CellPrefab("DictCell"));
            grid = Host.Add<GridLayoutGroup>(root.transform, "Grid");
            ((RectTransform)grid.transform).sizeDelta = new Vector2(1100, 1100);
            Host.Set(gc, "grid", grid);
            // The same RectTransform serves as the controller's dictionary and as this test's
            // alphabet, whose children Letter searches.
            Host.Set(gc, "dictionary", alphabet = Host.Add<RectTransform>(root.transform, "Alphabet"));
            // A copy of the cell prefab that acts as the moving cell; Drag sends it the drag and
            // drop events.
            active = Object.Instantiate(cell, root.transform);
            active.Moving = true;
            active.rectT = (RectTransform)active.transform;
            active.gameObject.SetActive(false);
            Host.Set(gc, "activeCell", active);
            GameObject amount = Host.Child(root.transform, "Amount");
            Host.Set(gc, "amountGo", amount);
            Host.Set(gc, "fakeCapTxt", Host.Add<Text>(Host.Add<Image>(amount.transform, "Cap").transform, "N"));
            Slider slider = Host.Add<Slider>(amount.transform, "Slider");
            // The listener is persistent, so setting the slider's value in the caps test runs
            // ChangeCapsAmount as a user's move would.
            Engine.AddPersistentListener(slider.onValueChanged, gc.ChangeCapsAmount);
            Host.Set(gc, "capsSlider", slider);
            // Cleared first because the scene is rebuilt on every Open and tests index the list
            // from 0.
            caps.Clear();
            foreach (string id in new[] { "C_R_1", "C_S_1", "C_P_1" })
            {
                // Each chip is a dictionary cell whose capType comes from its id.
                Cell cap = Object.Instantiate((Cell)Host.Get(gc, "cellDictPrefab"), root.transform);
                cap.fromDict = true;
                cap.letterId = id;
                cap.capType = Cell.CheckCapsType(id);
                caps.Add(cap);
            }
            // Fill comes after the explicit fields, so it leaves them alone and only adds the
            // remaining UI objects.
            Fill(gc);
            // dicionaryBTN exists only after Fill, so its click is wired here; pressing it runs
            // CheckLetterLimits, which the limits test relies on.
            Engine.AddPersistentListener(gc.dicionaryBTN.onClick, gc.CheckLetterLimits);

            view.currentState = Host.Add<Text>(root.transform, "State");
            view.currentState.gameObject.AddComponent<Animator>();
            // One word prefab serves both the marked-words list and the move results.
            view.wordPrefab = view.moveResultWord = WordPrefab();
            // The star entry needs an Image and a Value text; the first test reads the star's
            // value from that text.
            view.starPrefab = Engine.Prefab("Star");
            view.starPrefab.AddComponent<Image>();
            Host.Add<Text>(view.starPrefab.transform, "Value");
            // The limits test compares the letter sprites' names with these two.
            view.activeCell = Resources.Load<Sprite>("UI/active");
            view.inactiveCell = Resources.Load<Sprite>("UI/inactive");
            Fill(view);
            // Activating the root wakes the controller and view with every field already set.
            root.SetActive(true);
        }

        // The UI objects a scene script's fields point to, each Text or Image under its own parent.
        static void Fill(Component c)
        {
            // Only fields of these UI types are made; a field of any other type is left as it is.
            System.Type[] kinds = { typeof(Text), typeof(Image), typeof(Button), typeof(Slider), typeof(RectTransform), typeof(Transform), typeof(GameObject) };
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // A field already holding a live object is skipped. A destroyed Unity object tests
                // false, so it is replaced.
                if (!kinds.Contains(f.FieldType) || f.GetValue(c) is Object o && o) continue;
                // Each object gets its own parent, named after the field plus Box, so asserts on
                // transform.parent, such as the medal checks, see one parent per field.
                GameObject go = Host.Child(Host.Child(c.transform, f.Name + "Box").transform, f.Name);
                // A GameObject field gets the child itself; any other field gets a new component
                // of its type on that child.
                f.SetValue(c, f.FieldType == typeof(GameObject) ? go : (object)go.AddComponent(f.FieldType));
            }
        }

        /// <summary>
        /// The cell prefab: a background Image, Letter and Cost texts, and the two dot objects.
        /// Tests read letterText, letterCostText and bgImage.sprite from its copies.
        /// </summary>
        static Cell CellPrefab(string name)
        {
            GameObject p = Engine.Prefab(name);
            Cell c = p.AddComponent<Cell>();
            c.bgImage = p.AddComponent<Image>();
            c.letterText = Host.Add<Text>(p.transform, "Letter");
            c.letterText.gameObject.AddComponent<Outline>();
            c.letterCostText = Host.Add<Text>(p.transform, "Cost");
            Host.Set(c, "rightDot", Host.Child(p.transform, "Right"));
            Host.Set(c, "bottomDot", Host.Child(p.transform, "Bottom"));
            return c;
        }

        /// <summary>
        /// A word row with its text, value and Remove button; the scoring test clicks that button
        /// to drop a marked word.
        /// </summary>
        static WordFromList WordPrefab()
        {
            GameObject p = Engine.Prefab("Word");
            WordFromList w = p.AddComponent<WordFromList>();
            w.wordStringTxt = Host.Add<Text>(p.transform, "Word");
            w.wordValueTxt = Host.Add<Text>(p.transform, "Value");
            w.btn = Host.Add<Button>(p.transform, "Remove");
            return w;
        }

        /// <summary>
        /// First throws when no letter has that id, so this works only after the dictionary is
        /// filled.
        /// </summary>
        Cell Letter(string l) => alphabet.GetComponentsInChildren<Cell>().First(c => c.letterId == l);

        // A click on the cell, then on the letter; the letter flies to the cell.
        void Put(int i, int j, string letter)
        {
            // Both clicks pass null event data, and the cell is clicked before the letter.
            gc.cells[i, j].OnPointerClick(null);
            Letter(letter).OnPointerClick(null);
            host.Frames(1);
        }

        void Drag(Cell from, Cell to)
        {
            // Drags a letter, chip or placed cell onto a cell, or off the board when to is null,
            // by setting the engine's mouse position and button state.
            PointerEventData data = new PointerEventData(EventSystem.current);
            // The button is held and the pointer set on the source before the drag begins, so the
            // drag starts from that cell.
            Engine.MouseButtonHeld = true;
            Engine.MousePosition = from.transform.position;
            from.OnBeginDrag(data);
            // With no target, the pointer goes far left of the board, where no cell is; the limits
            // test uses this to take a letter back.
            Engine.MousePosition = to ? to.transform.position : new Vector3(-5000, 0, 0);
            // Drag and drop go to the moving cell, not to the source.
            active.OnDrag(data);
            active.OnDrop(data);
            // Released so later clicks do not see a held button.
            Engine.MouseButtonHeld = false;
        }

        // In word mode: clicks a path of cells (i, j pairs); the state line shows the word and its value.
        string Path(params int[] ij)
        {
            // ij holds row, column pairs: Path(5, 5, 5, 6) clicks [5, 5] and then [5, 6], and the
            // click order sets the word's letter order.
            for (int k = 0; k < ij.Length; k += 2) gc.cells[ij[k], ij[k + 1]].OnPointerClick(null);
            return view.currentState.text;
        }

        // Accepts the marked word and waits for the dictionary's answer.
        string Submit()
        {
            // The prefix holds the count before the call. The wait ends once the state line no
            // longer begins with it, so an accepted word, which raises the count, and a refusal
            // message both end it.
            string before = "Words: " + gc.wordsSubmitted.Count + " ";
            gc.SubmitWord();
            host.Until(() => !view.currentState.text.StartsWith(before));
            return view.currentState.text;
        }

        void Confirm(string text)
        {
            // Fails unless an active alert shows exactly this text; it then confirms and runs two
            // frames for whatever the confirmation starts.
            Assert.Equal(text, Host.AlertText());
            Host.ShownAlert().Confirm();
            host.Frames(2);
        }

        bool InMenu() => SceneManager.GetActiveScene().name == Constants.MenuScene;

        [Fact]
        public void PlayingAMoveShowsTheBoardPlacesALetterMarksAWordAndSendsTheTurn()
        {
            host.Start();
            PlayerPrefs.SetInt(Constants.PP_CellValues, 0); // cell values switched off in the settings (job 24)
            SessionsController.Instance.currentGame = null;
            GLOBAL.LoadLevel(Constants.GameScene); // with no game chosen, back to the menu
            host.Frames(3);
            Assert.True(InMenu());
            Host.NoExceptions();
            Open(Game());
            // The existing C shows its letter and cost 3 on the gray sprite. The next asserts
            // cover the last move's T, a multiplier cell, a bonus cell whose text is its value, a
            // cap, the disabled cell and a dictionary letter's cost.
            Assert.Equal(new[] { "C", "3", "gray" }, new[] { gc.cells[5, 4].letterText.text, gc.cells[5, 4].letterCostText.text, gc.cells[5, 4].bgImage.sprite.name });
            Assert.Equal("OrangeCell3", gc.cells[5, 7].bgImage.sprite.name);
            Assert.Equal(new[] { "Lx2", "", "", "b15", "15" }, new[] { gc.cells[6, 7].bgImage.sprite.name, gc.cells[6, 7].letterText.text, gc.cells[6, 7].letterCostText.text, gc.cells[5, 8].bgImage.sprite.name, gc.cells[5, 8].letterText.text });
            // Without the NumCaps good, the cap shows as old_rock with its letter hidden; the caps
            // test, which sets NumCaps, sees rock and its count 4 on the same cell.
            Assert.Equal("old_rock", gc.cells[2, 2].bgImage.sprite.name);
            Assert.False(gc.cells[2, 2].letterText.gameObject.activeSelf);
            Assert.False(gc.cells[0, 0].bgImage.enabled);
            Assert.Equal("10", Letter("Q").letterCostText.text);
            Assert.Equal("Your move", view.currentState.text);

            Put(6, 7, "S");
            // The placed S shows its cost 1 on the cell.
            Assert.Equal(new[] { "S", "1" }, new[] { gc.cells[6, 7].letterText.text, gc.cells[6, 7].letterCostText.text });
            Assert.True(view.removeAllLetters.interactable);
            // Switches to word mode, where Path's clicks mark a word.
            gc.Submitting();
            // The path runs A, R, T along row 5 and then down to the new S at [6, 7].
            Assert.Equal("ARTS: 5 points", Path(5, 5, 5, 6, 5, 7, 6, 7));
            Assert.Equal("Words: 1  Score: 5  Letter bonus: 0", Submit());
            Assert.True(view.moveBTN.interactable);

            // DoTurn asks first; the turn request goes out only after Confirm.
            gc.DoTurn();
            Confirm("Send your move?");
            JObject sent = host.Sent("turn").Single();
            Assert.Equal("g1", (string)sent["challengeId"]);
            // Each position's x and y are the cell's first and second index; the new letter is
            // sent with capT 0 and cost 0.
            Assert.True(JToken.DeepEquals(JObject.Parse("{words:[{text:'ARTS',value:5,positions:[{x:5,y:5},{x:5,y:6},{x:5,y:7},{x:6,y:7}]}],"
                + "newLetters:[{letter:'S',position:{x:6,y:7},capT:0,cost:0}]}"), sent["scriptData"]), sent["scriptData"].ToString());
            Assert.True(view.moveResults.activeSelf);
            // These come from the turn answer set in the constructor, not from the local count.
            Assert.Equal(new[] { "20", "1", "3", "+0" }, new[] { view.resTotalScore.text, view.resWordsAmount.text, view.powerEarned.text, view.resLetterBonus.text });
            Assert.Equal(new[] { "ARTS", "5" }, view.resWordsParent.GetComponentsInChildren<Text>().Select(t => t.text));
            Assert.Equal("15", view.starParent.GetComponentInChildren<Text>().text);
            Assert.True(view.GoodMove.transform.parent.gameObject.activeSelf);
            Assert.False(view.titan.transform.parent.gameObject.activeSelf);
            // After the send, it is no longer this player's move.
            Assert.False(gc.gameData.MyMove);

            // A frame built on the spot, outside the scene, to check the avatar SetGuy picks for
            // the tutorial icon.
            UserFrame tutor = new UserFrame { avatar = Host.Add<RawImage>(view.transform, "Tutor") };
            tutor.SetGuy(new PlayerDetails { icon = "Tutorial", gender = "female" }, false); // the tutorial's opponent
            Assert.Equal("GameLogo", tutor.avatar.texture.name);
            Host.NoExceptions();
        }

        [Fact]
        public void CapsArePlacedWithAnAmountAndABlockedCellIsFreedWithTheKindThatBeatsIt()
        {
            // Sets the account's NumCaps good, which makes the cap show as rock rather than
            // old_rock.
            host.Script(".AccountDetailsRequest")["vg"]["NumCaps"] = 1765604800000;
            host.Start();
            Open(Game());
            Cell rock = gc.cells[2, 2];
            Assert.Equal(new[] { "rock", "4" }, new[] { rock.bgImage.sprite.name, rock.letterText.text });

            // Dropping the C_R_1 chip on an empty cell opens the amount panel with a maximum of 3.
            Drag(caps[0], gc.cells[3, 3]);
            Assert.True(((GameObject)Host.Get(gc, "amountGo")).activeSelf);
            Assert.Equal("3", ((Text)Host.Get(gc, "maxCapsTxt")).text);
            ((Slider)Host.Get(gc, "capsSlider")).value = 2;
            Assert.Equal("1", ((Text)Host.Get(gc, "rocksTxt")).text);
            gc.ApplyAmount();
            Assert.Equal(new[] { "rock", "2", "C_R_2" }, new[] { gc.cells[3, 3].bgImage.sprite.name, gc.cells[3, 3].letterText.text, gc.cells[3, 3].letterId });
            Assert.Equal(1, gc.rocks);

            // The C_P_1 chip onto the cap C_R_4 at [2, 2]: this kind beats rock, so the cell is
            // freed instead of refused, and the maximum shown is now 2.
            Drag(caps[2], rock);
            Assert.Equal("2", ((Text)Host.Get(gc, "maxCapsTxt")).text);
            gc.ApplyAmount();
            host.Frames(2);
            // Freeing goes through a single FreeCap request carrying the cap's id, its position,
            // capT 3 and cost 1.
            JObject sent = host.Sent("FreeCap").Single();
            Assert.Equal("g1", (string)sent["_id"]);
            Assert.True(JToken.DeepEquals(JObject.Parse("{letter:'C_R_4',position:{x:2,y:2},capT:3,cost:1}"), sent["scriptData"]), sent.ToString());
            // The cell takes Lx3 from the FreeCap answer and becomes a new, empty cell.
            Assert.Equal(new[] { "Lx3", "" }, new[] { rock.bgImage.sprite.name, rock.letterId });
            Assert.True(rock.newLetter);
            Assert.Equal(1, gc.paper);
            Assert.Equal("The cell is unblocked!", view.currentState.text);
            Host.NoExceptions();
        }

        [Fact]
        public void PassCapitulateAndLeavingAskFirstThenCallTheServerAndTheSevenBySevenTimerLosesAtZero()
        {
            host.Start();
            Open(Game());
            // Pass, Capitulate and the timeout each return to the menu, so each section opens the
            // game again, which rebuilds the scene.
            view.Pass();
            Confirm("Skip your move? If both players skip in a row, the game ends.");
            Assert.True(InMenu());
            Assert.Equal("g1", (string)host.Sent("Pass_move").Single()["challengeId"]);

            Open(Game());
            view.Capitulate();
            Confirm("Do you really want to give up? You will lose this game.");
            Assert.True(InMenu());
            Assert.Equal("g1", (string)host.Sent("Capitulate").Single()["challengeId"]);

            // In the preSet state, giving up cancels the invitation and sends RemoveChallenge
            // instead of Capitulate.
            Open(Game("g8", state: "preSet"));
            view.Capitulate();
            Confirm("Cancel the invitation?");
            Assert.True(InMenu());
            Assert.Equal("g8", (string)host.Sent("RemoveChallenge").Single()["challengeId"]);

            // Opening this 7 by 7 board, with CAT on row 3, sends On7x7ChallengeOpen, keyed
            // ChallengeId with a capital C, and shows the turn timer.
            Open(Game("g7", 7, marks: "3,2:C 3,3:A 3,4:T"));
            Assert.Equal("g7", (string)host.Sent(Constants.On7x7ChallengeOpen).Single()["ChallengeId"]);
            Assert.True(view.turnTimer.gameObject.activeSelf);
            Assert.Equal("00:03", view.turnTimer.text);
            // The clock counts down while frames run, at most 40 per wait. At 00:01 no loss has
            // been sent; once time runs out, the loss is sent once and the game returns to the
            // menu.
            host.Until(() => view.turnTimer.text == "00:01", 40);
            Assert.Empty(host.Sent("OnLoseByTimeLimit"));
            host.Until(InMenu, 40);
            Assert.Equal("g7", (string)host.Sent("OnLoseByTimeLimit").Single()["ChallengeId"]);
            Host.NoExceptions();
        }

        [Fact]
        public void DictionaryHelpListsWordsStartingWithTheLettersAndCountsTries()
        {
            // An empty vg has no voc good, so dictionary help is limited by dictTries, set to 1
            // below.
            host.Script(".AccountDetailsRequest")["vg"] = new JObject();
            host.Start();
            JObject game = Game();
            game["challenger"]["dictTries"] = 1;
            Open(game);
            Assert.Equal("1", view.triesLeftTxt.text);

            // The letters are given in lower case and matched as an upper-case prefix. The one try
            // is spent, the search panel closes, the help button turns off, and dictUsed is sent
            // with the game id.
            view.ShowWords("cat");
            host.Frames(2);
            string[] found = view.vocabularyParent.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
            Assert.Contains("CATS", found);
            Assert.All(found, w => Assert.StartsWith("CAT", w));
            Assert.False(view.Search.activeSelf);
            Assert.Equal("0", view.triesLeftTxt.text);
            Assert.False(view.helpDictionaryBTN.interactable);
            Assert.Equal("g1", (string)host.Sent("dictUsed").Single()["id"]);

            // With no tries left, nothing is listed.
            view.ShowWords("zoo");
            host.Frames(2);
            Assert.Empty(view.vocabularyParent.GetComponentsInChildren<Text>());
            // Once the voc good is present, tries show as ∞, the search works again, and no
            // further dictUsed is sent.
            UserManager.myInfo.virtualGoods["voc"] = 1765604800000;
            view.ShowWords("zoo");
            host.Frames(2);
            Assert.Equal("∞", view.triesLeftTxt.text);
            Assert.Contains("ZOO", view.vocabularyParent.GetComponentsInChildren<Text>().Select(t => t.text));
            Assert.Single(host.Sent("dictUsed"));
            Host.NoExceptions();
        }

        [Fact]
        public void GameOverShowsBothPlayersCoinsPowerCapsReasonAndMedals()
        {
            // The GameOver prefab is built by hand and registered under its resource name so
            // GameOver.Show can bring it up.
            GameObject p = Engine.Prefab("GameOver");
            GameOver over = p.AddComponent<GameOver>();
            // These private fields are set here; Fill adds the remaining texts and objects.
            Host.Set(over, "myUser", new UserFrame { username = Host.Add<Text>(p.transform, "Me") });
            Host.Set(over, "oponent", new UserFrame { username = Host.Add<Text>(p.transform, "Other") });
            Host.Set(over, "winGos", new List<GameObject> { Host.Child(p.transform, "Won") });
            Host.Set(over, "looseGos", new List<GameObject> { Host.Child(p.transform, "Lost") });
            Fill(over);
            Resources.Register("GameOver", over);
            host.Start();
            PlayerDetails alice = new PlayerDetails { _id = "p1", displayName = "Alice", score = 250, power = 12, capsUsed = 3, medals = new Medals { w10 = 1, GoodMove = 2 } };
            PlayerDetails bob = new PlayerDetails { _id = "p2", displayName = "Bob", score = 180, medals = new Medals() };

            // p1 wins a game that ended with both players passing; p1 is the challenger here and
            // fills myUser.
            GameOver.Show(new gameInstance { _id = "g9", winner = "p1", reason = "lostPoints_Pass", challenger = alice, oponent = bob });
            // The asserts keep reading this instance after later Show calls, so each call refills
            // the same object.
            GameOver shown = Object.FindObjectOfType<GameOver>();
            Assert.Equal(new[] { "Alice", "Bob", "+20", "+25", "12", "3", "Both players passed" }, new[] { ((UserFrame)Host.Get(shown, "myUser")).username.text,
                ((UserFrame)Host.Get(shown, "oponent")).username.text, shown.coinsGet.text, shown.powerGet.text, shown.convertedPower.text, shown.capsUsed.text, shown.reason.text });
            Assert.Equal("Both players skipped a move in a row; the player with more points wins.", shown.reasonExpl.text);
            Assert.True(shown.transform.Find("Won").gameObject.activeSelf);
            Assert.False(shown.transform.Find("Lost").gameObject.activeSelf);
            // GoodMove shows its count 2 with its parent active; titan, not set in these medals,
            // has its parent hidden.
            Assert.Equal("2", shown.GoodMove.text);
            Assert.True(shown.GoodMove.transform.parent.gameObject.activeSelf);
            Assert.False(shown.titan.transform.parent.gameObject.activeSelf);

            // The same players in swapped slots: myUser still shows p1's name, so that frame
            // follows the player, not the challenger slot. A loss pays 0 coins and shows Lost.
            GameOver.Show(new gameInstance { _id = "g10", winner = "p2", reason = "lostTimeLimit", challenger = bob, oponent = alice });
            Assert.Equal(new[] { "Alice", "0", "Time is up" }, new[] { ((UserFrame)Host.Get(shown, "myUser")).username.text, shown.coinsGet.text, shown.reason.text });
            Assert.True(shown.transform.Find("Lost").gameObject.activeSelf);

            GameOver.Show(SessionsController.Instance.sessions.Single(g => g._id == "g5")); // as the server listed it: no medals
            Assert.Equal(new[] { "Alice", "Bob", "+30", "+30", "0" }, new[] { ((UserFrame)Host.Get(shown, "myUser")).username.text,
                ((UserFrame)Host.Get(shown, "oponent")).username.text, shown.coinsGet.text, shown.powerGet.text, shown.GoodMove.text });
            Assert.True(shown.transform.Find("Won").gameObject.activeSelf);
            Host.NoExceptions();
        }

        [Fact]
        public void ScoreAddsLetterValuesBonusCellsStarsAndTheWordsLettersAndLongestWordBonuses()
        {
            host.Start();
            Open(Game());
            // S on the b15 cell, A on b25 and S on b50: three letters, each on a star bonus cell.
            Put(5, 8, "S");
            Put(4, 7, "A");
            Put(6, 5, "S");
            gc.Submitting();
            Assert.Equal("CARTS: 7 points", Path(5, 4, 5, 5, 5, 6, 5, 7, 5, 8));
            Assert.Equal("Words: 1  Score: 37  Letter bonus: 10", Submit()); // 7 + star 15 + 3 letters 10 + longest (5) 5
            Path(4, 7, 5, 7);
            Assert.Equal("Words: 2  Score: 69  Letter bonus: 10", Submit()); // + AT 2 + star 25 + 2 words 5
            // The word-count bonus is replaced, not added to: 69 - 5 + 2 + 50 + 10 = 126.
            Path(5, 5, 6, 5);
            Assert.Equal("Words: 3  Score: 126  Letter bonus: 10", Submit()); // + AS 2 + star 50 + 3 words 10

            view.ShowWords();
            WordFromList[] listed = view.wordsParent.GetComponentsInChildren<WordFromList>();
            Assert.Equal(new[] { "CARTS", "7", "AT", "2", "AS", "2" }, listed.SelectMany(w => new[] { w.wordStringTxt.text, w.wordValueTxt.text }));
            // Removing AS, the third row, takes off its value and star and brings back the
            // two-word bonus, returning the score to 69.
            listed[2].btn.onClick.Invoke();
            Assert.Equal("Words: 2  Score: 69  Letter bonus: 10", view.currentState.text);

            gc.Submitting();
            // Word mode is turned off, then every placed letter is taken back, which also clears
            // the marked words, since the next count starts again at 1.
            gc.RemoveLetters();
            // S on Wx3, C on Lx3 and T on Wx2.
            Put(5, 3, "S");
            Put(4, 6, "C");
            Put(4, 5, "T");
            gc.Submitting();
            Assert.Equal("SCAR: 18 points", Path(5, 3, 5, 4, 5, 5, 5, 6)); // Wx3
            // 28 = SCAR's 18 + the three-letter bonus 10, with nothing else added.
            Assert.Equal("Words: 1  Score: 28  Letter bonus: 10", Submit());
            // SCAR's 18 is 6 tripled, so with S at 1 and C at 3, A and R add 2; ARC is then 2 +
            // C's 3 tripled by Lx3, which gives 11.
            Assert.Equal("ARC: 11 points", Path(5, 5, 5, 6, 4, 6)); // Lx3
            // 44 = 28 + ARC's 11 + the two-word bonus 5.
            Assert.Equal("Words: 2  Score: 44  Letter bonus: 10", Submit());
            // C, A and T, with T on Wx2: 10 is the letters' sum doubled.
            Assert.Equal("CAT: 10 points", Path(5, 4, 5, 5, 4, 5)); // Wx2
            Host.NoExceptions();
        }

        [Fact]
        public void LettersArePlacedByDragOrClickUpToLettersPerMoveWithinLimitsAndCanBeTakenBack()
        {
            host.Start();
            JObject game = Game();
            // S may be used twice in this game and the challenger has used it once, so one S is
            // left.
            game["letterLimitsData"] = JObject.Parse("{lettersLimit:[{letter:'S',limit:2}]}");
            game["challenger"]["lettersUsed"] = JArray.Parse("[{letter:'S',count:1}]");
            Open(game);
            // The button runs CheckLetterLimits, which marks letters still allowed with the active
            // sprite.
            gc.dicionaryBTN.onClick.Invoke();
            Assert.Equal("active", Letter("S").bgImage.sprite.name);

            Drag(Letter("S"), gc.cells[5, 8]);
            Assert.Equal("S", gc.cells[5, 8].letterId);
            // After the drag, 1 used + 1 placed = 2 reaches the limit, so S turns inactive and
            // stops taking raycasts.
            gc.dicionaryBTN.onClick.Invoke();
            Assert.Equal("inactive", Letter("S").bgImage.sprite.name);
            Assert.False(Letter("S").bgImage.raycastTarget);

            Put(6, 6, "E");
            Put(6, 5, "P");
            // S, E and P already make three letters this move. The O is refused both by a click on
            // [3, 3] and by a drag onto [3, 4], and the count stays 3.
            Put(3, 3, "O");
            Drag(Letter("O"), gc.cells[3, 4]);
            Assert.Equal(3, gc.LettersAmount);
            Assert.Equal(new[] { "", "" }, new[] { gc.cells[3, 3].letterId, gc.cells[3, 4].letterId });

            gc.Submitting();
            Path(5, 4, 5, 5, 5, 6, 5, 7, 5, 8);
            Assert.StartsWith("Words: 1 ", Submit());
            // Word mode is turned off, then dragging the S to no cell takes it back. The count
            // drops to 2, [5, 8] shows b15 again, and CARTS, which used that S, is dropped along
            // with its score.
            gc.Submitting();
            Drag(gc.cells[5, 8], null);
            Assert.Equal(2, gc.LettersAmount);
            Assert.Equal(new[] { "", "b15" }, new[] { gc.cells[5, 8].letterId, gc.cells[5, 8].bgImage.sprite.name });
            Assert.Empty(gc.wordsSubmitted);
            Assert.Equal("Words: 0  Score: 0  Letter bonus: 0", view.currentState.text);

            // RemoveLetters takes back the rest and turns off the remove-all button.
            gc.RemoveLetters();
            Assert.Equal(0, gc.LettersAmount);
            Assert.Equal(new[] { "", "" }, new[] { gc.cells[6, 6].letterId, gc.cells[6, 5].letterId });
            Assert.False(view.removeAllLetters.interactable);
            Host.NoExceptions();
        }

        [Fact]
        public void UnknownRepeatedAndTooManyWordsWrongCapsAndAFailedSendAreRefused()
        {
            // Every turn request fails, for the retry checks at the end.
            host.Answers["turn"] = JObject.Parse("{error:{turn:'failed'}}");
            host.Start();
            Open(Game());
            Put(6, 5, "P");
            Put(6, 6, "E");
            gc.Submitting();
            // PE is refused by the dictionary, CART is already on the board, and CAP on [5, 4],
            // [5, 5], [6, 5] is accepted once and refused when repeated.
            Path(6, 5, 6, 6);
            Assert.Equal("The word is not in the dictionary.", Submit());
            Path(5, 4, 5, 5, 5, 6, 5, 7);
            Assert.Equal("This word is already marked.", Submit());
            Path(5, 4, 5, 5, 6, 5);
            Assert.StartsWith("Words: 1 ", Submit());
            Path(5, 4, 5, 5, 6, 5);
            Assert.Equal("This word is already marked.", Submit());
            // Six more words from C, A, R, T, P and E (APE, ARE, CARE, RAP, PAR, PER) bring the
            // count to the cap of 7.
            foreach (int[] word in new[] { new[] { 5, 5, 6, 5, 6, 6 }, new[] { 5, 5, 5, 6, 6, 6 }, new[] { 5, 4, 5, 5, 5, 6, 6, 6 }, new[] { 5, 6, 5, 5, 6, 5 }, new[] { 6, 5, 5, 5, 5, 6 }, new[] { 6, 5, 6, 6, 5, 6 } })
            {
                Path(word);
                Submit();
            }
            Assert.Equal(7, gc.wordsSubmitted.Count);
            // The seventh word ends word mode by itself.
            Assert.False(gc.submitting);
            gc.Submitting();
            Assert.Equal("You can mark at most 7 words per move.", view.currentState.text);
            gc.submitting = true; // the word mode left on
            Path(5, 4, 5, 5, 6, 5);
            // SubmitWord refuses on its own too, with the same message.
            gc.SubmitWord();
            Assert.Equal("You can mark at most 7 words per move.", view.currentState.text);
            gc.Submitting();

            // The C_R_1 chip on the cap C_P_1 at [2, 4] is the wrong kind: the alert asks for the
            // chip that beats it, and the cap stays.
            Drag(caps[0], gc.cells[2, 4]);
            Confirm("Wrong chip: pick the one that beats this cap.");
            Assert.Equal("C_P_1", gc.cells[2, 4].letterId);

            // The first send fails and offers a retry. Confirming sends again, which fails again,
            // and declining the second retry leaves for the menu after two turn requests.
            gc.DoTurn();
            Confirm("Send your move?");
            Confirm("Your move was not sent. Try again?");
            Confirm("Send your move?");
            Assert.Equal("Your move was not sent. Try again?", Host.AlertText());
            Host.ShownAlert().Close();
            host.Frames(2);
            Assert.Equal(2, host.Sent("turn").Count);
            Assert.True(InMenu());
            Host.NoExceptions();
        }
    }
}
