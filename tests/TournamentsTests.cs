/*
 * Covers tournament leaderboards, end-of-round results, star notifications, the slot gift, and the
 * rate and low-resources dialogs opened by the top bar. The constructor writes two tournaments
 * into the GetGSetups answer and registers the prefabs the code loads by path. Menu loads the menu
 * scene and starts loading. Ui<T> fills a component's UI fields with named children through
 * reflection, and the builders Board, TopBar and Cand rely on it. Row, Rows, Results and Stars
 * turn the UI into strings so that one assert can check a whole screen. Tests fix
 * GLOBAL.CurrentTimeSeconds to make timer texts predictable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Firebase.Messaging;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Constants;
using Object = UnityEngine.Object;

namespace Galranix.Tests;

/// <summary>Jobs 19, 20, 23: leaderboards, round results, stars, slot gift, rate and low-resources dialogs.</summary>
public class TournamentsTests
{
    readonly Host host = new Host();
    /// <summary>
    /// Times are in seconds; End is 12300 s, or 3h 25m, after Now, and the setups store expiresAt
    /// in milliseconds, hence the * 1000 factors.
    /// </summary>
    const long Now = 1765000000, End = Now + 12300;
    JObject Setups => host.Script("GetGSetups");
    JObject Extra => (JObject)host.Script(".AccountDetailsRequest")["extra"];

    // bestPlayer's round 3 (a previous round, 3h 25m left, gold for the 1st, silver to the 3rd); PowerLB's round 1.
    public TournamentsTests()
    {
        Setups["torn"] = JArray.Parse("[{_id:'bestPlayer',keyScore:'score',tNumber:3,expiresAt:" + End * 1000 + ",duration:86400000,hasPrevious:true," +
            "trophies:[{trophy:'gold',rank:1,bg:'gold'},{trophy:'silver',rank:3,bg:'regular'}]},{_id:'PowerLB',keyScore:'power',tNumber:1," +
            "expiresAt:" + (Now + 430200) * 1000 + ",duration:604800000,hasPrevious:false,trophies:[{trophy:'gold',rank:1,bg:'gold'}]}]");
        // The results dialog gets a Candidate row as its private prefab field, so each result is
        // rendered as a Candidate.
        Resources.Register("BottomModules/Lb_Results", Host.Set(Ui<TrophyNotification>(Engine.Prefab("Lb_Results")), "prefab", Cand(Engine.Prefab("Result"))).gameObject);
        StarNotification star = Ui<StarNotification>(Engine.Prefab("Star Notification"));
        star.Stars = Enumerable.Range(0, 3).Select(i => Host.Child(star.transform, "Star" + i)).ToList();
        Resources.Register("Star Notification", star.gameObject);
        Resources.Register("Slot Gift Dialog", Engine.Prefab("Slot Gift Dialog"));
    }

    /// <summary>
    /// With loaded false it returns as soon as loading has started, so a test can act in the middle
    /// of the load.
    /// </summary>
    GLOBAL Menu(bool loaded = true)
    {
        Engine.OnSceneLoad = scene => new GameObject("Canvas").AddComponent<Canvas>();
        GLOBAL global = host.Global();
        GLOBAL.LoadLevel(MenuScene);
        host.Frames(1);
        global.Reconnect();
        if (loaded)
        {
            host.Until(() => !GLOBAL.Loading);
            host.Frames(3);
        }
        return global;
    }

    // A component whose object and UI fields each get a child, as its prefab holds them.
    static T Ui<T>(GameObject go) where T : Component
    {
        T c = go.AddComponent<T>();
        // Only fields declared in the game's own assembly with one of the listed UI types are
        // filled, so inherited Unity fields are left alone.
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (f.DeclaringType.Assembly == typeof(GLOBAL).Assembly && "GameObject Transform Text Image RawImage Button ScrollRect".Split().Contains(f.FieldType.Name))
            {
                GameObject child = Host.Child(go.transform, f.Name);
                // GameObject fields get the child itself; other fields get the child's component
                // of that type, added when absent.
                f.SetValue(c, f.FieldType == typeof(GameObject) ? child : child.GetComponent(f.FieldType) ?? child.AddComponent(f.FieldType));
            }
        return c;
    }

    /// <summary>
    /// The trophy starts hidden, so Row prints "-" unless the code under test shows it.
    /// </summary>
    static Candidate Cand(GameObject go) { Candidate c = Ui<Candidate>(go); c.trophy.gameObject.SetActive(false); return c; }

    static Leaderboards Board()
    {
        Leaderboards lb = Ui<Leaderboards>(new GameObject("LB"));
        lb.FirstBTN.onClick.AddListener(() => lb.ShowPrevious(false));
        lb.candidate = Cand(Engine.Prefab("Entry"));
        lb.myCandy = Cand(Host.Child(lb.transform, "Me"));
        lb.entriesAtOnce = 20;
        return lb;
    }

    static User_View TopBar()
    {
        GameObject go = new GameObject("User");
        go.SetActive(false);
        User_View v = Ui<User_View>(go);
        v.DialogRateGame = Engine.Prefab("Rate").AddComponent<RateGameScreen>().gameObject;
        LowResourcesScreen low = Ui<LowResourcesScreen>(Engine.Prefab("Low"));
        v.DialogLowResources = low.gameObject;
        // Each entry's enum value is its index in this list.
        low.ResourcesList = new[] { "coins", "power", "paper", "scissors", "rock" }.Select((k, i) =>
            new LowResourcesScreen.LowResource { ResourceName = (LowResourceName)i, ResourceTranslationKey = k, ResourceImage = Resources.Load<Sprite>("Icons/" + k) }).ToList();
        low.ResourcePrefab.AddComponent<Image>();
        low.ResourcePrefab.SetActive(false);
        go.SetActive(true);
        return v;
    }

    /// <summary>
    /// One row reads as name, rank, score, background sprite or "-", then trophy sprite, shown only
    /// while the trophy is active.
    /// </summary>
    static string Row(Candidate c) => $"{c.username.text} {c.rankTxt.text} {c.scoreTxt.text} {c.bg.sprite?.name ?? "-"} {(c.trophy.gameObject.activeSelf ? c.trophy.sprite.name : "-")}";

    static string Rows(Leaderboards lb) => string.Join("|", lb.parent.GetComponentsInChildren<Candidate>().Select(Row));

    /// <summary>
    /// parentForResults is read through Host.Get rather than a public field.
    /// </summary>
    static string[] Results() => ((Transform)Host.Get(Object.FindObjectOfType<TrophyNotification>(), "parentForResults")).GetComponentsInChildren<Candidate>()
        .Select(c => $"{c.username.text} {c.rankTxt.text} {c.rankNumberTxt.text} {c.scoreTxt.text} {c.trophy.sprite?.name}").ToArray();

    /// <summary>
    /// Games text, coins text, then the active flag of each star in order.
    /// </summary>
    static string Stars() => Object.FindObjectOfType<StarNotification>() is var s ? $"{s.GamesAmount.text} {s.CoinAmount.text} " + string.Join(" ", s.Stars.Select(g => g.activeSelf)) : null;

    static string Message(string code, string data) => "{'@class':'.ScriptMessage',extCode:'" + code + "',messageId:'m',data:" + data + "}";

    /// <summary>
    /// Toggling the object off and on runs the top bar's disable and enable again, which is how the
    /// tests trigger the checks made when it opens.
    /// </summary>
    static void Reopen(User_View top) { top.gameObject.SetActive(false); top.gameObject.SetActive(true); }

    /// <summary>
    /// Whole days from now to the date stored under the pref, rounded, so a date three days ahead
    /// gives 3.
    /// </summary>
    static int Days(string key) => (int)Math.Round((DateTime.Parse(PlayerPrefs.GetString(key)) - DateTime.Now).TotalDays);

    static T[] Dialogs<T>() where T : Component => GameObject.Find("Canvas").GetComponentsInChildren<T>();

    [Fact]
    public void LeaderboardShowsTextsTimerRankedEntriesMyPlaceAndPreviousRound()
    {
        host.Answers[".LeaderboardDataRequest"] = JObject.Parse("{data:[{userId:'p3',userName:'Cid',rank:2,score:80},{userId:'p2',userName:'Bob',rank:1,score:95}," +
            "{userId:'p4',userName:'Dan',rank:4,score:40},{userId:'p5',userName:'Eve',rank:3,score:60}]}");
        // The answer is keyed by whichever leaderboard was requested, putting me at rank 7 with 30
        // points.
        host.Answers[".LeaderboardsEntriesRequest"] = (Func<JObject, object>)(r => JObject.Parse("{" + r["leaderboards"][0] + ":[{rank:7,sumScore:30}]}"));
        host.Answers["PreviousLB"] = JObject.Parse("{scriptData:{entries:{guys:[{_id:'p2',displayName:'Bob',rank:2,score:70},{_id:'p1',displayName:'Alice',rank:1,score:120}],myInfo:{_id:'p1',displayName:'Alice',rank:1,score:120}}}}");
        Menu();
        Leaderboards lb = Board();
        // Now is 12300 s before End, which gives the "3h 25m" checked below.
        GLOBAL.CurrentTimeSeconds = Now;
        lb.ShowLB("bestPlayer");

        Assert.Equal(new[] { "Best player", "The best players of the tournament", "Points earned in all games of the tournament.", "Tournament #3", "3h 25m" },
            new[] { lb.lb_name, lb.lbTopDescription, lb.lbDescription, lb.lbNumber, lb.lbTimer }.Select(t => t.text));
        Assert.True(lb.tabs.activeSelf);
        host.Frames(2);
        Assert.Equal("Bob 1 95 gold gold|Cid 2 80 regular silver|Eve 3 60 regular silver|Dan 4 40 - -", Rows(lb));
        Assert.Equal("Alice 7 30 - -", Row(lb.myCandy));

        lb.ShowPrevious(true);
        host.Frames(2);
        // The previous round is tNumber 3 minus one, and its timer shows the finished text.
        Assert.Equal("Tournament #2 <color=#E00C0C>FINISHED</color>", lb.lbNumber.text + " " + lb.lbTimer.text);
        Assert.Equal("bestPlayer_Results", (string)host.Sent("PreviousLB").Single()["LB_ID"]);
        Assert.Equal("Alice 1 120 gold gold|Bob 2 70 regular silver", Rows(lb));
        Assert.Equal("Alice 1 120 - -", Row(lb.myCandy));

        // Two switches in a row before any answer arrives; the test only checks that nothing
        // throws.
        lb.ShowLB("bestPlayer"); lb.ShowLB("PowerLB"); // switched before the first board's answer came
        host.Frames(2);
        Host.NoExceptions();
    }

    [Fact]
    public void TimersFormatHoursMinutesSecondsThenFinishedReloads()
    {
        // Empty entry lists leave my row with rank "-" and score 0.
        host.Answers[".LeaderboardsEntriesRequest"] = JObject.Parse("{PowerLB:[],bestPlayer:[]}");
        Menu();
        User_View top = TopBar();
        Assert.Equal("119h 5/7", top.powerTxt.text + " " + top.powerImage.fillAmount * 7 + "/7");
        Leaderboards lb = Board();
        lb.ShowLB("PowerLB");
        host.Frames(2);
        // PowerLB has no previous round, so its tabs stay hidden.
        Assert.Equal("|False|Alice - 0 - -", lb.lbTimer.text + "|" + lb.tabs.activeSelf + "|" + Row(lb.myCandy));

        lb.ShowLB("bestPlayer");
        // Left sets the clock s seconds before End and refreshes the timer.
        string Left(long s) { GLOBAL.CurrentTimeSeconds = End - s; lb.TimerOn(); return lb.lbTimer.text; }
        // 7505 s is 2h 5m 5s, shown as hours and minutes; at exactly 3600 s the format drops to
        // minutes and seconds, and at exactly 60 s to seconds only.
        Assert.Equal(new[] { "2h 5m", "60m 0s", "2m 5s", "60s", "1s" }, new long[] { 7505, 3600, 125, 60, 1 }.Select(Left));
        Setups["torn"][0]["tNumber"] = 4;
        Setups["torn"][0]["expiresAt"] = (End + 86430) * 1000;
        Assert.Equal("<color=#E00C0C>FINISHED</color>", Left(0));
        host.Frames(2);
        Assert.Equal("Tournament #4 24h 0m", lb.lbNumber.text + " " + lb.lbTimer.text);

        // The clock now sits exactly at PowerLB's end.
        GLOBAL.CurrentTimeSeconds = Now + 430200;
        top.UpdateTimers();
        Assert.Equal("0h 0", top.powerTxt.text + " " + top.powerImage.fillAmount);
        // With PowerLB's config gone, the power timer shows "¥" and a full fill.
        GLOBAL.Instance.lbConfigs.Remove("PowerLB");
        top.UpdateTimers();
        Assert.Equal("¥ 1", top.powerTxt.text + " " + top.powerImage.fillAmount);
        GLOBAL.Instance.lbConfigs = null; // the top bar opens before the tournaments are loaded
        Reopen(top);
        // Frames after reopening with no configs must leave the timer unchanged and throw nothing.
        host.Frames(11);
        Assert.Equal("¥ 1", top.powerTxt.text + " " + top.powerImage.fillAmount);
        Host.NoExceptions();
    }

    [Fact]
    public void ResultsNeedPreviousRoundShowOnceAfterTutorialStarsWaitSetupsEventEndReloadsAndAFullAccountGetsASlot()
    {
        // Round rewards: bestPlayer pays 300 coins, PowerLB 50.
        Setups["bestPlayer"] = JObject.FromObject(new { rank = 1, coins = 300, trophy = "gold" });
        Setups["PowerLB"] = JObject.FromObject(new { rank = 1, coins = 50, trophy = "gold" });
        (Extra["FreeSlots"], Extra["IsSlotGifted"]) = (0, false);
        // Answering the gift updates the account, so the next account data shows one free slot,
        // already gifted.
        host.Answers["OnSlotGift"] = (Func<JObject, object>)(r => { (Extra["FreeSlots"], Extra["IsSlotGifted"]) = (1, true); return new { }; });
        Tutorial.Instance.TutorialFinished = false;
        GLOBAL global = Menu(false);
        User_View top = TopBar();
        GS.DeliverMessage(Message("StarReceived", "{StarsAmount:3}"));
        host.Frames(1);
        Assert.False(global.setupsLoaded);
        Assert.Null(Object.FindObjectOfType<StarNotification>());
        host.Until(() => !GLOBAL.Loading);
        host.Frames(3);
        Assert.Equal("30/30 +200 True True True", Stars());
        Assert.True(top.IsStarNotificationActive);
        Object.FindObjectOfType<StarNotification>().Close();
        Assert.False(top.IsStarNotificationActive);
        Assert.Null(Object.FindObjectOfType<TrophyNotification>());
        Assert.Single(host.Sent("OnSlotGift"));
        Assert.NotNull(GameObject.Find("Slot Gift Dialog(Clone)"));
        Assert.Equal("Slots: 1/5", top.SlotsAmount.text);

        Tutorial.Instance.TutorialFinished = true;
        // Only bestPlayer has a previous round, so PowerLB yields no result line.
        GS.DeliverMessage(Message("EventEnd", "{}"));
        host.Frames(2);
        Assert.Equal(new[] { "Best player №2 Your place 1 +300 gold" }, Results());
        FirebaseMessaging.StandInDeliverMessage(new Dictionary<string, string> { ["EventEnd"] = "bestPlayer" });
        host.Frames(2);
        // Three requests by now, counting the one from the start load; the Firebase EventEnd still
        // adds no second result line.
        Assert.Equal(3, host.Sent("GetGSetups").Count);
        Assert.Single(Results());
        Host.NoExceptions();
    }

    [Fact]
    public void SlotGiftAskedOnlyOnMenuWithoutDialogsWhenFullAndNotGifted()
    {
        GLOBAL global = Menu();
        // Each call loads a scene, sets the slot fields, then fetches account data, which is when
        // the gift check runs.
        void Ask(int free, bool gifted, string scene = MenuScene)
        { GLOBAL.LoadLevel(scene); (Extra["FreeSlots"], Extra["IsSlotGifted"]) = (free, gifted); host.Frames(1); UserManager.Instance.GetData(); host.Frames(2); }
        Ask(0, true);
        Ask(1, false);
        Ask(0, false, GameScene);
        global.AddDialogToList(Dialog_Profile);
        Ask(0, false);
        global.RemoveLastDialogFromList();
        Assert.Empty(host.Sent("OnSlotGift"));
        Ask(0, false);
        Assert.Single(host.Sent("OnSlotGift"));
        Assert.Null(GameObject.Find("Slot Gift Dialog(Clone)"));
    }

    [Fact]
    public void RateAndLowResourcesFollowTheirRulesAndButtonsSetPrefs()
    {
        Menu();
        User_View top = TopBar();
        Wallet w = UserManager.myInfo.currencies;
        string soon = DateTime.Now.AddHours(1).ToString(), past = DateTime.Now.AddHours(-1).ToString();
        string never = PP_NeverRateGame, turn = PP_JustMadeATurn, rateAt = PP_TimeOfNextRateDialog, lowAt = PP_TimeOfNextLowResourcesDialog;
        // What opens when every rule allows the rate dialog but for the change (a pref, a star, one resource low).
        string Open(string key = "x", string value = "", bool star = false, int low = -1)
        {
            // Amounts start at the limit; taking one away makes that resource low, so coins below
            // 1000 and the others below 100 count as low.
            int[] r = { 1000, 100, 100, 100, 100 };
            if (low >= 0) r[low]--;
            // The (key, value) pair is written last, so it overrides one default; the default key
            // "x" changes nothing.
            foreach (var (k, v) in new[] { (PP_HaveOneWin, "true"), (turn, "true"), (never, "false"), (rateAt, past), (lowAt, past), (key, value) })
                PlayerPrefs.SetString(k, v);
            (w.coins, UserManager.Instance.extra.power, w.rocks, w.scissors, w.papers, top.IsStarNotificationActive) = (r[0], r[1], r[2], r[3], r[4], star);
            int rates = Dialogs<RateGameScreen>().Length, lows = Dialogs<LowResourcesScreen>().Length;
            Reopen(top);
            // [23..] cuts the leading "You are running low on " and leaves only the resource part.
            return Dialogs<RateGameScreen>().Length > rates ? "rate" : Dialogs<LowResourcesScreen>().Length > lows ? Dialogs<LowResourcesScreen>().Last().ResourcesListText.text[23..] : "-";
        }
        // The rate dialog needs a win, a just-made turn, never unset, a past rate time and no star
        // showing. The low dialog needs the turn flag and a past low time, and in these cases
        // appears only when a star blocks the rate dialog.
        Assert.Equal(new[] { "rate", "rate", "-", "-", "-", "-", "-", "-", "coins.", "power.", "chips of rock.", "chips of scissors.", "chips of paper." },
            new[] { Open(), Open(lowAt, soon), Open(never, "true"), Open(PP_HaveOneWin, "false"), Open(rateAt, soon), Open(star: true), Open(turn, "false", low: 0),
                Open(lowAt, soon, true, 0), Open(star: true, low: 0), Open(star: true, low: 1), Open(star: true, low: 2), Open(star: true, low: 3), Open(star: true, low: 4) });

        // Later clears the turn flag and sets the next rate time three days ahead.
        Dialogs<RateGameScreen>()[0].Later();
        Assert.Equal("false", PlayerPrefs.GetString(turn));
        Assert.Equal(3, Days(rateAt));
        // Yes opens the store page once and stops all further rate dialogs.
        Dialogs<RateGameScreen>()[1].YesPlease();
        Assert.Equal("market://details?id=com.example.words", Engine.OpenedUrls.Single());
        Assert.Equal("true", PlayerPrefs.GetString(never));
        PlayerPrefs.SetString(turn, "true");
        // Not now clears the turn flag and sets the next low-resources time one day ahead.
        Dialogs<LowResourcesScreen>()[0].NotNow();
        Assert.Equal("false", PlayerPrefs.GetString(turn));
        Assert.Equal(1, Days(lowAt));
        IAPController store = Ui<IAPController>(new GameObject("Store"));
        Host.Add<Text>(store.productPrefab.transform, "Price");
        // Buy needs an IAPController in the scene, and it opens that store's prom category.
        Dialogs<LowResourcesScreen>()[1].Buy();
        Assert.Equal("prom caps_pack", store.category + " " + store.productsParent.GetChild(0).name);

        // Every resource low: one dialog lists them all, and its Win opens the chances.
        GameObject go = new GameObject("Bottom");
        // Built inactive so the controller's setup runs only once its Animator and fields exist.
        go.SetActive(false);
        go.AddComponent<Animator>();
        Ui<BottomController>(go);
        go.SetActive(true);
        host.Frames(1);
        // Registered for Win, which loads this module under mainModuleParent.
        Resources.Register("BottomModules/Minigames", Engine.Prefab("Minigames").AddComponent<BottomModule>());
        (w.coins, UserManager.Instance.extra.power, w.rocks, w.scissors, w.papers) = (999, 99, 99, 99, 99);
        PlayerPrefs.SetString(turn, "true");
        PlayerPrefs.SetString(lowAt, past);
        Reopen(top);
        LowResourcesScreen low = Dialogs<LowResourcesScreen>().Last();
        Assert.Equal("You are running low on coins, power, chips of rock, scissors, paper.", low.ResourcesListText.text);
        Assert.Equal("coins power rock scissors paper", string.Join(" ", low.ResourceParent.GetComponentsInChildren<Image>().Select(i => i.sprite.name)));
        low.Win();
        host.Frames(1);
        Assert.Equal("Minigames(Clone)", go.transform.Find("mainModuleParent").GetChild(0).name);
        Host.NoExceptions();
    }
}
