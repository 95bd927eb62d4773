using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Messaging;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static StickerController;

namespace Galranix.Tests;

/// <summary>Jobs 17 and 18: knocks with stickers; chat companions.</summary>
public class MessagesTests
{
    readonly Host host = new();
    /// <summary>
    /// D1 and D3 are Unix milliseconds 170,000,000 ms (about 47 hours) apart, so they fall on
    /// different local days in any time zone. Each conversation therefore gets two date lines.
    /// </summary>
    const long D1 = 1764820000000, D3 = 1764990000000;
    JObject[] knocks; // on the back end
    readonly Sprite wink = Resources.Load<Sprite>("Stickers/Wink");
    GameObject blink, menuBlink, gameBlink;
    BottomKnocker knocker;

    /// <summary>
    /// visibleFor lists the players who may see the message. A message without "p1" in it must
    /// never appear for the local player.
    /// </summary>
    static JObject M(string msg, long time, string sender, bool read, params string[] visibleFor) => JObject.FromObject(new { msg, time, sender, read, visibleFor });
    static JObject K(string id, string to, string[] ids, params JObject[] msgs) => new JObject { ["_id"] = id, ["ids"] = new JArray(ids), ["receiver"] = to, ["msgs"] = new JArray(msgs) };
    /// <summary>
    /// The local player is always "p1" and comes first here; Carol's knock reverses the order to
    /// check that the other player is found by value, not by position.
    /// </summary>
    static string[] P(string other) => new[] { "p1", other };
    // Bob: mine on day 1, two unread on day 3. Carol: ids reversed, one only she sees, a sticker last.
    static JObject Bob() => K("k1", "p1", P("p2"), M("Hi Bob", D1, "p1", true, P("p2")),
        M("Rematch?", D3, "p2", false, P("p2")), M("Are you ready for a rematch?", D3 + 60000, "p2", false, P("p2")));
    /// <summary>
    /// "Quest done" is visible only for p3, so p1's conversation skips it and goes straight to the
    /// sticker.
    /// </summary>
    static JObject Carol() => K("k2", "p1", new[] { "p3", "p1" }, M("Good luck!", D1, "p1", true, P("p3")),
        M("Quest done", D3, "p1", true, "p3"), M("(WinkingFace)", D3 + 60000, "p3", true, P("p3")));
    /// <summary>
    /// Only p3 has a frame, which lets a test tell the avatar frame was loaded from the profile.
    /// The long name checks shortening in the list ("Carol S.") against the full name in the title.
    /// </summary>
    static object Player(string id) => new { _id = id, displayName = id == "p2" ? "Bob" : id == "p3" ? "Carol Smith" : "Dave", currentFrame = id == "p3" ? "frame_gold" : "", statistics = new { } };

    void On(string key, Func<JObject, object> answer) => host.Answers[key] = answer;

    public MessagesTests()
    {
        knocks = new[] { Carol(), Bob() };
        // The lambda reads the knocks field when the request arrives. Tests that assign a new
        // array before Open or host.Start are therefore served the new dialogs.
        On("GetKnocks", r => new { scriptData = new { knocks } });
        // An unknown _id answers with an error object, not an empty knock.
        On("GetKnock", r => knocks.FirstOrDefault(k => k["_id"].Equals(r["_id"])) is JObject k ? new { scriptData = new { knock = k } } : new { error = 1 });
        // Marks the stored messages read, so a later GetKnocks returns this dialog with a zero
        // count.
        On("ReadKnock", r => { foreach (var m in knocks.First(k => k["_id"].Equals(r["_id"]))["msgs"]) m["read"] = true; return new { }; });
        // An empty _id stands for a dialog that has not been created yet; the server answers with
        // the new id "k9".
        On("SendKnock", r => new { scriptData = new { _id = (string)r["_id"] == "" ? "k9" : r["_id"] } });
        On("GetSomeData", r => new { scriptData = new { @object = Player((string)r["objectId"]) } });
    }

