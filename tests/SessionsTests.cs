/*
 * Drives the sessions features against canned GameSparks answers keyed by request name. The
 * constructor stores answers for the challenge list, single challenges and creation before
 * starting the host. Screen then builds the sessions view, and tests switch tabs at a chosen
 * server time and read rows, timers, counts and buttons. Other helpers build the new-game window,
 * post GameSparks script messages, and read back what was sent per request key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Messaging;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using F = Galranix.SessionFilterType;

namespace Galranix.Tests
{
    /// <summary>Jobs 9, 10, 11, 28: find an opponent, the sessions list, answer and manage challenges, pushes.</summary>
    public class SessionsTests
    {
        /// <summary>
        /// This is the fixed server time in seconds. Every timer in G is relative to it.
        /// </summary>
        const long T = 1765000000;
        /// <summary>
        /// These are both the row fields holding the action buttons and the order Btns lists them
        /// in.
        /// </summary>
        static readonly string[] Buttons = { "accept", "decline", "cancel", "capitulate", "remove", "replay", "revenge", "remind" };
        readonly Host host = new Host();
        SessionSection_View view;

        /// <summary>
        /// The display name is chosen by the id's second character: "p3" gives '3' minus '1' = 2,
        /// which is Eve. Only p2 is offline.
        /// </summary>
        static JObject P(string id, int score) => JObject.FromObject(new { _id = id, displayName = "Alice Bob Eve Dan".Split()[id[1] - '1'], isOnline = id != "p2", score, medals = new { } });

        // A game of mine (I am p1); left: seconds on its timers, or since it ended.
        static JObject G(string id, string state, string ch, string op, string next, long left, int size = 11, int chS = 0, int opS = 0, string winner = "") =>
            JObject.FromObject(new { _id = id, state, challenger = P(ch, chS), oponent = P(op, opS), nextPlayer = next, fieldSize = size, lang = "en", inviteExpires = T + left,
                moveTimer = T + left, challExpires = T + left, CreationTime = T - 3600, turnLimit = 86400, endTime = T + left, winner });

        /// <summary>
        /// Ten games, from my side as p1. By state and next player, they cover: g1 my move; g2 and
        /// g10 the opponent's move; g3 and g4 invites to me; g5 my invite; g6 won and g7 lost; g8
        /// running with a timer 10 seconds past; g9 still preSet.
        /// </summary>
        static JArray Games()
        {
            JObject sevens = G("g10", "RUNNING", "p1", "p4", "p4", 90000, 7);
            // This expiry is in milliseconds: (T + 3700) × 1000. It lies 3700 seconds ahead, shown
            // as 1h 1m.
            sevens["challenger"]["challengeExpiresAfterOpen"] = (T + 3700) * 1000;
            return new JArray(G("g1", "RUNNING", "p1", "p2", "p1", 7500, 11, 120, 90), G("g2", "RUNNING", "p2", "p1", "p2", 86000),
                G("g3", "RECEIVED", "p3", "p1", "p1", 45), G("g4", "ISSUED", "p4", "p1", "p1", 3000), G("g5", "ISSUED", "p1", "p3", "p3", 125),
                G("g6", "COMPLETED", "p1", "p2", "p2", -100, 11, 300, 250, "p1"), G("g7", "COMPLETED", "p3", "p1", "p1", -50, 11, 280, 200, "p3"),
                G("g8", "RUNNING", "p1", "p2", "p1", -10), G("g9", "preSet", "p1", "p2", "p1", 600), sevens);
        }

        public SessionsTests()
        {
            // The answers are stored before host.Start, so the first challenge list request
            // already returns Games. A ChallengeData request for an unknown id gets a new 7x7
            // invite, g11.
            host.Answers["GetChallenges"] = new JObject { ["scriptData"] = new JObject { ["Time"] = T, ["result"] = Games() } };
            host.Answers["ChallengeData"] = (Func<JObject, object>)(r => new { scriptData = new { gameData =
                Games().FirstOrDefault(g => (string)g["_id"] == (string)r["challengeId"]) ?? G("g11", "ISSUED", "p1", "p3", "p3", 600, 7) } });
            host.Answers["CreateChallenge"] = new { scriptData = new { game = G("g11", "ISSUED", "p1", "p3", "p3", 600, 7) } };
            Host.AlertPrefab();
            host.Start();
            GameObject top = new GameObject("User");
            top.SetActive(false);
            // The view is created inactive and given its two status sprites, which Entries and the
            // row avatar check compare by reference.
            User_View.Instance = top.AddComponent<User_View>();
            (User_View.Instance.statusOnline, User_View.Instance.statusOffline) = (Resources.Load<Sprite>("online"), Resources.Load<Sprite>("offline"));
        }

        // Sessions screen: tabs in SessionFilterType order, game row prefab.
        void Screen()
        {
            GameObject prefab = Engine.Prefab("SessionGame");
            var row = prefab.AddComponent<SessionGame_View>();
            foreach (string f in new[] { "oponentName", "myScore", "oponentScore", "timerTXT", "langNameTXT", "started" })
                Host.Set(row, f, Host.Add<Text>(prefab.transform, f));
            Host.Set(row, "oponentAvatar", Host.Add<RawImage>(prefab.transform, "Avatar"));
            foreach (string f in new[] { "avatarBackground", "flag" }) Host.Set(row, f, Host.Add<Image>(prefab.transform, f));
            foreach (string b in Buttons) Host.Set(row, b, Host.Add<Button>(prefab.transform, b).gameObject);
            // Every button starts hidden, so Btns shows only those the row turns on for its game's
            // state.
            foreach (Button b in prefab.GetComponentsInChildren<Button>()) b.gameObject.SetActive(false);
            GameObject go = new GameObject("Sessions");
            go.SetActive(false);
            view = go.AddComponent<SessionSection_View>();
            (view.prefab, view.sessionsParent, view.tabDescription) = (row, Host.Add<RectTransform>(go.transform, "Games"), Host.Add<Text>(go.transform, "Description"));
            // One tab per enum value, added in enum order, so view.tabs[(int)state] finds a
            // state's tab.
            foreach (F state in Enum.GetValues(typeof(F)))
            {
                SessionTab tab = Host.Add<SessionTab>(go.transform, state.ToString());
                (tab.state, tab.tabName, tab.gameAmountTxt) = (state, "tab_" + state, Host.Add<Text>(tab.transform, "Amount"));
                (tab.btn, tab.animator) = (Host.Add<Button>(tab.transform, "Button"), Host.Add<Animator>(tab.transform, "Blink"));
                view.tabs.Add(tab);
            }
            go.SetActive(true);
            host.Frames(2);
        }

        // A tab's rows at server time "now" (no second ticks).
        List<SessionGame_View> Show(F tab, long now = T)
        {
            // Setting the time and zeroing the second timer before filtering fixes the time the
            // rows are built against.
            GLOBAL.CurrentTimeSeconds = now;
            Host.Set(GLOBAL.Instance, "secondTimer", 0f);
            view.SetFiltering(view.tabs[(int)tab]);
            host.Frames(1);
            return view.sessionsParent.GetComponentsInChildren<SessionGame_View>().ToList();
        }

        SessionGame_View Row(F tab, string id) => Show(tab).Single(r => r.game._id == id);

        List<string> Ids(string key) => host.Sent(key).Select(r => (string)r["challengeId"]).ToList();

        static string Btns(SessionGame_View r) => string.Join("+", Buttons.Where(b => ((GameObject)Host.Get(r, b)).activeSelf));

        static bool CanRemind(SessionGame_View r) => r.remind.GetComponent<Button>().interactable;

        static string Text(object o, string field) => ((Text)Host.Get(o, field)).text;

        /// <summary>
        /// Strips the size markup from the count text, so "&lt;size=16&gt; x &lt;/size&gt;2" reads
        /// "2".
        /// </summary>
        string Count(F tab) => view.tabs[(int)tab].gameAmountTxt.text.Replace("<size=16> x </size>", "");

        static void Confirm() => ((Button)Host.Get(Host.ShownAlert(), "confirmBTN")).onClick.Invoke();

        /// <summary>
        /// Posts a GameSparks ScriptMessage whose extCode picks the handler and whose data carries
        /// the game id.
        /// </summary>
        static void Message(string code, object data) =>
            GS.DeliverMessage(new JObject { ["@class"] = ".ScriptMessage", ["extCode"] = code, ["data"] = JObject.FromObject(data), ["messageId"] = "m1" }.ToString());

        static gameInstance Current => SessionsController.Instance.currentGame;

        bool InGame() => SceneManager.GetActiveScene().name == Constants.GameScene;

        NewGameWindow NewGame()
        {
            GameObject p = Engine.Prefab("NewGame");
            NewGameWindow w = p.AddComponent<NewGameWindow>();
            // Builds three search sliders, one per search value type, each with a maximum of 100,
            // and a percentage label.
            Host.Set(w, "searchTypeSliders", Enumerable.Range(0, 3).Select(i => new NewGameWindow.SearchSliderView
                { serchValueType = (NewGameWindow.SearchValueType)i, slider = Host.Add<Slider>(p.transform, "S" + i), percentValue = Host.Add<Text>(p.transform, "P" + i) }).ToArray());
            foreach (var s in (NewGameWindow.SearchSliderView[])Host.Get(w, "searchTypeSliders")) s.slider.maxValue = 100;
            Host.Set(w, "tabsGos", Enumerable.Range(0, 4).Select(i => Host.Add<Button>(p.transform, "Tab" + i)).ToList());
            w.tabsExtraGos = Enumerable.Range(0, 4).Select(i => Host.Child(p.transform, "TabExtra" + i)).ToList();
            w.tabsExtraGos.ForEach(g => g.SetActive(false));
            foreach (string f in new[] { "connectFB", "inviteFB" }) Host.Set(w, f, Host.Child(p.transform, f));
            Host.Set(w, "oponentsParent", Host.Child(p.transform, "Opponents").transform);
            (w.inputField, w.pointer, w.TextSearchingOponents) = (Host.Add<InputField>(p.transform, "Name"), Host.Add<RectTransform>(p.transform, "Pointer"), Host.Add<Text>(p.transform, "Status"));
            GameObject e = Engine.Prefab("LBEntry");
            LBEntry_View entry = e.AddComponent<LBEntry_View>();
            (entry.username, entry.playerLevel) = (Host.Add<Text>(e.transform, "Name"), Host.Add<Text>(e.transform, "Level"));
            (entry.avatar, entry.btn, entry.avatarBackgorund) = (Host.Add<RawImage>(e.transform, "Avatar"), Host.Add<Button>(e.transform, "Button"), Host.Add<Image>(e.transform, "Bg"));
            Host.Set(w, "LBprefab", entry);
            Resources.Register("NewGame", w);
            // Bob offline (3000 in his last five games), Eve online (6000).
            object bob = Opp("p2", false, 1000, 2000);
            host.Answers["getOpponents"] = new { scriptData = new { opponents = new[] { bob, Opp("p3", true, 3000, 3000) } } };
            host.Answers["FindByName"] = new { scriptData = new { opponents = new[] { bob } } };
            host.Answers["GetSomeData"] = (Func<JObject, object>)(r => new { scriptData = new { @object = Opp((string)r["objectId"], (string)r["objectId"] == "p3", 3000, 3000) } });
            // The window reads these answers when shown, so they must be stored first. The two
            // frames let the first opponent query come back.
            NewGameWindow.Instance.Show();
            host.Frames(2);
            return NewGameWindow.Instance;
        }

        /// <summary>
        /// last5Sum is the sum of the scores passed, for example 1000 + 2000 = 3000 for Bob.
        /// </summary>
        static object Opp(string id, bool online, params int[] last5) =>
            new { _id = id, displayName = "Alice Bob Eve Dan".Split()[id[1] - '1'], isOnline = online, last5scores = last5, last5Sum = last5.Sum(), statistics = new { } };

        static LBEntry_View[] Found(NewGameWindow w) => ((Transform)Host.Get(w, "oponentsParent")).GetComponentsInChildren<LBEntry_View>();

        /// <summary>
        /// Lists each entry as name/level, adding /online when the background is the online sprite.
        /// </summary>
        static string Entries(NewGameWindow w) => string.Join(", ", Found(w).Select(e => e.username.text + "/" + e.playerLevel.text + (e.avatarBackgorund.sprite == User_View.Instance.statusOnline ? "/online" : "")));

        [Fact]
        public void Job9_NewGameFindsRandomOpponentsAndChallengesOneWithSizeAndDuration()
        {
            var w = NewGame();
            var asked = host.Sent("getOpponents").Single();
            // The first query is random in the game language with value 0. Eve is listed first:
            // she is online and has the higher sum.
            Assert.Equal("random en 0", $"{asked["queryType"]} {asked["lang"]} {asked["queryValue"]}");
            Assert.Equal("Eve/Average/online, Bob/Beginner", Entries(w));

            // The language, field size and duration set here travel with the challenge. Clicking
            // Eve's entry sends p3 ru 7 30 with reason none, and the created game g11 becomes the
            // current game once the game scene loads.
            w.languageChanged("ru"); // its flag, from the server's language setups
            w.SetFieldSize(7);
            w.SetDuration(30);
            Found(w)[0].btn.onClick.Invoke();
            var create = host.Sent("CreateChallenge").Single();
            Assert.Equal("p3 ru 7 30 none", $"{create["oponentId"]} {create["lang"]} {create["fieldSize"]} {create["duration"]} {create["why"]}");
            host.Until(InGame);
            Assert.Equal("g11", Current._id);
            Host.NoExceptions();
        }

        [Fact]
        public void OpponentsByStatisticsShareByNameOfThreeLettersFriendsOnlineFirst()
        {
            var w = NewGame();
            w.ChangeSearchType(1);
            var sliders = (NewGameWindow.SearchSliderView[])Host.Get(w, "searchTypeSliders");
            // Only the moved slider changes its label to 30 %. The next query sends leftShare with
            // that value.
            sliders[1].slider.value = 30;
            w.SearchValue(sliders[1].slider);
            Assert.Equal(new[] { "100 %", "30 %", "100 %" }, sliders.Select(s => s.percentValue.text));
            w.FindOponents();
            var asked = host.Sent("getOpponents").Last();
            Assert.Equal("leftShare 30", $"{asked["queryType"]} {asked["queryValue"]}");

            w.ChangeSearchType(2);
            // A two-letter name sends nothing and shows the empty message. Three letters send the
            // request, and Bob is listed.
            w.FindByName("Bo");
            Assert.Equal("No opponents found.", w.TextSearchingOponents.text);
            Assert.Empty(host.Sent("FindByName"));
            w.FindByName("Bob");
            host.Frames(2);
            Assert.Equal("Bob", (string)host.Sent("FindByName").Single()["name"]);
            Assert.Equal("Bob/Beginner", Entries(w));

            // The friends search asks for each listed id separately. Both profiles have 6000, so
            // Bob is now Average, and the online Eve comes first.
            UserManager.Instance.extra.white = new List<string> { "p2", "p3" };
            w.ChangeSearchType(3);
            host.Frames(2);
            Assert.Equal("Eve/Average/online, Bob/Average", Entries(w));
            // Leaving the friends tab before its answers arrive drops them, so the statistics tab
            // shows no stale entries.
            w.ChangeSearchType(3); w.ChangeSearchType(1); host.Frames(2); // left the friends before their profiles came
            Assert.Empty(Found(w));

            // With no answer stored for getOpponents, the random search ends with the empty
            // message.
            host.Answers.Remove("getOpponents");
            w.ChangeSearchType(0); host.Frames(2);
            Assert.Equal("No opponents found.", w.TextSearchingOponents.text);
            Host.NoExceptions();
        }

        [Fact]
        public void Job10_SessionsListShowsMyMoveWithCountsScoresTimerAndButtons()
        {
            Screen();
            Assert.Equal("Your move", view.tabDescription.text);
            // Counts per tab: myMove has g1 only, since the expired g8 and the preSet g9 are not
            // counted. Two games are the opponent's move, two are invites, one is mine, and two
            // are finished.
            Assert.Equal(new[] { "1", "2", "2", "1", "2" }, view.tabs.Select(t => Count(t.state)));
            var row = view.sessionsParent.GetComponentsInChildren<SessionGame_View>().Single();
            Assert.Equal("g1 Bob 120 90 11x11 English", string.Join(" ", row.game._id, Text(row, "oponentName"), Text(row, "myScore"), Text(row, "oponentScore"), Text(row, "langNameTXT")));
            Assert.Equal(User_View.Instance.statusOffline, ((Image)Host.Get(row, "avatarBackground")).sprite);
            var c = DateTimeOffset.FromUnixTimeSeconds(T - 3600).LocalDateTime;
            // The started text is the local date and time of CreationTime, which is one hour
            // before T.
            Assert.Equal(c.ToShortDateString() + "\n" + c.ToShortTimeString(), row.started.text);
            Host.NoExceptions();
        }

        [Fact]
        public void EachStateHasItsTabAndButtonsExpiredNotCountedPreSetClosedHigherCountBlinks()
        {
            // Stored counts of 1 for issued and finished mean only a higher count blinks: finished
            // now holds two and blinks, issued still holds one and does not.
            PlayerPrefs.SetInt("tab_issued", 1);
            PlayerPrefs.SetInt("tab_finished", 1);
            Screen();
            Assert.Equal(new[] { false, false, true, false, true }, view.tabs.Select(t => t.animator.GetBool("NeedBlink")));
            string Tab(F tab) => string.Join(" ", Show(tab).Select(r => r.game._id + ":" + Btns(r)));
            Assert.Equal("g1:capitulate", Tab(F.myMove));
            Assert.Equal("g2:capitulate+remind g10:capitulate+remind", Tab(F.oppMove));
            Assert.Equal("g3:accept+decline g4:accept+decline", Tab(F.incomeInvite));
            Assert.Equal("g5:cancel", Tab(F.issued));
            Assert.Equal("g7:remove+revenge g6:remove+replay", Tab(F.finished));
            // The preSet g9 is declined once, even though every tab is shown, and is dropped from
            // the session list.
            Assert.Equal(new[] { "g9" }, Ids("DeclineChallenge")); // once
            Assert.DoesNotContain("g9", SessionsController.Instance.sessionsDic.Keys);
            Host.NoExceptions();
        }

        [Fact]
        public void TimersShowHoursMinutesSecondsAndAnEndedOneAsksForFreshData()
        {
            Screen();
            string Timer(F tab, string id) => Text(Row(tab, id), "timerTXT");
            // g1 has 7500 s left: 2 × 3600 + 300, which shows as 2h 5m. g5 has 125 s, shown as 2m
            // 5s. g3 has 45 s, shown as 45s.
            Assert.Equal("2h 5m", Timer(F.myMove, "g1"));
            Assert.Equal("2m 5s", Timer(F.issued, "g5"));
            Assert.Equal("45s", Timer(F.incomeInvite, "g3"));
            Assert.Equal("1h 1m", Timer(F.oppMove, "g10"));

            Show(F.incomeInvite);
            // Moving the clock to g3's end makes one refresh of the challenge list go out within
            // 11 frames.
            GLOBAL.CurrentTimeSeconds = T + 45;
            int asked = host.Sent("GetChallenges").Count;
            host.Frames(11);
            Assert.Equal(asked + 1, host.Sent("GetChallenges").Count);
            Host.NoExceptions();
        }

        [Fact]
        public void Job11_AcceptDeclineCancelCapitulateAndRemoveFinished()
        {
            host.Answers["Capitulate"] = new { scriptData = new { } };
            host.Answers["AcceptChallenge"] = new { scriptData = new { gameData = G("g3", "RUNNING", "p3", "p1", "p3", 86400) } };
            Screen();
            // Declining g4 sends its id and drops the invite count from 2 to 1. Closing g5 empties
            // issued.
            Row(F.incomeInvite, "g4").DeclineChallenge();
            Assert.Equal("g4", Ids("DeclineChallenge").Last());
            Assert.Equal("1", Count(F.incomeInvite));
            Row(F.issued, "g5").CloseChallenge();
            Assert.Equal("0", Count(F.issued));
            Show(F.finished);
            // RemoveAllFinished sends the closed g5 together with g6 and g7, and the finished
            // count drops to 0.
            view.RemoveAllFinished();
            Assert.Equal(new[] { "g5", "g6", "g7" }, Ids("RemoveChallenge"));
            Assert.Equal("0", Count(F.finished));

            int asked = host.Sent("GetChallenges").Count;
            Row(F.oppMove, "g2").Capitulate();
            // Capitulate first asks for confirmation and sends nothing until the player confirms.
            Assert.Equal("Do you really want to give up? You will lose this game.", Host.AlertText());
            Assert.Empty(host.Sent("Capitulate"));
            Confirm();
            Row(F.incomeInvite, "g3").AcceptChallenge();
            host.Frames(2);
            Assert.Equal(new[] { "g2", "g3" }, Ids("Capitulate").Concat(Ids("AcceptChallenge")));
            // Both capitulating and accepting are sent, and each is followed by one refresh of the
            // challenge list.
            Assert.Equal(asked + 2, host.Sent("GetChallenges").Count);
            Host.NoExceptions();
        }

        [Fact]
        public void OpenRefuses7x7NotMyMoveAndInviteWithoutSlotShowsGameOverForFinishedElseOpens()
        {
            var over = Engine.Prefab("GameOver").AddComponent<GameOver>();
            foreach (var f in typeof(GameOver).GetFields().Where(f => f.FieldType == typeof(Text)))
                f.SetValue(over, Host.Add<Text>(Host.Child(over.transform, f.Name).transform, "Text"));
            (over.flag, over.statsBtn) = (Host.Add<Image>(over.transform, "Flag"), Host.Add<Button>(over.transform, "Stats"));
            Resources.Register("GameOver", over);
            Screen();
            Row(F.oppMove, "g10").OpenChallenge();
            // A 7x7 game during the opponent's move cannot be opened.
            Assert.Equal("In 7x7 games you can't view the board during your opponent's move.", Host.AlertText());
            Confirm();
            UserManager.Instance.extra.FreeSlots = 0;
            Row(F.incomeInvite, "g4").OpenChallenge();
            // An invite cannot be opened with no free slot.
            Assert.Equal("You have no free slots. Finish a game to accept a new invitation.", Host.AlertText());
            Confirm();
            Row(F.finished, "g6").OpenChallenge();
            // A finished game opens the GameOver screen from its list data and requests no
            // ChallengeData.
            Assert.Equal("+30", UnityEngine.Object.FindObjectOfType<GameOver>().coinsGet.text);
            Assert.Empty(host.Sent("ChallengeData"));

            UserManager.Instance.extra.FreeSlots = 1;
            // With a slot free, the invite opens in the game scene, still in the ISSUED state.
            Row(F.incomeInvite, "g4").OpenChallenge();
            host.Until(InGame);
            Assert.Equal(("g4", GameState.ISSUED), (Current._id, Current.gameState));
            Host.NoExceptions();
        }

        [Fact]
        public void RemindIsSentThenDisabledForTenMinutes()
        {
            Screen();
            var row = Row(F.oppMove, "g2");
            Assert.True(CanRemind(row));
            // Reminding sends the id, confirms with an alert and disables the button. The button
            // stays disabled at T + 599 and is enabled again at T + 601, about 600 seconds later.
            row.Remind();
            Assert.Equal(new[] { "g2" }, Ids("Remind"));
            Assert.Equal("Reminder sent.", Host.AlertText());
            Assert.False(CanRemind(row));
            Assert.False(CanRemind(Show(F.oppMove, T + 599)[0]));
            Assert.True(CanRemind(Show(F.oppMove, T + 601)[0]));
            Host.NoExceptions();
        }

        [Fact]
        public void ReplayAfterWinIsOverhitAfterLossRevengeClosingTheOldGame()
        {
            Screen();
            var rows = Show(F.finished);
            // rows[1] is g6, won by p1, so Replay sends overhit to p2. rows[0] is g7, lost to p3,
            // so it sends revenge. Both carry 1440, which is the 86400-second turn limit in
            // minutes, and both remove the old game.
            rows[1].Replay();
            rows[0].Replay();
            Assert.Equal(new[] { "p2 overhit 11 1440", "p3 revenge 11 1440" },
                host.Sent("CreateChallenge").Select(r => $"{r["oponentId"]} {r["why"]} {r["fieldSize"]} {r["duration"]}"));
            Assert.Equal(new[] { "g6", "g7" }, Ids("RemoveChallenge"));
            host.Until(InGame);
            Host.NoExceptions();
        }

        [Fact]
        public void Job28_ChallengedPushRefreshesListAndFirebasePushOpensTheGame()
        {
            Screen();
            // The list answer gains g12, an invite to me. The Challenged message must trigger a
            // refetch for the invite count to reach 3.
            host.Script("GetChallenges")["result"] = new JArray(Games().Append(G("g12", "RECEIVED", "p2", "p1", "p1", 600)));
            Message("Challenged", new { _id = "g12" });
            host.Frames(3);
            Assert.Equal("3", Count(F.incomeInvite));

            // A Firebase message carrying challengeId g1 opens that game in the game scene.
            FirebaseMessaging.StandInDeliverMessage(new Dictionary<string, string> { ["challengeId"] = "g1" });
            host.Until(InGame);
            Assert.Equal(("g1", GameState.RUNNING), (Current._id, Current.gameState));
            Host.NoExceptions();
        }

        [Fact]
        public void MessagesOnTheOpenGameReloadItOthersOnlyRefreshAcceptedReportsStart()
        {
            SessionsController.Instance.OpenGame(SessionsController.Instance.sessionsDic["g1"]);
            host.Until(InGame);
            int asked = host.Sent("GetChallenges").Count;
            // Returns the total number of ChallengeData requests so far, counting the one from
            // opening g1. Declined for g5, a game that is not open, adds no load. transition and
            // challengeExpired for the open g1 each reload it.
            int Loads() { host.Frames(3); return host.Sent("ChallengeData").Count; }
            Message("Declined", new { challengeId = "g5" });
            Assert.Equal(1, Loads());
            Message("transition", new { challengeId = "g1" });
            Assert.Equal(2, Loads());
            Message("challengeExpired", new { challengeId = "g1" });
            Assert.Equal(3, Loads());
            Message("Accepted", new { _id = "g10" });
            host.Frames(2);
            // Accepting the 7x7 g10 reports Game7x7Started. Each of the four messages also
            // refreshed the challenge list once.
            Assert.Equal("Game7x7Started", UnityEngine.Analytics.Analytics.SentEvents.Last().name);
            Assert.Equal(asked + 4, host.Sent("GetChallenges").Count);
            Host.NoExceptions();
        }
    }
}
