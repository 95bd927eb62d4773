/*
 * Checks the account features against a back end scripted through host.Answers: registration and
 * name checks, avatar and background uploads, Facebook linking, profiles with statistics and
 * comparison, profile editing and frames, advantages, friend and block lists, settings and UI
 * language. The constructor stores the account's extra data, three other players and timed goods,
 * and it sets answers keyed by request name that read and change that same data, so a later
 * request sees what an earlier one changed. Views are built the way the Inspector fills a scene:
 * View, Prefab and Profile create the objects, and Fill and Make give every empty serialized UI
 * field a child holding its component. Tests that move pictures start a local HttpListener through
 * Serve, and Uploads also sets IMAGE_PICKER_FILE to a generated gallery PNG. Assertions read the
 * views' texts and states and the requests that host.Sent lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Unity;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using SmartLocalization;
using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Galranix.Tests;

/// <summary>Jobs 3-8, 24: registration, avatar, Facebook, profiles, editing, frames, friends and blocks, settings, language.</summary>
public class AccountTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so every test gets its own Host,
    /// player table, POST list and served bytes, and Dispose runs after each one.
    /// </summary>
    readonly Host host = new Host();
    readonly Dictionary<string, JObject> players = new();
    /// <summary>
    /// Bodies of POST requests to the local server, in arrival order; the server thread adds to
    /// this list under a lock on it.
    /// </summary>
    readonly List<byte[]> posts = new();
    /// <summary>
    /// What the local server returns for every request that is not a POST; it stays empty until
    /// Pictures_FromCacheOrUpload_DefaultByGender sets a PNG.
    /// </summary>
    byte[] served = new byte[0];
    HttpListener http;
    /// <summary>
    /// Unix time in seconds; the goods' expiry times below are in milliseconds, hence the
    /// multiplications by 1000.
    /// </summary>
    const long Now = 1765000000;
    /// <summary>
    /// The stored answer to the account details request; tests change it in place, so every later
    /// answer carries the change.
    /// </summary>
    JObject Account => (JObject)host.Answers[".AccountDetailsRequest"];
    JObject Extra => (JObject)Account["scriptData"]["extra"];

    // Back end data: me, Bob (two languages, offline), Eve (blocked, online), Dana; goods: voc, two frames (one expired).
    public AccountTests()
    {
        // Replace makes these arrays overwrite the ones already in the data, where Json.NET's
        // default would append to them.
        Extra.Merge(JObject.FromObject(new
        {
            gender = "male", games = 25, last5scores = new[] { 3000, 3000, 3000, 3000, 1000 }, medals = new { w5 = 1, stars = 2 },
            trophies = new { NormalGamer = 1 }, white = new[] { "p2" }, black = new[] { "p3" }, statistics = new { en = Stat(3, 6, 3, 0, 0, 20, 150) }
        }), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        // The same JObject as the account's extra, so p1's profile follows the name, gender and
        // list changes made through the answers below.
        players["p1"] = Extra;
        // Bob's last five scores sum to 2000 + 1500 + 1800 + 1000 + 1700 = 8000, in the Good band
        // of LevelThresholds_SumOfLastFiveScores, while the account's 4 × 3000 + 1000 = 13000 is
        // Master.
        players["p2"] = Player("p2", "Bob Brown", false);
        players["p2"].Merge(JObject.FromObject(new { games = 12, last5scores = new[] { 2000, 1500, 1800, 1000, 1700 }, medals = new { w5 = 2, tactic = 1, stars = 1 },
            trophies = new { GoodGamer = 1 }, statistics = new { en = Stat(6, 10, 2, 1, 1, 40, 300), ru = Stat(1, 4, 3, 0, 0, 55, 250) } }));
        players["p3"] = Player("p3", "Eve", true);
        players["p4"] = Player("p4", "Dana", false);
        // voc expires 37800 s (10.5 h) after Now, frame_gold 181800 s (50.5 h) after it, and
        // frame_silver 3600 s before it, so gold is the only unexpired frame.
        Account["scriptData"]["vg"] = JObject.FromObject(new { voc = (Now + 37800) * 1000, frame_gold = (Now + 181800) * 1000, frame_silver = (Now - 3600) * 1000 });
        host.Answers["GetSomeData"] = On(r => new { scriptData = new { @object = players[(string)r["objectId"]] } });
        // Answers with every player whose displayName starts with the requested name, so "Dan"
        // finds Dana and "Bob" finds Bob Brown.
        host.Answers["FindByName"] = On(r => new { scriptData = new { opponents = players.Values.Where(p => ((string)p["displayName"]).StartsWith((string)r["name"])) } });
        host.Answers[".ChangeUserDetailsRequest"] = On(r => { Account["displayName"] = Extra["displayName"] = r["displayName"]; return new { }; });
        host.Answers["SetGender"] = On(r => { Extra["gender"] = r["gender"]; return new { }; });
        // Appends the id to the list named by lType ("white" or "black" in the data) and answers
        // with both lists.
        host.Answers["Add2List"] = On(r => { List(r).Add(r["_id"]); return new { scriptData = new { white = Extra["white"], black = Extra["black"] } }; });
        // Removes the first entry equal to the id and answers with what is left; First throws if
        // that list does not hold the id.
        host.Answers["RFromList"] = On(r => { List(r).First(x => (string)x == (string)r["_id"]).Remove(); return new { scriptData = new { list = List(r) } }; });
        // These requests only need a reply, so an empty object answers each of them.
        foreach (string key in new[] { "OnFrameChanged", "OnFacebookRegistration", "OnUiLanguageChanged" }) host.Answers[key] = new { };
    }

    /// <summary>
    /// Closing the listener makes the server loop's blocking GetContext throw, which ends that
    /// task; the picker variable is cleared so that no later test gets the gallery image.
    /// </summary>
    public void Dispose() { http?.Close(); Environment.SetEnvironmentVariable("IMAGE_PICKER_FILE", null); }

    JArray List(JObject request) => (JArray)Extra[(string)request["lType"]];

    /// <summary>
    /// Gives a lambda the delegate type Func&lt;JObject, object&gt;, since C# cannot convert a
    /// lambda to plain object; the answer receives the request as a JObject.
    /// </summary>
    static Func<JObject, object> On(Func<JObject, object> answer) => answer;

    /// <summary>
    /// Builds one language's statistics with the back end's field names: games becomes gamesPlayed
    /// and lostTime becomes lostTimeLimit.
    /// </summary>
    static object Stat(int won, int games, int lostPoints, int lostTime, int lostLeft, int bestMove, int bestGame) =>
        new { won, gamesPlayed = games, lostPoints, lostTimeLimit = lostTime, lostLeft, bestMove, bestGame };

    /// <summary>
    /// A player with no recent scores, medals, trophies or statistics; lastSeen is a fixed time in
    /// milliseconds.
    /// </summary>
    static JObject Player(string id, string name, bool online) => JObject.FromObject(new
    {
        _id = id, displayName = name, isOnline = online, lastSeen = 1764990000000, last5 = new[] { 1, 0, 1 }, last5scores = new int[0], medals = new { }, trophies = new { }, statistics = new { }
    });

    // As the Inspector sets a scene or prefab: each empty serialized UI field gets a child holding its component.
    static void Fill(object target, Transform at, int depth = 0)
    {
        // Walks the target's type and its base types, stopping at the first type from the
        // UnityEngine stub assembly or at object, so only fields that game or test types declare
        // are set. Only null or empty fields are set, which keeps whatever a preset or Host.Set
        // placed before the call.
        for (Type type = target.GetType(); type.Assembly != typeof(MonoBehaviour).Assembly && type != typeof(object); type = type.BaseType)
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // The same choice as Unity's serializer: public fields, or fields marked
                // SerializeField.
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                // e is the element type of an array or the first type argument of a generic type
                // such as List<T>, and null for any other field.
                Type t = f.FieldType, e = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
                object v = f.GetValue(target);
                // An unset Sprite gets a 1x1 sprite whose texture is named after the field.
                if (t == typeof(Sprite) && v == null) f.SetValue(target, Sprite.Create(new Texture2D(1, 1) { name = f.Name }, new Rect(0, 0, 1, 1), Vector2.zero));
                else if ((t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) && v as UnityEngine.Object == null) f.SetValue(target, Make(t, at, f.Name, depth));
                else if (e != null && (e == typeof(GameObject) || typeof(Component).IsAssignableFrom(e)) && ((IList)v).Count == 0)
                {
                    // An empty array or list of GameObjects or components gets three new children,
                    // named after the field with 0, 1 and 2 appended.
                    Array items = Array.CreateInstance(e, 3);
                    for (int i = 0; i < 3; i++) items.SetValue(Make(e, at, f.Name + i, depth), i);
                    // A list is built by passing the array to the list type's constructor, which
                    // accepts any IEnumerable of the element type.
                    f.SetValue(target, t.IsArray ? items : Activator.CreateInstance(t, items));
                }
                else if (v != null && t.Namespace == "Galranix" && t.IsClass) Fill(v, at, depth);
            }
    }

    static object Make(Type t, Transform at, string name, int depth)
    {
        // The child takes the field's name with its first letter upper-cased, so playerName gives
        // PlayerName.
        var go = new GameObject(char.ToUpper(name[0]) + name.Substring(1));
        go.transform.SetParent(at);
        if (t == typeof(GameObject)) return go;
        // A Transform field gets the new object's own transform, because a GameObject already has
        // one and cannot take a second.
        Component c = t == typeof(Transform) ? go.transform : go.AddComponent(t);
        // Components from the game's assembly get their own fields filled, but only down to depth
        // 2, which stops the recursion after two nested levels.
        if (t.Assembly == typeof(GLOBAL).Assembly && depth < 2) Fill(c, go.transform, depth + 1);
        return c;
    }

    /// <summary>
    /// An object from Engine.Prefab with T added and its fields filled; tests put it into the
    /// prefab fields that views instantiate from.
    /// </summary>
    static T Prefab<T>() where T : Component { T c = Engine.Prefab(typeof(T).Name).AddComponent<T>(); Fill(c, c.transform); return c; }

    static T View<T>(string name, Action<T> preset = null) where T : Component
    {
        var go = new GameObject(name);
        // The object stays inactive while the component is added, preset runs and Fill sets the
        // fields, so the life-cycle calls that come with SetActive(true) see a fully wired view.
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        T view = go.AddComponent<T>();
        preset?.Invoke(view);
        Fill(view, go.transform);
        go.SetActive(true);
        return view;
    }

    // The "uProfile" prefab that UserProfile_view.Instance loads.
    static void Profile()
    {
        GameObject p = Engine.Prefab("uProfile");
        p.AddComponent<RectTransform>();
        var view = p.AddComponent<UserProfile_view>();
        // These two prefab fields are set before Fill, which leaves set fields alone, so they hold
        // filled FromPocket and Adventage_View prefabs rather than plain children.
        Host.Set(view, "langPrefab", Prefab<FromPocket>());
        Host.Set(view, "prefab", Prefab<Adventage_View>());
        Fill(view, p.transform);
        // Each language parent gets a FromPocket child named All as its first child, so it comes
        // first in GetComponentsInChildren, as tabs[0] in the tests.
        foreach (string parent in new[] { "langParent", "compareLangParent" }) Make(typeof(FromPocket), (Transform)Host.Get(view, parent), "All", 0);
        Get<GameObject>(view, "panelPlayerStatistics").AddComponent<VerticalLayoutGroup>();
        // The Play button that Blocked_PlayerNotPlayable_ListsFollowBackEnd finds under
        // otherPlayer.
        Host.Add<Button>(Get<GameObject>(view, "otherPlayer").transform, "Play");
        Resources.Register("uProfile", view);
    }

    static T Get<T>(object target, string field) => (T)Host.Get(target, field);

    // The upload URL's and the pictures' web server, on a free local port.
    string Serve()
    {
        // Binding to port 0 lets the system choose a free port. The probe is then stopped so the
        // HttpListener can take that port, because an HttpListener prefix needs an explicit port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        http = new HttpListener();
        http.Prefixes.Add(url);
        http.Start();
        Task.Run(() =>
        {
            try
            {
                // GetContext blocks until the next request, and the loop's third part closes each
                // response once it is handled. A POST body of up to 1 << 24 bytes (16 MiB) is
                // kept, and any other request gets the served bytes. When Dispose closes the
                // listener, GetContext throws and the empty catch ends the task.
                for (HttpListenerContext c; (c = http.GetContext()) != null; c.Response.Close())
                    if (c.Request.HttpMethod != "POST") c.Response.OutputStream.Write(served);
                    else lock (posts) posts.Add(new BinaryReader(c.Request.InputStream).ReadBytes(1 << 24));
            }
            catch { }
        });
        return url;
    }

    void Uploads()
    {
        string url = Serve();
        int n = 0;
        // Each upload URL request gets the next name, up1 then up2. Job4 expects the avatar cached
        // under that name, as icons/up1.
        host.Answers[".GetUploadUrlRequest"] = On(r => new { url = url + "upload/up" + ++n + "?sig=1" });
        var t = new Texture2D(400, 300);
        // Pixel i is at column i % 400 and row i / 400, and it gets red = column / 255 and green =
        // row / 255, so a pixel's colour shows where in the gallery image it came from.
        t.SetPixels(Enumerable.Range(0, 400 * 300).Select(i => new Color(i % 400 / 255f, i / 400 / 255f, 0.5f)).ToArray());
        string path = Path.Combine(Application.persistentDataPath, "gallery.png");
        File.WriteAllBytes(path, ImageConversion.EncodeToPNG(t));
        Environment.SetEnvironmentVariable("IMAGE_PICKER_FILE", path);
        Host.Add<ImageLoader>(null, "ImageLoader");
    }

    /// <summary>
    /// Each check sleeps 2 ms, so the server and download threads get real time between checks;
    /// 3000 is the limit handed to host.Until.
    /// </summary>
    void Wait(Func<bool> done) => host.Until(() => { Thread.Sleep(2); return done(); }, 3000);

    /// <summary>
    /// Latin-1 maps each byte to one char, so a PNG's bytes can be searched for as a substring of a
    /// multipart body.
    /// </summary>
    static string Latin(byte[] bytes) => Encoding.Latin1.GetString(bytes);

    static string[] Texts(params Text[] texts) => texts.Select(t => t.text).ToArray();

    /// <summary>
    /// Single throws unless exactly one such request was sent, so every use also checks that count.
    /// </summary>
    string Sent1(string key, string field) => (string)host.Sent(key).Single()[field];

    [Fact]
    public void Job3_RegisterChecksNameSendsGenderAndName_TopBarShowsAccount()
    {
        // An empty display name is expected to show the login screen.
        Account["displayName"] = Extra["displayName"] = "";
        host.Start();
        var bar = View<User_View>("TopBar");
        Assert.True(bar.loginScreen.activeSelf);
        bar.SetName("Carol Ann"); host.Frames(2); // the first word
        bar.GenderIsMale("female");
        bar.Send(); host.Frames(4);

        // The chosen gender is sent, and so is only the first word of the typed name.
        Assert.Equal(new[] { "female", "Carol" }, new[] { Sent1("SetGender", "gender"), Sent1(".ChangeUserDetailsRequest", "displayName") });
        Assert.False(bar.loginScreen.activeSelf);
        Assert.Equal(new[] { "Carol", "500", "40", "2", "3", "1", "Slots: 2/5" },
            Texts(bar.playerName, bar.coinsAmount, bar.diamondsAmount, bar.paperAmount, bar.rocksAmount, bar.scissorsAmount, bar.SlotsAmount));
        Assert.StartsWith("defava_female", bar.playerAvatars[2].texture.name);
        Assert.Equal("true", PlayerPrefs.GetString(Constants.PP_LanguageUpdatedOnce)); // the back end took the language
        Host.NoExceptions();
    }

    [Fact]
    public void Job4_AvatarCroppedShownUploadedCached_BackgroundUploaded()
    {
        host.Start();
        Uploads();
        var bar = View<User_View>("TopBar"); host.Frames(1);
        bar.PickAvatar(); host.Until(() => bar.playerAvatars[0].texture.width == 256);
        var picked = (Texture2D)bar.playerAvatars[0].texture;
        var corner = picked.GetPixels()[0];
        // A 256-pixel square whose corner colour is 72, 22: (400 − 256) / 2 = 72 and (300 − 256) /
        // 2 = 22. This fits the centred 256 × 256 part of the 400 × 300 gallery image, taken
        // without scaling.
        Assert.Equal(new[] { 256, 72, 22 }, new[] { picked.height, (int)Math.Round(corner.r * 255), (int)Math.Round(corner.g * 255) });
        // up1 is the first upload name, and the cache file must hold exactly the PNG encoding of
        // the shown avatar.
        string cache = Path.Combine(Application.persistentDataPath, "icons", "up1"); Wait(() => File.Exists(cache));
        byte[] png = ImageConversion.EncodeToPNG(picked);
        Assert.Equal(png, File.ReadAllBytes(cache));
        // The first POST carries that PNG as a file part named icon.png.
        Assert.True(Latin(posts[0]).Contains(Latin(png)) && Latin(posts[0]).Contains("filename=icon.png"));

        Extra["icon"] = "up1";
        // With the account's icon now up1, the upload-complete message is expected to put the same
        // texture object into the second avatar slot, without asking the back end for the upload's
        // URL.
        GS.DeliverMessage("{\"@class\":\".UploadCompleteMessage\"}"); host.Frames(4);
        Assert.Same(picked, bar.playerAvatars[1].texture);
        Assert.Empty(host.Sent(".GetUploadedRequest"));

        var editor = View<ProfileEditor>("Editor");
        editor.SetName("Fay Lee"); host.Frames(2); // only the first word is checked, and it is too short
        Assert.Empty(host.Sent("FindByName"));
        editor.SetBackground(); host.Until(() => editor.background != null);
        // Applying the editor uploads the background as the second POST, as bg.png, and the shown
        // background is 154 × 154.
        editor.Apply(); Wait(() => posts.Count == 2);
        Assert.Equal(new[] { 154, 154 }, new[] { editor.bg.texture.width, editor.bg.texture.height });
        Assert.Contains("filename=bg.png", Latin(posts[1]));
        Host.NoExceptions();
    }

    [Fact]
    public void Job5_FacebookConnectSendsTokenAndRegisters_LogOutUnlinksAndReloads()
    {
        host.Answers[".FacebookConnectRequest"] = On(r => { Extra["fb_id"] = "fb1"; return new { newPlayer = true, userId = "p1" }; });
        host.Answers["OnFacebookLogout"] = On(r => { Extra["fb_id"] = ""; return new { }; });
        host.Start();
        var bar = View<User_View>("TopBar");
        var settings = View<BottomSettings>("Settings");
        settings.Init(null);
        bar.FaceBookConnect(); host.Frames(2);
        // Without a Facebook token nothing is sent, and the settings keep the off state.
        Assert.Empty(host.Sent(".FacebookConnectRequest"));
        Assert.True(settings.facebookOff.activeSelf);
        FB.StandInToken = "tok";
        // Account loads are counted before connecting, since start-up has already made some; the
        // check below wants exactly two more.
        int loads = host.Sent(".AccountDetailsRequest").Count;
        bar.FaceBookConnect(); host.Frames(4);
        Assert.Equal("tok", Sent1(".FacebookConnectRequest", "accessToken"));
        Assert.Equal(new[] { 1, 1, loads + 2 }, new[] { "OnFacebookLogin", "OnFacebookRegistration", ".AccountDetailsRequest" }.Select(k => host.Sent(k).Count));
        Assert.True(settings.facebookOn.activeSelf && !settings.facebookOff.activeSelf);

        int logins = host.Sent(".DeviceAuthenticationRequest").Count;
        // Disconnecting is expected to log out of Facebook, send OnFacebookLogout, authenticate
        // the device again, load the account once more and end in the menu scene.
        settings.DisconnectFB(); host.Frames(5);
        Assert.False(FB.IsLoggedIn || UserManager.fb_logged);
        Assert.Equal(Constants.MenuScene, SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { 1, logins + 1, loads + 3 }, new[] { "OnFacebookLogout", ".DeviceAuthenticationRequest", ".AccountDetailsRequest" }.Select(k => host.Sent(k).Count));
        Host.NoExceptions();
    }

    [Fact]
    public void Job6_ProfileShowsPlayer_CompareShowsBothAndBars()
    {
        host.Start();
        Profile();
        UserProfile_view.ShowProfile("p2"); host.Frames(3);
        var view = UserProfile_view.instance;
        UserInfoStats s = view.currentUserShow, me = view.myInfo, op = view.oponentInfo;
        // Bob Brown is expected as Bob B., and his score sum of 8000 as Good.
        Assert.Equal(new[] { "Bob B.", "Good" }, Texts(s.usernameTxt, s.playerLevelTxt)); // its statistics: Statistics_AllLanguagesOrOne
        Assert.Equal("<color=#13618d>Last seen</color>\n" + DateTimeOffset.FromUnixTimeMilliseconds(1764990000000).LocalDateTime.ToString("dd.MM.yyyy - HH:mm"), s.lastVisitTime.text);
        // Bob's medals w5 = 2 and tactic = 1, no wins25, and his GoodGamer trophy as 1; because
        // wins25 is 0, its icon takes the grey sprite.
        Assert.Equal(new[] { "2", "1", "0", "1" }, Texts(s.wins5.amountTxt, s.tactic.amountTxt, s.wins25.amountTxt, s.goodPlayer.amountTxt));
        Assert.Equal(new[] { s.wins5.activeSprite, s.wins25.greySprite }, new[] { s.wins5.icon.sprite, s.wins25.icon.sprite });
        // stars = 1 lights only the first of the three star images.
        Assert.Equal(new[] { true, false, false }, s.starsImg.Select(g => g.activeSelf));
        Assert.Equal("7/15", s.showingLeft.text);

        view.CompareScreen(); host.Frames(2);
        Assert.Equal(new[] { "Alice", "Master", "5/30", "Bob B.", "Good", "7/15" },
            Texts(me.usernameTxt, me.playerLevelTxt, me.showingLeft, op.usernameTxt, op.playerLevelTxt, op.showingLeft));
        // My w5 count of 1 is shown beside Bob's 2.
        Assert.Equal(new[] { "1", "2" }, Texts(me.wins5.amountTxt, me.wins5.amount2Txt));
        // Win shares: mine 3 / 6 = 50%, Bob's (6 + 1) / (10 + 4) = 7 / 14 = 50%. Time-out losses:
        // mine 0 / 6 = 0%, Bob's 1 / 14 ≈ 7%.
        Assert.Equal(new[] { "50%", "50%", "0%", "7%" }, Texts(me.winsShare, op.winsShare, me.loseTimeOutPercentTxt, op.loseTimeOutPercentTxt));
        Assert.Equal(0.5f, view.winBar.anchorMax.x, 3);
        Assert.Equal(0.18f, view.timeOutBar.anchorMax.x, 3);
        Host.NoExceptions();
    }

    [Fact]
    public void Job7_EditSendsNameAvatarBackgroundFrame_AdvantagesListed()
    {
        host.Start();
        Uploads();
        Profile();
        UserProfile_view.ShowProfile("p1"); host.Frames(3);
        var view = UserProfile_view.instance;
        view.EditProfile();
        view.SetName("Dora"); host.Frames(2);
        view.PickAvatar(); host.Until(() => view.avatarTexture != null);
        view.SetBackground(); host.Until(() => view.background != null);
        view.NextFrame();
        view.Apply(); host.Frames(1);
        Assert.Single(host.Sent(".GetUploadUrlRequest")); // one upload at a time
        Wait(() => posts.Count == 2);
        host.Frames(3);

        // The new name is sent and shown, and one NextFrame step from no frame chooses gold.
        Assert.Equal(new[] { "Dora", "Dora", "gold" }, new[] { Sent1(".ChangeUserDetailsRequest", "displayName"), view.currentUserShow.usernameTxt.text, Sent1("OnFrameChanged", "newFrameName") });
        Texture avatar = view.currentUserShow.avatar.texture, bg = Get<RawImage>(view, "bgRenderer").texture;
        Assert.Equal(new[] { 208, 208, 400, 104 }, new[] { avatar.width, avatar.height, bg.width, bg.height });
        // The avatar and background go up one after the other, the icon first.
        Assert.True(Latin(posts[0]).Contains("filename=icon.png") && Latin(posts[1]).Contains("filename=bg.png"));
        Assert.True(view.currentUserShow.avatarFrame.enabled && view.currentUserShow.avatarFrame.sprite.name == "gold");

        view.ShowAdventages(); host.Frames(1);
        Adventage_View[] goods = Get<Transform>(view, "advParent").GetComponentsInChildren<Adventage_View>();
        // ?? takes the icon's sprite name wherever productName.text is null.
        Assert.Equal(new[] { "Dictionary help 10h", "gold 50h" }, goods.Select(a => (a.productName.text ?? a.productIcon.sprite.name) + " " + a.productDuration.text));
        Assert.True(Get<GameObject>(view, "activeAdventage").activeSelf);
        Host.NoExceptions();
    }

    [Fact]
    public void Job8_FriendAndBlockListsShown_AddRemoveSent()
    {
        Host.AlertPrefab();
        host.Start();
        var lists = View<BottomFriedsList>("Lists", l => { Host.Set(l, "candidate", Prefab<Candidate>()); Host.Set(l, "candidateSearch", Prefab<Candidate>()); });
        Transform list = Get<Transform>(lists, "listParent"), found = Get<Transform>(lists, "searchListParent");
        Func<Transform, string[]> names = parent => parent.GetComponentsInChildren<Candidate>().Select(c => c.username.text).ToArray();
        // Init is expected to list the friends, here only Bob; ShowFriends(false) then shows the
        // block list, which holds Eve.
        lists.Init(null); host.Frames(2);
        Assert.Equal(new[] { "Bob Brown" }, names(list));
        lists.ShowFriends(false); host.Frames(2);
        Assert.Equal(new[] { "Eve" }, names(list));

        // Two letters send no search, but three letters do.
        lists.SetListSearchName("Da");
        Assert.Empty(host.Sent("FindByName"));
        lists.SetListSearchName("Dan"); host.Frames(2);
        Assert.Equal(new[] { "Dana" }, names(found));
        lists.ShowFriends(true);
        // Adding Dana from the search results sends her id with list type white, and the friend
        // list then shows her after Bob.
        found.GetComponentInChildren<Candidate>().AddToFriendList(); host.Frames(3);
        Assert.Equal(new[] { "p4", "white" }, new[] { "_id", "lType" }.Select(k => Sent1("Add2List", k)));
        Assert.Equal("The player was added to your friends.", Host.AlertText());
        Assert.Equal(new[] { "Bob Brown", "Dana" }, names(list));

        // Removing the first friend, Bob, sends p2 and leaves only Dana.
        list.GetComponentInChildren<Candidate>().Remove(); host.Frames(3);
        Assert.Equal(new[] { "p2", "white" }, new[] { "_id", "lType" }.Select(k => Sent1("RFromList", k)));
        Assert.Equal(new[] { "Dana" }, names(list));
        Host.NoExceptions();
    }

    [Fact]
    public void Job24_SettingsMuteConsentCellValues_LanguageRetextsScreen()
    {
        Host.AlertPrefab();
        host.Start();
        var settings = View<BottomSettings>("Settings", s => s.langPrefab = Prefab<FromPocket>());
        settings.Init(null);
        var login = View<LoginScreen>("Login", l => l.langPrefab = Prefab<FromPocket>());
        Text title = Host.Add<LocalizedText>(host.Canvas.transform, "Title").GetComponent<Text>();
        // A LocalizedText with key Profile/InGame reads Online in English and В игре after the
        // switch to Russian.
        title.GetComponent<LocalizedText>().localizedKey = "Profile/InGame"; host.Frames(2);
        Assert.Equal("Online", title.text);

        settings.Mute(true);
        Assert.True(settings.MuteOff.activeSelf && !settings.MuteOn.activeSelf && SoundManager.instance.source.mute);
        settings.SetConsent();
        // Consent changes only once the alert is confirmed.
        Assert.Equal("The change takes effect after a restart. Continue?", Host.AlertText());
        Assert.False(AdsManager.consent);
        Host.ShownAlert().Confirm();
        Assert.True(AdsManager.consent);
        // 0 turns cell values off and is stored under PP_CellValues; the default 1 passed to
        // GetInt would show if nothing were stored.
        settings.SetCellValuesDisplay(0);
        Assert.True(settings.CellValuesOff.activeSelf && !settings.CellValuesOn.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt(Constants.PP_CellValues, 1));

        var tabs = settings.langParent.GetComponentsInChildren<FromPocket>();
        // The second settings tab is Russian: it loads ru-RU, re-texts the title, marks the tab
        // active and reports ru to the back end.
        tabs[1].btn.onClick.Invoke();
        Assert.Equal("ru-RU", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        Assert.Equal(new[] { "В игре", "Русский" }, Texts(title, tabs[1].label.GetComponent<Text>()));
        Assert.True(tabs[1].activeState.activeSelf && !tabs[0].activeState.activeSelf);
        Assert.Equal("ru", (string)host.Sent(Constants.OnUiLanguageChanged).Last()[Constants.NewUiLanguage]);

        var loginTabs = login.langParent.GetComponentsInChildren<FromPocket>();
        // The first tab of the login screen switches back to English and stores en-US under
        // UILANG.
        loginTabs[0].btn.onClick.Invoke();
        Assert.Equal(new[] { "Online", "en-US" }, new[] { title.text, PlayerPrefs.GetString("UILANG") });
        Assert.True(loginTabs[0].activeState.activeSelf && !loginTabs[1].activeState.activeSelf);
        Assert.Equal(new[] { "Settings", "Login" }, new[] { settings.name, login.name });
        Host.NoExceptions();
    }

    [Fact]
    public void NameChecks_TooShortTakenFree()
    {
        host.Start();
        var bar = View<User_View>("TopBar");
        Profile();
        var view = UserProfile_view.Instance;
        // In the top bar, Al is too short and sends no search, Bob matches Bob Brown, and Carol is
        // free, which makes two FindByName requests in all.
        foreach (var (name, shown) in new[] { ("Al", "True False False"), ("Bob", "False True False"), ("Carol", "False False True") })
        {
            bar.SetName(name);
            host.Frames(2);
            Assert.Equal(shown, string.Join(" ", bar.smallUsernameGO.activeSelf, bar.notUniqueName.gameObject.activeSelf, bar.enterBtn.gameObject.activeSelf));
        }
        Assert.Equal(2, host.Sent("FindByName").Count);

        // the profile editor wants more than three letters, and sends only a free name
        foreach (var (name, shown) in new[] { ("Fay Lee", "False False"), ("Bob", "True False"), ("Dana", "False True"), ("Erin", "False False") })
        {
            // For the editor, Bob with three letters is too short and Dana matches a player, so
            // only the free Erin reaches a name change.
            view.SetName(name);
            host.Frames(2);
            Assert.Equal(shown, string.Join(" ", view.smallUsernameGO.activeSelf, view.notUniqueName.activeSelf));
            view.Apply();
            host.Frames(2);
        }
        Assert.Equal(4, host.Sent("FindByName").Count);
        Assert.Equal("Erin", Sent1(".ChangeUserDetailsRequest", "displayName"));
    }

    [Fact]
    public void LevelThresholds_SumOfLastFiveScores()
    {
        host.Start();
        Profile();
        var bar = View<User_View>("TopBar");
        // Each pair of sums sits just below and then at a boundary: under 5000 is Beginner, from
        // 5000 Average, from 7500 Good, from 10000 Strong and from 12000 Master, while 0 means no
        // stats yet.
        int[] sums = { 0, 1, 4999, 5000, 7499, 7500, 9999, 10000, 11999, 12000, 40000 };
        string[] levels = { "No stats yet", "Beginner", "Beginner", "Average", "Average", "Good", "Good", "Strong", "Strong", "Master", "Master" };
        // The profile and the top bar must put sums into the same bands.
        Assert.Equal(levels, sums.Select(UserProfile_view.Instance.GetPlayerLevel));
        Assert.Equal(levels, sums.Select(bar.GetPlayerLevel));
    }

    [Fact]
    public void Statistics_AllLanguagesOrOne()
    {
        host.Start();
        Profile();
        UserProfile_view.ShowProfile("p2"); host.Frames(3);
        var view = UserProfile_view.instance;
        UserInfoStats s = view.currentUserShow;
        Func<string> shown = () => string.Join(" ", Texts(s.gamesAmountTxt, s.winsAmountTxt, s.winsShare, s.losePointsTxt, s.losePointsPercentTxt,
            s.loseTimeOutTxt, s.loseCapitulationTxt, s.bestGame, s.bestMove));
        // All languages summed: games 10 + 4 = 14, wins 6 + 1 = 7 (50%), points losses 2 + 3 = 5
        // with 5 / 14 ≈ 35.7% shown as 35%, time-outs 1 + 0, left 1 + 0, best game the larger 300,
        // best move the larger 55.
        Assert.Equal("14 7 50% 5 35% 1 1 300 55", shown());
        // Bob's last5 of 1, 0, 1 begins with a win image and then a loss image.
        Assert.Equal(new[] { s.last5.winImage, s.last5.lostImage }, s.last5.winsSet.Take(2).Select(i => i.sprite));
        var tabs = Get<Transform>(view, "langParent").GetComponentsInChildren<FromPocket>();
        tabs[2].btn.onClick.Invoke();
        // The third tab shows ru only: 4 games, 1 win (25%), 3 points losses (75%), best game 250,
        // best move 55; the last-five row is hidden.
        Assert.Equal("4 1 25% 3 75% 0 0 250 55", shown());
        Assert.False(s.last5.winsSet[0].gameObject.activeSelf);
        Assert.True(tabs[2].activeState.activeSelf && !tabs[0].activeState.activeSelf);

        UserProfile_view.ShowProfile("p1"); host.Frames(3);
        Assert.False(s.lastVisitTime.gameObject.activeSelf);
        tabs[2].btn.onClick.Invoke();
        Assert.Equal("0 0 0% 0 0% 0 0 0 0", shown());
    }

    [Fact]
    public void FramesOffered_BoughtAndNotExpired()
    {
        host.Start();
        Profile();
        var view = UserProfile_view.Instance;
        Func<string> frame = () => view.avatarFrameEdit.enabled ? view.avatarFrameEdit.sprite.name : "none";
        view.EditProfile();
        // The empty entry for no frame comes first, then only the bought frames that have not
        // expired: gold is valid, while silver expired an hour before Now.
        Assert.Equal(new[] { "", "gold" }, view.currentAvailableFrames);
        Assert.Equal("none", frame());
        List<string> cycle = new List<string>();
        // Next, next, previous gives gold, none, gold, so the choice wraps round at both ends.
        foreach (Action step in new Action[] { view.NextFrame, view.NextFrame, view.PreviousFrame }) { step(); cycle.Add(frame()); }
        Assert.Equal(new[] { "gold", "none", "gold" }, cycle);
        UserManager.Instance.extra.currentFrame = "gold";
        view.EditProfile();
        Assert.Equal("gold", frame());
        Assert.True(view.nextFrameButton.activeSelf && view.buyFramesButton.activeSelf);

        // Replacing the goods with 15 frames that expired a minute ago leaves nothing to offer and
        // hides the next, previous and buy buttons.
        UserManager.myInfo.virtualGoods = Enumerable.Range(0, 15).ToDictionary(i => "frame_f" + i, i => (Now - 60) * 1000);
        view.EditProfile();
        Assert.Empty(view.currentAvailableFrames);
        Assert.Equal("none", frame());
        Assert.False(view.nextFrameButton.activeSelf || view.previousFrameButton.activeSelf || view.buyFramesButton.activeSelf);

        UserManager.Instance.extra.currentFrame = null; // no frame ever set
        Resources.Register("Store Frame Picker", Engine.Prefab("Picker").AddComponent<StoreFramePicker>().gameObject);
        view.BuyFrame(); host.Frames(1);
        StoreFramePicker.Instance.gameObject.SetActive(false);
        Assert.False(view.currentUserShow.avatarFrame.enabled);
    }

    [Fact]
    public void Advantage_TimeLeftAndColour()
    {
        host.Start();
        var prefab = Prefab<Adventage_View>();
        prefab.colors = new List<Adventage_View.ColorDependency> { new() { tillHours = 24, color = Color.red }, new() { tillHours = 72, color = Color.green } };
        // 10.5 h shows as 10h in red (under the 24 h entry), 50 h 1 min as gold 50h in green
        // (under 72 h), and 30 min 30 s as 0h 30m in red.
        foreach (var (id, left, text, colour) in new[] { ("voc", 10 * 3600 + 1800, "Dictionary help 10h", Color.red),
            ("frame_gold", 50 * 3600 + 60, "gold 50h", Color.green), ("NumCaps", 30 * 60 + 30, "Chip counts on the board 0h 30m", Color.red) })
        {
            Adventage_View a = UnityEngine.Object.Instantiate(prefab, host.Canvas.transform);
            a.SetAdventage(id, (GLOBAL.CurrentTimeSeconds + left) * 1000);
            Assert.Equal(text, (a.productName.text ?? a.productIcon.sprite.name) + " " + a.productDuration.text);
            Assert.Equal(colour, a.productColored.color);
        }
    }

    [Fact]
    public void Pictures_FromCacheOrUpload_DefaultByGender()
    {
        host.Start();
        string url = Serve();
        served = ImageConversion.EncodeToPNG(new Texture2D(3, 5));
        host.Answers[".GetUploadedRequest"] = On(r => new { url = url + "img/" + r["uploadId"] });
        var server = GLOBAL.Instance.currentServer;
        // An empty id gives the default avatar for the given gender.
        Assert.StartsWith("defava_female", server.GetImage("", "female").name);
        Assert.StartsWith("defava_male", server.GetImage("", "male").name);
        string icons = Path.Combine(Application.persistentDataPath, "icons");
        Directory.CreateDirectory(icons);
        // c1 is read from the icons cache as a 4 × 4 image. u1 is not cached, so its URL comes
        // from GetUploadedRequest, and the served 3 × 5 PNG is downloaded and then written to
        // icons/u1.
        File.WriteAllBytes(Path.Combine(icons, "c1"), ImageConversion.EncodeToPNG(new Texture2D(4, 4)));
        Texture2D cached = server.GetImage("c1", "male"), uploaded = server.GetImage("u1", "male");
        Wait(() => uploaded.width == 3 && cached.width == 4);
        Assert.Equal(served, File.ReadAllBytes(Path.Combine(icons, "u1")));
        // A second request for u1 gives the same texture object, whatever the gender, and sends no
        // second GetUploadedRequest.
        Assert.Same(uploaded, server.GetImage("u1", "female"));
        Assert.Equal(new[] { "u1" }, host.Sent(".GetUploadedRequest").Select(r => (string)r["uploadId"]));
    }

    [Fact]
    public void Blocked_PlayerNotPlayable_ListsFollowBackEnd()
    {
        Host.AlertPrefab();
        // This answer empties the whole black list, whatever id is sent.
        host.Answers["RFromList"] = On(r => { ((JArray)Extra["black"]).Clear(); return new { }; });
        host.Start();
        Profile();
        UserProfile_view.ShowProfile("p3"); host.Frames(3);
        var view = UserProfile_view.instance;
        var play = Get<GameObject>(view, "otherPlayer").GetComponentInChildren<Button>();
        // Eve is online and blocked: the profile says Online, Play is off, and both unblock and
        // add-to-friends are shown.
        Assert.Equal("Online", view.currentUserShow.lastVisitTime.text);
        Assert.False(play.interactable);
        Assert.True(view.removeFromBlockGo.activeSelf && view.addToFriendsGo.activeSelf);

        view.RemoveFromBlockList(); host.Frames(2);
        Assert.Empty(UserManager.Instance.extra.black);
        Assert.True(play.interactable && view.addToBlockGo.activeSelf);

        view.AddToBlockList();
        // Play is turned off at once, before host.Frames lets the back end's answer arrive.
        Assert.False(play.interactable);
        host.Frames(2);
        Assert.Equal("black", Sent1("Add2List", "lType"));
        Assert.Equal("The player was added to your block list.", Host.AlertText());
        Assert.True(view.removeFromBlockGo.activeSelf);
    }
}
