/*
 * Exercises the menu-side UI through a headless Unity host. Each test builds only the objects it
 * needs, fills their fields through Host, advances frames, and checks what the scene holds. The
 * areas covered are the bottom bar and its modules, Escape handling and the dialog stack, the
 * tutorial, queued alerts, FAQ toggling, and the loading and splash screens. It also covers tips,
 * sounds, tabs and small widgets. Helper methods register prefabs with Resources before the code
 * under test loads them by path, so the order in each test is: register, build, then act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Galranix.Tests
{
    /// <summary>Jobs 25, 26, 27 (bottom menu and back button, tutorial, alerts and small views) and the loading and splash screens.</summary>
    public class MenuTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own Host and
        /// starts from a fresh one.
        /// </summary>
        readonly Host host = new Host();
        /// <summary>
        /// Bottom assigns this object and hands it to the controller as its only scene object, so
        /// tests can check it going inactive and coming back.
        /// </summary>
        GameObject sessions; // a scene object that modules hide

        /// <summary>
        /// This is the expected quit question. The alerts test shows that the key Menu/ConfirmQuit
        /// resolves to the same text.
        /// </summary>
        const string Quit = "Do you really want to leave?";

        // The bottom bar as the menu and game scenes hold it.
        BottomController Bottom()
        {
            // The object stays inactive while its fields are filled, because Unity defers Awake
            // and OnEnable of components on an inactive object until activation.
            GameObject go = new GameObject("Bottom");
            go.SetActive(false);
            go.AddComponent<Animator>();
            BottomController bottom = go.AddComponent<BottomController>();
            sessions = new GameObject("Sessions");
            Host.Set(bottom, "mainModuleParent", Host.Child(go.transform, "Main").transform);
            Host.Set(bottom, "bottomExtraParent", Host.Child(go.transform, "Extra").transform);
            // The controller gets a one-element list, so sessions is the only object a module can
            // hide.
            Host.Set(bottom, "sceneGos", new List<GameObject> { sessions });
            Host.Set(bottom, "blinkNewMessage", Host.Child(go.transform, "Blink"));
            Host.Set(bottom, "mainMenuButtonBlinkNewMessage", Host.Child(go.transform, "MenuBlink"));
            // Activation runs Awake and OnEnable with the fields set, and the extra frame lets
            // Start run before the test acts.
            go.SetActive(true);
            host.Frames(1);
            return bottom;
        }

        /// <summary>
        /// Builds the profile view inactive for the same reason. Tests expect it to push
        /// Dialog_Profile as soon as it is activated and to be destroyed when another module opens
        /// or Escape closes it.
        /// </summary>
        static UserProfile_view Profile()
        {
            GameObject go = new GameObject("uProfile");
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            go.AddComponent<Animator>();
            UserProfile_view profile = go.AddComponent<UserProfile_view>();
            profile.profileWindow = Host.Child(go.transform, "Window");
            go.SetActive(true);
            return profile;
        }

        /// <summary>
        /// Registers a tutorial step under TutorialSteps/index. Its key is the action name that
        /// Tutorial.ActionTutorial must receive. onAction is wired to NextStep, which advances the
        /// tutorial. The optional onStart factory receives the stage, so the listener can call its
        /// methods, such as SetupFakeGame or SetLetter.
        /// </summary>
        static void Step(int index, string key, Func<TutorialStage, UnityAction> onStart = null)
        {
            TutorialStage stage = Engine.Prefab("Step" + index).AddComponent<TutorialStage>();
            stage.key = key;
            Engine.AddPersistentListener(stage.onAction, stage.NextStep);
            if (onStart != null) Engine.AddPersistentListener(stage.onStart, onStart(stage));
            Resources.Register("TutorialSteps/" + index, stage);
        }

        /// <summary>
        /// Presses Escape, then gives the handlers one frame to react.
        /// </summary>
        void Escape()
        {
            Engine.PressKey(KeyCode.Escape);
            host.Frames(1);
        }

        static Sprite AlertTop() => ((Image)Host.Get(Host.ShownAlert(), "top")).sprite;
        /// <summary>
        /// Returns the position of the shown alert's top sprite in its colour list. IndexOf gives
        /// -1 if that sprite is not in the list.
        /// </summary>
        static int AlertColour() => ((List<Sprite>)Host.Get(Host.ShownAlert(), "topColrs")).IndexOf(AlertTop());
        static bool DeclineShown() => ((Button)Host.Get(Host.ShownAlert(), "declineBTN")).gameObject.activeSelf;
        static void Press(string button) => ((Button)Host.Get(Host.ShownAlert(), button)).onClick.Invoke();

        // The Services prefab: the settings with their switches, and the tab buttons OpenModule presses.
        static void Services()
        {
            // Every public GameObject field of BottomSettings gets a child object named after the
            // field, so the settings can find their switches.
            BottomSettings services = Engine.Prefab("Services").AddComponent<BottomSettings>();
            foreach (var field in typeof(BottomSettings).GetFields().Where(f => f.FieldType == typeof(GameObject)))
                field.SetValue(services, Host.Child(services.transform, field.Name));
            Transform buttons = Host.Child(Host.Child(services.transform, "Panel Tabs").transform, "Panel Tab Buttons").transform;
            GameObject settings = Host.Child(services.transform, "Settings"), manual = Host.Child(services.transform, "Manual");
            // Both panels start hidden. Only the tab button listeners below turn them on, so a
            // visible panel shows which tab OpenModule pressed.
            settings.SetActive(false);
            manual.SetActive(false);
            Engine.AddPersistentListener(Host.Add<Button>(buttons, "Button Settings Tab").onClick, () => settings.SetActive(true));
            Engine.AddPersistentListener(Host.Add<Button>(buttons, "Button Manual Tab").onClick, () => manual.SetActive(true));
            Resources.Register("BottomModules/Services", services);
        }

        [Fact]
        public void BottomMenuOpensAndClosesModulesAndEscapeAsksToQuit()
        {
            host.Start();
            Host.AlertPrefab();
            BottomController bottom = Bottom();
            BottomFriedsList friends = Engine.Prefab("ShortLists").AddComponent<BottomFriedsList>();
            friends.bottompart = Host.Child(friends.transform, "Search").transform;
            Host.Set(friends, "listParent", Host.Child(friends.transform, "List").transform);
            Resources.Register("BottomModules/ShortLists", friends);
            // This clears the id list that the sessions tests fill with friend ids, so the module
            // under test starts without entries from earlier state.
            UserManager.Instance.extra.white.Clear();
            Services();

            // Opening a module clones its prefab under the main parent and moves the module's
            // bottompart, here the Search child, under the extra parent. It also hides the scene
            // objects and plays MenuClose.
            bottom.OpenModule("ShortLists");
            Transform main = (Transform)Host.Get(bottom, "mainModuleParent"), extra = (Transform)Host.Get(bottom, "bottomExtraParent");
            Assert.Equal("ShortLists(Clone)", main.GetChild(0).name);
            Assert.Equal("Search", extra.GetChild(0).name);
            Assert.False(sessions.activeSelf);
            Assert.True(bottom.menuAnimation.GetCurrentAnimatorStateInfo(0).IsName("MenuClose"));

            // The Services clone takes the place of ShortLists, and only Dialog_Services remains
            // on the stack.
            bottom.OpenModule("Services"); // one module replaces another
            host.Frames(1);
            Assert.Equal(new[] { Constants.Dialog_Services }, GLOBAL.Instance.dialogsStack);
            // One Escape closes the module. Both parents end up empty and the scene object is
            // shown again.
            Escape();
            host.Frames(1);
            Assert.True(sessions.activeSelf);
            Assert.Equal(0, main.childCount + extra.childCount);

            // Real time must pass before Escape asks to quit: the escape test shows that an Escape
            // right after a dialog left the stack raises no alert.
            Thread.Sleep(150);
            Escape();
            Assert.Equal(Quit, Host.AlertText());
            // Confirming the quit question sets Engine.QuitRequested.
            Press("confirmBTN");
            Assert.True(Engine.QuitRequested);
            Host.NoExceptions();
        }

        [Fact]
        public void OpeningAModuleClosesTheProfileAndServicesOpenOnTheirTab()
        {
            host.Global();
            BottomController bottom = Bottom();
            UserProfile_view profile = Profile();
            Services();

            // A module name of Services plus a tab name opens Services and presses that tab's
            // button. Opening any module destroys the open profile, and a destroyed Unity object
            // compares equal to null.
            bottom.OpenModule("ServicesSettings");
            host.Frames(6);
            Assert.True(profile == null);
            Transform shown = bottom.CurrentModule.transform;
            Assert.True(shown.Find("Settings").gameObject.activeSelf);
            Assert.False(shown.Find("Manual").gameObject.activeSelf);

            // Reopening with another tab still leaves a single clone, now showing Manual only.
            bottom.OpenModule("ServicesManual");
            host.Frames(1);
            Transform main = (Transform)Host.Get(bottom, "mainModuleParent");
            Assert.Equal(1, main.childCount);
            Assert.True(main.GetChild(0).Find("Manual").gameObject.activeSelf);
            Assert.False(main.GetChild(0).Find("Settings").gameObject.activeSelf);
            Assert.False(sessions.activeSelf);
            Host.NoExceptions();
        }

        [Fact]
        public void EscapeClosesTheDialogOnTopOfTheStackBeforeAskingToQuit()
        {
            host.Global();
            Host.AlertPrefab();
            Bottom();
            NewGameWindow newGame = Host.Add<NewGameWindow>(host.Canvas.transform, "NewGame");
            UserProfile_view profile = Profile();
            // Each window pushes its dialog as it becomes active, so the profile opened last sits
            // on top.
            Assert.Equal(new[] { Constants.Dialog_NewGame, Constants.Dialog_Profile }, GLOBAL.Instance.dialogsStack);

            // Escape closes only the top dialog. NewGame survives, and no quit alert appears while
            // a dialog was closed.
            Escape();
            host.Frames(6);
            Assert.True(profile == null);
            Assert.True(newGame != null);
            Assert.Equal(new[] { Constants.Dialog_NewGame }, GLOBAL.Instance.dialogsStack);
            Assert.Null(Host.AlertText());

            // The second Escape closes NewGame. The one right after it is swallowed, so no alert
            // appears until the pause has passed.
            Escape();
            Assert.True(newGame == null);
            Escape(); // right after a dialog left the stack
            Assert.Null(Host.AlertText());
            Thread.Sleep(150);
            Escape();
            Assert.Equal(Quit, Host.AlertText());
            Host.NoExceptions();
        }

        [Fact]
        public void EscapeAsksBeforeLeavingTheTutorialOrAGame()
        {
            host.Global();
            Host.AlertPrefab();
            // Every scene load gets a Canvas, so screens built after a load have a parent. The
            // userId is set to "me" to match nextPlayer in the games below.
            Engine.OnSceneLoad = scene => new GameObject("Canvas").AddComponent<Canvas>();
            UserManager.myInfo.userId = "me";
            Step(0, "Registered");
            Step(1, "onGameScene");
            Bottom();

            // With only two tutorial steps registered and no stored progress, the player counts as
            // being in the tutorial, so Escape offers to skip it.
            Escape(); // a new player is in the tutorial
            Assert.Equal("Skip the tutorial?", Host.AlertText());
            Press("confirmBTN");
            host.Frames(1);
            Assert.Equal(Constants.MenuScene, SceneManager.GetActiveScene().name);
            // Destroying the instance and waiting a frame brings up a new Tutorial.Instance. It
            // still reports finished and builds no stage, so skipping was stored and not only held
            // in memory.
            Assert.True(Tutorial.Instance.TutorialFinished);
            UnityEngine.Object.Destroy(Tutorial.Instance.gameObject);
            host.Frames(1);
            Assert.True(Tutorial.Instance.TutorialFinished); // remembered on the next start
            Assert.Null(Tutorial.Instance.GetComponentInChildren<TutorialStage>());

            GLOBAL.LoadLevel(Constants.GameScene);
            host.Frames(1);
            Bottom();
            // This is a running game where it is my move. Escape asks the quit question, and
            // declining keeps the game open.
            gameInstance game = SessionsController.Instance.currentGame = new gameInstance { nextPlayer = "me", gameState = GameState.RUNNING };
            Escape();
            Assert.Equal(Quit, Host.AlertText());
            Press("declineBTN");
            // A game still in preSet asks to cancel the invitation instead, and declining keeps
            // the game scene.
            game.gameState = GameState.preSet;
            Escape();
            Assert.Equal("Cancel the invitation?", Host.AlertText());
            Press("declineBTN");
            Assert.Equal(Constants.GameScene, SceneManager.GetActiveScene().name);

            // When it is the opponent's move in a running game, Escape leaves for the menu at
            // once, with no alert.
            game.gameState = GameState.RUNNING;
            game.nextPlayer = "other";
            Escape();
            Assert.Equal(Constants.MenuScene, SceneManager.GetActiveScene().name);
            Host.NoExceptions();
        }

        [Theory]
        [InlineData("en-US", "en", "HEART", "PLATE", "W_5_2")]
        [InlineData("ru-RU", "ru", "БЛУЗА", "ШТУКА", "А_6_4")]
        public void TutorialPlaysItsStepsInOrderOnTheFakeGameAndReportsStartAndEnd(string ui, string lang, string horizontal, string vertical, string firstDrop)
        {
            Step(0, "Registered");
            // Step 1 builds the fake game when it starts. Step 2 has no key until its start
            // listener calls SetLetter(0), and the firstDrop assertion shows that this sets the
            // key the step waits for.
            Step(1, "onGameScene", s => s.SetupFakeGame);
            Step(2, null, s => () => s.SetLetter(0));
            host.Start();
            // A stored step of 3 means the tutorial was finished, yet StartTutorial still replays
            // it. The same value is expected to be back when the replay ends.
            PlayerPrefs.SetInt("tutorStep", 3); // finished once, replayed from the settings
            UserManager.ChangeUILanguage(ui);
            Assert.True(Tutorial.Instance.TutorialFinished);
            Func<string> step = () => Tutorial.Instance.GetComponentInChildren<TutorialStage>().key;

            Tutorial.StartTutorial();
            host.Until(() => !GLOBAL.Loading);
            host.Frames(1);
            Assert.Equal(Constants.MenuScene, SceneManager.GetActiveScene().name);
            // An action that does not match the current step's key leaves the step where it is.
            Assert.Equal("Registered", step());
            Tutorial.ActionTutorial("newGameWindow");
            host.Frames(1);
            Assert.Equal("Registered", step());

            // Finishing Registered moves to the game scene with the fake game. Row 5, columns 3 to
            // 7, holds the horizontal word, and column 5, rows 3 to 7, holds the vertical word,
            // crossing at cell [5,5].
            Tutorial.ActionTutorial("Registered");
            host.Frames(1);
            Assert.Equal(Constants.GameScene, SceneManager.GetActiveScene().name);
            gameInstance game = SessionsController.Instance.currentGame;
            string[,] board = game.gameData.Cells;
            Assert.Equal(("Tutorial", lang, "Tutorial"), (game._id, game.lang, game.oponent.icon));
            Assert.True(game.MyMove);
            Assert.Equal(horizontal, string.Concat(Enumerable.Range(3, 5).Select(c => board[5, c])));
            Assert.Equal(vertical, string.Concat(Enumerable.Range(3, 5).Select(r => board[r, 5])));

            // The onGameScene step's start listener sets the next key to the drop position.
            // Sending that key ends the tutorial, stores step 3, returns to the menu and leaves
            // exactly TutorialStarted then TutorialFinished among the tutorial analytics.
            Tutorial.ActionTutorial("onGameScene"); // as the game screen says when it starts
            host.Frames(1);
            Assert.Equal(firstDrop, step()); // drop the first letter at its row and column
            Tutorial.ActionTutorial(firstDrop);
            host.Frames(1);
            Assert.True(Tutorial.Instance.TutorialFinished);
            Assert.Equal(3, PlayerPrefs.GetInt("tutorStep"));
            Assert.Equal(Constants.MenuScene, SceneManager.GetActiveScene().name);
            Assert.Equal(new[] { "TutorialStarted", "TutorialFinished" }, Analytics.SentEvents.Select(e => e.name).Where(e => e.StartsWith("Tutorial")));

            // The words its steps gather lie on the fake field with the letters placed, and the dictionary has them.
            LangTutorialConfig config = Tutorial.langConfig;
            // This places the config's letters on the same board. Every word must then read off
            // its listed cells, and each pair of consecutive cells must be side by side: row
            // difference plus column difference equal to 1.
            foreach (LetterMove move in config.letters) board[move.position.y, move.position.x] = move.letter;
            foreach (WordLetters word in config.firstSetOfWords)
            {
                Assert.Equal(word.wordString, string.Concat(word.word.Select(p => board[p.posY, p.posX])));
                Assert.All(word.word.Skip(1).Zip(word.word), p => Assert.Equal(1, Math.Abs(p.First.posX - p.Second.posX) + Math.Abs(p.First.posY - p.Second.posY)));
            }
            string[] words = config.firstSetOfWords.Select(w => w.wordString).Concat(new[] { config.horizontalWord, config.verticalWord }).ToArray();
            Dictionary<string, bool> found = new Dictionary<string, bool>();
            Assert.Contains(lang, GLOBAL.Instance.langsList); // its game's alphabet and bonuses
            DBManager.InitDB(lang);
            // CheckWord answers through a callback, so the test counts answers until every word
            // has one. The Sleep lets the look-up thread make progress between polls.
            foreach (string word in words) DBManager.CheckWord(word, (ok, w) => found[word] = ok);
            host.Until(() => { Thread.Sleep(10); return found.Count == words.Length; }); // the look-ups run on their own thread
            Assert.All(found.Values, ok => Assert.True(ok));
            Host.NoExceptions();
        }

        [Fact]
        public void AlertsQueueByPriorityAndFaqAnswersOpen()
        {
            host.Global();
            Host.AlertPrefab();
            Bottom();
            List<string> done = new List<string>();
            // The first alert is shown at once. The four that follow wait because an alert is
            // already up.
            Alert.ShowAlert("Menu/ConfirmQuit", true, AlertButton.TWO_BUTTONS, () => done.Add("yes"), () => done.Add("no"));
            Alert.ShowAlert("Low", false, 1);
            Alert.ShowAlert("Loud", false, 9);
            Alert.ShowAlert("Middle", false, AlertButton.YES_NO);
            Alert.ShowAlert("Low", false, 1);
            List<(string, int, bool)> shown = new List<(string, int, bool)>();
            // Declines the first alert and confirms each later one, recording text, colour index
            // and whether the decline button shows.
            while (Host.AlertText() != null)
            {
                shown.Add((Host.AlertText(), AlertColour(), DeclineShown()));
                Press(shown.Count == 1 ? "declineBTN" : "confirmBTN");
            }
            // Colour follows priority: 9 and two-button both give 3, YES_NO gives 2, and 1 gives
            // 1. The repeated Low text appears once, and only the two-button alert shows decline.
            Assert.Equal(new[] { (Quit, 3, true), ("Loud", 3, false), ("Middle", 2, false), ("Low", 1, false) }, shown); // waiting ones loudest first, each once
            // Only the decline callback of the first alert ran. Confirming the others called no
            // callback, since none was passed.
            Assert.Equal(new[] { "no" }, done);
            Assert.True(GLOBAL.Instance.IsNoDialogsInStack());
            Escape();
            // Once the queue is empty and no dialog is left, Escape asks to quit straight away.
            Assert.Equal(Quit, Host.AlertText());

            FAQManager faq = Host.Add<FAQManager>(host.Canvas.transform, "FAQ");
            FaqBtnsViewer question = Host.Add<FaqBtnsViewer>(faq.transform, "Q2");
            question.Name = 2;
            FaqBtnsViewer[] answers = new[] { 1, 2 }.Select(n =>
            {
                FaqBtnsViewer answer = Host.Add<FaqBtnsViewer>(faq.transform, "A" + n);
                answer.isAnswer = true;
                answer.Name = n;
                answer.gameObject.SetActive(false);
                return answer;
            }).ToArray();
            // A question opens the answer with the same Name and leaves other answers hidden. A
            // second call hides it again.
            question.OpenMyAnswer();
            Assert.Equal(new[] { false, true }, answers.Select(a => a.gameObject.activeSelf));
            question.OpenMyAnswer();
            Assert.Equal(new[] { false, false }, answers.Select(a => a.gameObject.activeSelf));
            Host.NoExceptions();
        }

        [Fact]
        public void LoadingViewShowsFivePercentStepsForAtLeastItsMinimumTime()
        {
            host.Global();
            GameObject go = new GameObject("Loading");
            go.SetActive(false);
            Loading_view view = go.AddComponent<Loading_view>();
            view.progressText = Host.Add<Text>(go.transform, "Progress");
            view.bar = Host.Add<Slider>(go.transform, "Bar");
            view.OtherGraphics = Host.Child(go.transform, "Menu");
            view.LoadingGO = Host.Child(go.transform, "Spinner");
            // Activation with nothing loading starts a load itself, so GLOBAL.Loading is already
            // true on the next line.
            go.SetActive(true); // nothing loading: the view starts it
            Assert.True(GLOBAL.Loading);
            List<float> bars = new List<float> { view.bar.value };
            // The bar value is recorded only when it changes, giving the distinct steps the view
            // passed through until loading ended.
            host.Until(() =>
            {
                if (bars.Last() != view.bar.value) bars.Add(view.bar.value);
                return !GLOBAL.Loading;
            });
            host.Frames(20);
            Assert.Equal(new[] { 0f, 0.3f, 0.65f, 1f }, bars.Select(b => (float)Math.Round(b, 3)));
            Assert.True(view.OtherGraphics.activeSelf);
            Assert.False(view.LoadingGO.activeSelf);

            // Even though loading ends at once, the spinner stays up for 14 frames and is gone by
            // frame 16.
            GLOBAL.Loading = true; // a short load still shows the loading screen for its minimum time
            GLOBAL.Loading = false;
            host.Frames(14);
            Assert.False(view.OtherGraphics.activeSelf);
            Assert.True(view.LoadingGO.activeSelf);
            host.Frames(2);
            Assert.True(view.OtherGraphics.activeSelf);
            Assert.False(view.LoadingGO.activeSelf);
            Host.NoExceptions();
        }

        [Fact]
        public void SplashShowsEachSplashForItsTimeThenTheMenu()
        {
            Resources.Register("Splashes/Logo", Engine.Prefab("Logo"));
            Resources.Register("Splashes/Studio", Engine.Prefab("Studio"));
            // The splash scene plays its list in order, loading each Path from Resources. The
            // third entry reuses Studio with a longer duration.
            SplashScene splash = new GameObject("Splash").AddComponent<SplashScene>();
            splash.splashes.Add(new SplashInstance { duration = 0.55f, Path = "Splashes/Logo" });
            splash.splashes.Add(new SplashInstance { duration = 0.25f, splashType = SplashType.video, Path = "Splashes/Studio" });
            splash.splashes.Add(new SplashInstance { duration = 1.05f, Path = "Splashes/Studio" });
            Func<string, bool> shown = name => GameObject.Find(name + "(Clone)") != null;

            // Logo shows at frame 5 and is gone by frame 6. Studio shows by frame 9, and the menu
            // scene loads on frame 20 but not frame 19.
            host.Frames(5);
            Assert.True(shown("Logo"));
            host.Frames(1);
            Assert.False(shown("Logo") || shown("Studio"));
            host.Frames(3);
            Assert.True(shown("Studio"));
            host.Frames(10);
            Assert.NotEqual(Constants.MenuScene, SceneManager.GetActiveScene().name);
            host.Frames(1);
            Assert.Equal(Constants.MenuScene, SceneManager.GetActiveScene().name);
            Host.NoExceptions();
        }

        [Fact]
        public void DescriptionTipsAndSoundsShowWhatTheirSettingsSay()
        {
            host.Global();
            Host.AlertPrefab();
            Description_popUp_View popup = Host.Add<Description_popUp_View>(null, "Medals");
            popup.Descriptions.Add(new DesParam { name = "invite", des = "Game/InviteCancel" });
            // The description at index 0 is shown as an alert with its des key localised.
            popup.ShowDescription(0);
            Assert.Equal("Cancel the invitation?", Host.AlertText());

            GameObject go = new GameObject("Tip");
            go.SetActive(false);
            FillTips tips = go.AddComponent<FillTips>();
            tips.hints = new List<string> { "Loading/Done", "Tutorial/Escape" };
            tips.description = Host.Add<Text>(go.transform, "Text");
            // Activation puts one of the hints, localised, into the text, so either hint text is
            // accepted.
            go.SetActive(true);
            Assert.Contains(tips.description.text, new[] { "Done!", "Skip the tutorial?" });

            GameObject button = new GameObject("Button");
            button.SetActive(false);
            playSound sound = button.AddComponent<playSound>();
            sound.clip = playSound.SoundsType.tabs;
            // Activation plays tabs because of playonAwake. The Play while muted records nothing,
            // so after unmuting only letter is added.
            sound.playonAwake = true;
            button.SetActive(true);
            SoundManager.MuteSound(true);
            sound.Play();
            SoundManager.MuteSound(false);
            sound.clip = playSound.SoundsType.letter;
            sound.Play();
            Assert.Equal(new[] { "tabs", "letter" }, SoundManager.instance.source.OneShots.Select(c => c.name));
            Host.NoExceptions();
        }

        [Fact]
        public void TabsSessionTabZipBarAndFrameTestFollowTheirState()
        {
            host.Global();
            GameObject root = new GameObject("Tabs");
            root.SetActive(false);
            TabManager tabs = root.AddComponent<TabManager>();
            tabs.tabs = Enumerable.Range(0, 2).Select(i => new Itab { btn = Host.Add<Button>(root.transform, "Tab" + i) }).ToList();
            List<int> chosen = new List<int>();
            tabs.currentTab = chosen.Add;
            // Activation reports tab 0, then SetTab reports 1. The button of the chosen tab is
            // made non-interactable and the other stays usable.
            root.SetActive(true);
            tabs.SetTab(1);
            Assert.Equal(new[] { 0, 1 }, chosen);
            Assert.Equal(new[] { true, false }, tabs.tabs.Select(t => t.btn.interactable));

            SessionTab tab = Host.Add<SessionTab>(null, "Invites");
            tab.tabName = "invites";
            tab.gameAmountTxt = Host.Add<Text>(tab.transform, "Count");
            tab.btn = Host.Add<Button>(tab.transform, "Button");
            tab.extraStuff = Host.Child(tab.transform, "Pointer");
            tab.animator = tab.gameObject.AddComponent<Animator>();
            // SetAmount writes the count behind a size tag, starts the blink and plays grp_indct.
            tab.SetAmount(2);
            Assert.Equal("<size=16> x </size>2", tab.gameAmountTxt.text);
            Assert.True(tab.animator.GetBool("NeedBlink"));
            Assert.Equal("grp_indct", SoundManager.instance.source.OneShots.Single().name);
            // Making it the active tab stops the blink, disables its button and shows its pointer.
            tab.SetActiveTab(SessionFilterType.incomeInvite);
            Assert.False(tab.animator.GetBool("NeedBlink") || tab.btn.interactable);
            Assert.True(tab.extraStuff.activeSelf);
            tab.SetActiveTab(SessionFilterType.myMove);
            // After switching to myMove, repeating the same amount restarts no blink, and the
            // tab's button is usable again with the pointer hidden.
            tab.SetAmount(2); // no more than before: no blink
            Assert.False(tab.animator.GetBool("NeedBlink") || tab.extraStuff.activeSelf);
            Assert.True(tab.btn.interactable);

            ZipBar zip = Host.Add<ZipBar>(null, "Zip");
            zip.doneTransform = Host.Add<RectTransform>(zip.transform, "Done");
            zip.leftTransform = Host.Add<RectTransform>(zip.transform, "Left");
            // Setting _value to 0.3 moves the left part's minimum anchor and the done part's
            // maximum anchor to x 0.3, with y at 0.5.
            zip._value = 0.3f;
            Assert.Equal((0.3f, 0.5f, 0.3f, 0.5f), (zip.leftTransform.anchorMin.x, zip.leftTransform.anchorMin.y, zip.doneTransform.anchorMax.x, zip.doneTransform.anchorMax.y));

            ProfileFrameTest frames = Host.Add<ProfileFrameTest>(null, "FrameTest");
            frames.Frames = Enumerable.Range(0, 2).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToList();
            frames.frameImages = new List<Image>();
            Image frame = Host.Add<Image>(null, "Frame");
            // The image is added hidden. Each Menu press moves it to the next frame: 0, then 1,
            // then hidden. Escape brings back frame 1.
            frames.AddImage(frame);
            Assert.False(frame.gameObject.activeSelf);
            List<int> seen = new List<int>();
            foreach (KeyCode key in new[] { KeyCode.Menu, KeyCode.Menu, KeyCode.Menu, KeyCode.Escape })
            {
                Engine.PressKey(key);
                host.Frames(1);
                seen.Add(frame.gameObject.activeSelf ? frames.Frames.IndexOf(frame.sprite) : -1);
            }
            Assert.Equal(new[] { 0, 1, -1, 1 }, seen);
            Host.NoExceptions();
        }
    }
}