    static T A<T>(GameObject p, string name) where T : Component => Host.Add<T>(p.transform, name);
    static GameObject C(GameObject p, string name) => Host.Child(p.transform, name);
    static void Set(object o, params (string f, object v)[] fs) { foreach (var (f, v) in fs) Host.Set(o, f, v); }
    static void Texts(object o, GameObject p, params string[] fs) { foreach (string f in fs) Host.Set(o, f, A<Text>(p, f)); }

    static V View<V>(Component prefab) where V : Component
    {
        V v = new GameObject("View").AddComponent<V>(); Set(v, ("prefab", prefab), ("dialogParent", A<RectTransform>(v.gameObject, "List"))); return v;
    }

    static WhoIsThere MsgPrefab(string name)
    {
        var p = Engine.Prefab(name);
        p.AddComponent<LayoutElement>();
        var w = p.AddComponent<WhoIsThere>();
        Texts(w, p, "messageTxt", "timeTxt");
        Set(w, ("Background", C(p, "Bg")), ("BackgroundFrame", C(p, "Frame")), ("messageImage", A<Image>(p, "Sticker")), ("avatar", A<RawImage>(p, "Avatar")));
        return w;
    }

    // The prefabs; the bottom bar opens the module.
    void Open()
    {
        host.Start();
        GameObject p = Engine.Prefab("Knocker"), m = Engine.Prefab("Messages"), row = Engine.Prefab("Row");
        var kk = p.AddComponent<KnockKnock>();
        Texts(kk, p, "TopText");
        Set(kk, ("inputF", A<InputField>(p, "Input")), ("msgParent", C(A<ScrollRect>(p, "Scroll").gameObject, "Msgs").transform),
            ("myMsg", MsgPrefab("Mine")), ("notMyMsgs", MsgPrefab("Theirs")), ("timeBetween", Engine.Prefab("Date").AddComponent<Text>().gameObject));
        var grid = A<GridLayoutGroup>(p, "Stickers");
        var sc = grid.gameObject.AddComponent<StickerController>();
        sc.Stickers = new() { new() { Name = StickerName.WinkingFace, Image = wink } };
        Set(sc, ("StickersGrid", grid), ("PanelStickers", grid.gameObject), ("myAnim", grid.gameObject.AddComponent<Animator>()), ("StickerPrefab", Engine.Prefab("Btn").AddComponent<Image>().gameObject));
        Resources.Register("Knocker/Knocker", kk);

        var v = row.AddComponent<KnockerView>();
        Texts(v, row, "usernameTxt", "msgTxt");
        Texts(v, C(row, "Badge"), "amountTxt");
        Set(v, ("avatar", A<RawImage>(row, "Avatar")), ("avatarFrame", A<Image>(row, "Frame")), ("msgImage", A<Image>(row, "Sticker")));
        var c = Engine.Prefab("Candidate").AddComponent<Candidate>();
        Texts(c, c.gameObject, "username");
        Set(c, ("onClickBtn", A<Button>(c.gameObject, "Btn")), ("avatar", A<RawImage>(c.gameObject, "Avatar")));
        var b = m.AddComponent<BottomKnocker>();
        Set(b, ("dialogPrefab", v), ("dialogParent", C(m, "Dialogs").transform), ("userSearchparent", C(m, "Found").transform), ("knockCandidate", c));
        b.Stickers = new() { new() { Name = StickerName.WinkingFace, Image = wink } };
        Resources.Register("BottomModules/Messages", b);

        var go = new GameObject("Bottom");
        // Kept inactive while fields are wired, so the components' Awake and OnEnable only run
        // once every reference is set.
        go.SetActive(false);
        go.AddComponent<Animator>();
        var bc = go.AddComponent<BottomController>();
        Set(bc, ("mainModuleParent", C(go, "Main").transform), ("bottomExtraParent", C(go, "Extra").transform), ("blinkNewMessage", blink = C(go, "B")),
            ("mainMenuButtonBlinkNewMessage", menuBlink = C(go, "MB")), ("inGameOponentChat", gameBlink = C(go, "GB")));
        go.SetActive(true); host.Frames(1);
        bc.OpenModule("Messages"); host.Frames(3);
        knocker = BottomKnocker.Instance;
    }

    static string T(object o, string field) => ((Text)Host.Get(o, field)).text;
    static bool Badge(object row, string field = "amountTxt") => ((Text)Host.Get(row, field)).transform.parent.gameObject.activeSelf;
    /// <summary>
    /// Local date, so the expected separator matches what the app shows in the test machine's time
    /// zone.
    /// </summary>
    static string Day(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.ToShortDateString();
    static string Top() => T(KnockKnock.Instance, "TopText");
    string Ids(string key) => string.Join(" ", host.Sent(key).Select(r => r["_id"]));
    string Sends() => string.Join("|", host.Sent("SendKnock").Select(r => $"{r["_id"]} {r["to"]} {r["msg"]}"));
    /// <summary>
    /// A sticker counts as shown only if the image is active with the wink sprite and the text
    /// beside it is hidden.
    /// </summary>
    bool Wink(Image i, Text t) => i.gameObject.activeSelf && i.sprite == wink && !t.gameObject.activeSelf;
    KnockerView[] Rows() => ((Transform)Host.Get(knocker, "dialogParent")).GetComponentsInChildren<KnockerView>();
    // The dialogs: name, new count ("-": hidden), last message ("wink": the sticker).
    string[] List() => Rows().Select(r => $"{T(r, "usernameTxt")} {(Badge(r) ? T(r, "amountTxt") : "-")} " +
        (Wink((Image)Host.Get(r, "msgImage"), (Text)Host.Get(r, "msgTxt")) ? "wink" : T(r, "msgTxt"))).ToArray();
    // The open conversation: date lines, "Mine:"/"Theirs:" and the text or "wink".
    string[] Shown() => ((Transform)Host.Get(KnockKnock.Instance, "msgParent")).Cast<Transform>().Select(t => t.GetComponent<WhoIsThere>() is WhoIsThere w
        ? t.name.Replace("(Clone)", ":") + (Wink(w.messageImage, w.messageTxt) ? "wink" : w.messageTxt.text) : t.GetComponent<Text>().text).ToArray();

    void Show(int row) { Rows()[row].ShowMessages(); host.Frames(10); }
    void Say(string text) { KnockKnock.Instance.TextModified(text); host.Frames(10); }

    [Fact]
    public void KnockerListsDialogsAndOpensOneThatIsReadAndAnswered()
    {
        Open();
        // Bob's count is 2 because of his two unread messages after p1's "Hi Bob". Carol shows "-"
        // because everything she sent is read.
        Assert.Equal(new[] { "Bob 2 Are you ready for a ...", "Carol S. - wink" }, List());
        Assert.True(blink.activeSelf && menuBlink.activeSelf);

        Show(0);
        Assert.Equal("Chat with Bob", Top());
        Assert.Equal(new[] { Day(D1), "Mine:Hi Bob", Day(D3), "Theirs:Rematch?", "Theirs:Are you ready for a rematch?" }, Shown());
        Assert.Equal("k1", Ids("ReadKnock"));
        // The number of GetKnock calls is not fixed, only that the opened dialog was fetched at
        // least once.
        Assert.InRange(host.Sent("GetKnock").Count, 1, 3);
        // Reading the only dialog with unread messages turns both new-message blinkers off.
        Assert.False(blink.activeSelf || menuBlink.activeSelf);

        Say("See you");
        Assert.Equal("k1 p2 See you", Sends());
        Assert.Equal("Mine:See you", Shown().Last());
        // After reading and answering, Bob's badge is hidden and his last message is p1's own
        // text.
        Assert.Equal(new[] { "Carol S. - wink", "Bob - See you" }, List());
        Host.NoExceptions();
    }

    [Fact]
    public void ChatCompanionsShowNameNewestMessageAndNewCount()
    {
        object Msg(string from, string to, string text, long time, bool read) => new { cm_from = from, cm_to = to, cm_text = text, cm_time = time, cm_readed = read };
        host.Answers["getChatMessage"] = new { scriptData = new { result = new[] { Msg("p2", "p1", "Good game!", D1, false), Msg("p1", "p3", "Thanks", D1 + 1, true),
            Msg("p2", "p1", "Rematch?", D3, false), Msg("p4", "p1", "Hi", D3 + 1, false) } } };
        host.Start();
        GameObject row = Engine.Prefab("Row"), line = Engine.Prefab("Line");
        var d = row.AddComponent<Dialog_View>();
        var l = line.AddComponent<ChatMessage_View>();
        Texts(d, row, "oponentName", "lastMsg");
        Texts(d, C(row, "Badge"), "amountNewMsg");
        Texts(l, line, "oponentName", "Msg", "time");
        var menu = View<MenuChat_View>(d);
        var person = View<PersonChat_View>(l);
        host.Frames(1); // their Start makes the manager, which asks for the messages
        host.Until(() => ChatMsgManager.Instance.Companions.Count == 3);
        host.Frames(1);

        Assert.Equal(new[] { "Bob Rematch? 2 True", "Carol Smith Thanks  False", "Dave Hi 1 True" }, menu.GetComponentsInChildren<Dialog_View>()
            .Select(v => $"{T(v, "oponentName")} {T(v, "lastMsg")} {T(v, "amountNewMsg")} {Badge(v, "amountNewMsg")}"));
        string Hm(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.ToString("HH:mm"); // the newest message's time
        Assert.Equal(new[] { "Bob Rematch? " + Hm(D3), "Carol Smith Thanks " + Hm(D1 + 1), "Dave Hi " + Hm(D3 + 1) }, person.GetComponentsInChildren<ChatMessage_View>().Select(v => $"{T(v, "oponentName")} {T(v, "Msg")} {T(v, "time")}"));
        Host.NoExceptions();
    }

    [Fact]
    public void NewCountIsTheirUnreadSinceMyLastMessageWhenIAmReceiver()
    {
        // In k3, "x" comes before p1's "y" and "w" is already read, so only "z" counts. In k4, p4
        // is the receiver, so p1 gets no count and the dialog is read.
        knocks = new[] { Bob(), K("k3", "p1", P("p4"), M("x", D1, "p4", false, P("p4")), M("y", D1, "p1", false, P("p4")), M("z", D3, "p4", false, P("p4")),
            M("w", D3, "p4", true, P("p4"))), K("k4", "p4", P("p4"), M("v", D1, "p4", false, P("p4"))) };
        host.Start();
        // knockList keeps the order of the knocks array.
        Assert.Equal(new[] { "2 False", "1 False", "0 True" }, KnockModule.inst.knockList.Select(k => k.newAmount + " " + k.read));
    }

    [Fact]
    public void OnlyVisibleMessagesShowAndSendingGoesToTheOtherPlayer()
    {
        knocks = new[] { Carol(), K("k3", "p1", P("p4"), M("Quest done", D1, "p1", true, "p4")), Bob() };
        // One minute past the local midnight after D3's day is under 24 hours after D3 yet on a
        // new date, so a date line must still appear.
        long night = new DateTimeOffset(DateTimeOffset.FromUnixTimeMilliseconds(D3).LocalDateTime.Date.AddDays(1).AddMinutes(1)).ToUnixTimeMilliseconds(); // the next day, under 24 hours on
        ((JArray)knocks[0]["msgs"]).Add(M("Night", night, "p3", true, P("p3")));
        Open();
        // k3 holds only a message visible for p4, so it gets no row. Rows()[1] is Carol's.
        Assert.Equal("2 frame_gold", Rows().Length + " " + ((Image)Host.Get(Rows()[1], "avatarFrame")).sprite.name);

        Show(1);
        Assert.Equal("Chat with Carol Smith", Top());
        Assert.Equal(new[] { Day(D1), "Mine:Good luck!", Day(D3), "Theirs:wink", Day(night), "Theirs:Night" }, Shown());
        // Everything in Carol's dialog is already read, so opening it sends no ReadKnock.
        Assert.Equal("", Ids("ReadKnock"));
        // An empty text sends nothing; the only send below is the sticker.
        Say("");
        // The grid's first button is the only sticker, WinkingFace. It is sent as the text
        // "(WinkingFace)".
        StickerController.Instance.StickersGrid.transform.GetChild(0).GetComponent<Button>().onClick.Invoke(); host.Frames(5);
        Assert.Equal("k2 p3 (WinkingFace)", Sends());
        Assert.Equal("Mine:wink", Shown().Last());
        Host.NoExceptions();
    }

    /// <summary>
    /// A GameSparks script message with extCode msg_Notif carries the knock id and the new message.
    /// </summary>
    void Push(string id, JObject msg) { GS.DeliverMessage(new JObject { ["@class"] = ".ScriptMessage", ["extCode"] = "msg_Notif", ["data"] = new JObject { ["_id"] = id, ["data"] = msg } }.ToString()); host.Frames(5); }

    [Fact]
    public void PushesUpdateListOpenConversationAndBlinkers()
    {
        Open();
        // p3 is in the current game, so a message from p3 must also light the in-game chat
        // blinker.
        SessionsController.Instance.currentGame = new() { challenger = new() { _id = "p3" }, oponent = new() { _id = "p1" } };
        Show(0);
        Assert.False(blink.activeSelf || gameBlink.activeSelf);

        Push("k2", M("Hello?", D3 + 90000, "p3", false, P("p3")));
        Assert.Equal("Carol S. 1 Hello?", List()[0]);
        Assert.True(blink.activeSelf && menuBlink.activeSelf && gameBlink.activeSelf);

        Push("k1", M("Ready!", D3 + 90000, "p2", false, P("p2")));
        Assert.Equal("Theirs:Ready!", Shown().Last());
        // k1 is open, so a message pushed into it is marked read at once, giving a second
        // ReadKnock for k1.
        Assert.Equal("k1 k1", Ids("ReadKnock"));

        // A Firebase push with msg_ID opens that dialog and reads it.
        FirebaseMessaging.StandInDeliverMessage(new Dictionary<string, string> { ["msg_ID"] = "k2" }); host.Frames(5);
        Assert.Equal("Chat with Carol Smith Theirs:Hello?", Top() + " " + Shown().Last());
        Assert.Equal("k1 k1 k2", Ids("ReadKnock"));
        Host.NoExceptions();
    }

    [Fact]
    public void SearchNeedsThreeLettersAndDialogsAreWrittenRemovedOrBanned()
    {
        Host.AlertPrefab();
        host.Answers["FindByName"] = new { scriptData = new { opponents = new[] { Player("p4") } } };
        host.Answers["Add2List"] = new { scriptData = new { white = new string[0], black = new[] { "p2" } } };
        Open();
        var found = (Transform)Host.Get(knocker, "userSearchparent");
        knocker.FindByNameChat("Dav"); host.Frames(2);
        found.GetComponentsInChildren<Candidate>().Single().Write();
        // Fewer than three letters clears the results and sends no request, as the single
        // FindByName call shows.
        knocker.FindByNameChat("Da"); host.Frames(2);
        Assert.Equal(0, found.childCount);
        Assert.Equal("Dav", (string)Assert.Single(host.Sent("FindByName"))["name"]);
        Assert.Equal("Chat with Dave", Top());
        Say("Hello Dave");
        // A dialog started from search has no id yet, so the send carries an empty one.
        Assert.Equal(" p4 Hello Dave", Sends());
        Assert.Equal(new[] { "Bob 2 Are you ready for a ...", "Dave - Hello Dave", "Carol S. - wink" }, List());

        // Rows are Bob, Dave, Carol here, so this removes Carol's dialog and bans Bob. The ban
        // also removes k1, which gives "k2 k1".
        Rows()[2].RemoveChat();
        Rows()[0].Ban(); host.Frames(3);
        Assert.Equal("p2 black", Ids("Add2List") + " " + host.Sent("Add2List")[0]["lType"]);
        Assert.Equal(new[] { "p2" }, UserManager.Instance.extra.black);
        Assert.Equal("k2 k1", Ids("RemoveKnock"));
        Assert.Equal(new[] { "Dave - Hello Dave" }, List());
        Assert.Equal("The player was added to your block list.", Host.AlertText());
        Host.NoExceptions();
    }
}
