/*
 * Drives the chances module and the store through scripted server answers and checks what the
 * player sees and what is sent back. Chances builds the module, its give-away prefab and the alert
 * prefab, and queues answers for the video reward and the give-away. StartStore scripts a product
 * list, owned frames and store prices, registers the store and frame-picker prefabs, and then
 * starts the host. Starting matters: it waits until every product has its store entry before any
 * test opens the store. Each test then acts through public methods, button clicks or the
 * give-away's private Play. It reads the result from sent requests, the alert text and component
 * state, and ends by checking that no exception was logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AppodealAds.Unity.Api;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Galranix.Tests
{
    /// <summary>Jobs 21 and 22: chances (ads, give-away, video reward) and the store (categories, frames, purchases).</summary>
    public class ChancesStoreTests
    {
        /// <summary>
        /// Every test gets a fresh instance of this class, so each test builds its own host,
        /// scripted answers and prefabs.
        /// </summary>
        readonly Host host = new Host();
        // The give-away's buttons call its private Play(move): 0 rock, 1 scissors, 2 paper.
        static readonly MethodInfo play = typeof(GiveAway).GetMethod("Play", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// The two mini-game types are kept as ints because PlayMiniGame takes an int. Chances
        /// casts them back to build the game list.
        /// </summary>
        const int Caps = (int)Minigames.MiniGameType.CapsGiveAway, Monets = (int)Minigames.MiniGameType.MonetsGiveAway;

        /// <summary>
        /// Keys are product ids and values are the price strings the store reports. StartStore
        /// turns each key into a coin or frame good, and registers each value under the key with
        /// the "galranix." prefix.
        /// </summary>
        static readonly Dictionary<string, string> Prices = new Dictionary<string, string>
        {
            ["coins_100"] = "$0.99", ["coins_500"] = "$3.99", ["frame_gold_14"] = "$1.49", ["frame_gold_28"] = "$2.49",
            ["frame_silver_14"] = "$1.99", ["frame_silver_28"] = "$2.99", ["frame_wood_14"] = "$0.99", ["frame_wood_28"] = "$1.79", ["frame_bronze_28"] = "$1.29",
        };

        // The chances module as BottomController opens it; its caps game opens the give-away prefab.
        Minigames Chances(bool start = true)
        {
            // With start false, only the global setup runs, as the odds test needs, and no
            // start-up requests are sent.
            if (start) host.Start(); else host.Global();
            GameObject go = Host.Child(host.Canvas.transform, "Chances");
            go.SetActive(false);
            Minigames m = go.AddComponent<Minigames>();
            (m.PanelVideoLoading = Host.Add<playSound>(go.transform, "Loading").gameObject).SetActive(false);
            m.LoadingLogo = Host.Add<Image>(go.transform, "Logo");
            m.LoadingText = Host.Add<Text>(go.transform, "Phrase");
            m.PowerWaitingReward = Host.Add<Text>(go.transform, "Power");
            // The caps game carries no logo, only the give-away prefab it opens. The coins game
            // carries no prefab, only the logo the loading panel shows.
            m.Games.Add(new Minigames.MiniGame { GameType = (Minigames.MiniGameType)Caps, AdditionalGamePrefab = GiveAwayPrefab() });
            m.Games.Add(new Minigames.MiniGame { GameType = (Minigames.MiniGameType)Monets, Logo = Resources.Load<Sprite>("coinsLogo") });
            go.SetActive(true);
            // Every video reward is answered with 20 coins. The alert text in the tests gets its
            // coin count from this answer.
            host.Answers["videoWatched"] = new { scriptData = new { reward = new { coins = 20 } } };
            // The give-away request gets an empty successful answer; the tests read what was sent,
            // not what came back.
            host.Answers["GAway"] = new { scriptData = new { } };
            AlertPrefab();
            return m;
        }

        static GameObject GiveAwayPrefab()
        {
            Transform p = Engine.Prefab("GiveAway").transform;
            // The helper adds a named child and switches it off. The cap, result, blocker and help
            // objects start hidden and are switched on only by a play.
            Func<Transform, string, GameObject> off = (t, n) => { GameObject c = Host.Child(t, n); c.SetActive(false); return c; };
            Func<string, Text> text = n => Host.Add<Text>(p, n);
            // For a side such as "my " it makes holders named "my rock", "my scissors" and "my
            // paper", each with a hidden cap of the bare name. The list order rock, scissors,
            // paper matches the move numbers Play takes.
            Func<string, List<GameObject>> caps = side => new[] { "rock", "scissors", "paper" }.Select(n => off(Host.Child(p, side + n).transform, n)).ToList();
            GiveAway g = p.gameObject.AddComponent<GiveAway>();
            g.myActiveCaps = caps("my "); g.oponentActiveCaps = caps("their ");
            g.blocking = off(p, "Block"); g.winGO = off(p, "Win"); g.drawGO = off(p, "Draw"); g.looseGO = off(p, "Loss"); g.explanation = off(p, "Help");
            g.wonTxt = text("Won"); g.wonPowerTxt = text("WonPower"); g.winCapsIcon = Host.Add<Image>(p, "Icon");
            g.rocksText = text("Rocks"); g.papersText = text("Papers"); g.scissorsText = text("Scissors");
            g.RocksProfit = text("Rocks+"); g.papersProfit = text("Papers+"); g.scissorsProfit = text("Scissors+");
            return p.gameObject;
        }

        // The alert prefab as VideoReward looks into it: the message is "DisplayZone/Explanation".
        static void AlertPrefab()
        {
            GameObject p = Engine.Prefab("AlertManager");
            Text message = Host.Add<Text>(Host.Child(p.transform, "DisplayZone").transform, "Explanation");
            Component decline = Host.Add<Button>(p.transform, "Decline"), top = Host.Add<Image>(p.transform, "Top");
            // Host.Set returns the component it set, so the three private fields are filled in one
            // chained call.
            Alert a = Host.Set(Host.Set(Host.Set(p.AddComponent<Alert>(), "top", top), "messageTxt", message), "declineBTN", decline);
            // Four top sprites, "top0" to "top3", are loaded into the alert's private list.
            Host.Set(a, "topColrs", Enumerable.Range(0, 4).Select(i => Resources.Load<Sprite>("top" + i)).ToList());
            Resources.Register("AlertManager", a);
        }

        // Products in two categories and frames for 14 and 28 days; silver and bronze (28 days only) are bought, wood has expired.
        void StartStore()
        {
            // Coin and frame goods cost 0 coins and carry a store key. The two "prom" packs have
            // an empty store key and a coin cost instead, so their price is their cost, such as
            // "caps_pack 50".
            var goods = Prices.Keys.Select(id => new { _id = id, category = id.StartsWith("coins") ? "coin" : "frame", googleKey = "galranix." + id, cost = 0 })
                .Cast<object>().Concat(new object[]
                {
                    new { _id = "caps_pack", category = "prom", googleKey = "", cost = 50, reward = new { rocks = 5, papers = 5, scissors = 5 } },
                    new { _id = "power_pack", category = "prom", googleKey = "", cost = 900, reward = new { shinny = 30 } },
                });
            host.Answers["GetVGoods"] = new { scriptData = new { goods } };
            // The account answer lists silver, bronze and wood as owned. Wood's end time is
            // earlier than the other two, and it is still offered by the picker while silver and
            // bronze are not.
            Bought("frame_silver", 1766000000000L);
            Bought("frame_bronze", 1766000000000L);
            Bought("frame_wood", 1764000000000L);
            foreach (var price in Prices) UnityPurchasing.StandInPrices["galranix." + price.Key] = price.Value;
            // The answer depends on the request: buying "power_pack" returns a coins error, and
            // any other short code succeeds.
            host.Answers["usualBuy"] = (Func<JObject, object>)(r => (string)r["shortCode"] == "power_pack" ? new { error = new { coins = "NOT_ENOUGH" } } : new { scriptData = new { } });
            host.Answers["GoogleBought"] = new { scriptData = new { } };

            GameObject item = Engine.Prefab("Product"), store = Engine.Prefab("Store");
            Host.Add<Text>(item.transform, "Price");
            IAPController c = store.AddComponent<IAPController>();
            (c.productsParent, c.productPrefab) = (Host.Child(store.transform, "Products").transform, item.AddComponent<Button>());
            Resources.Register("Store", c);

            Transform f = Engine.Prefab("Store Frame Picker").transform;
            // The five parts and the field names below are matched by index. Adding a part means
            // adding its field name at the same position.
            Component[] parts = { Host.Add<RawImage>(f, "Avatar"), Host.Add<Image>(f, "Frame"), Host.Add<Text>(f, "Price"), Host.Add<Toggle>(f, "14"), Host.Add<Toggle>(f, "28") };
            StoreFramePicker picker = f.gameObject.AddComponent<StoreFramePicker>();
            picker.uiFames = new List<StoreFramePicker.Frame>();
            string[] fields = { "_playerAvatar", "_frameImage", "_framePrice", "_toggle14", "_toggle28" };
            for (int i = 0; i < parts.Length; i++) Host.Set(picker, fields[i], parts[i]);
            Resources.Register("Store Frame Picker", f.gameObject);

            AlertPrefab();
            host.Start();
            // The wait ends once any product has its store entry. Without it, the store could be
            // opened before the store prices are there.
            host.Until(() => PurchaseManager.PurchaseManager.GetProducts().Any(p => p.uProduct != null));
        }

        /// <summary>
        /// It writes into the scripted account answer, so the change shows only after the next
        /// account request is answered.
        /// </summary>
        void Bought(string good, long until) => host.Script(".AccountDetailsRequest")["vg"][good] = until;

        /// <summary>
        /// Invokes the private Play through reflection, as a cap button's click would.
        /// </summary>
        static void Play(GiveAway g, int move) => play.Invoke(g, new object[] { move });

        /// <summary>
        /// Each entry is the product's object name and its first Text, such as "coins_100 $0.99".
        /// </summary>
        static IEnumerable<string> Items(IAPController store) =>
            store.productsParent.Cast<Transform>().Select(t => t.name + " " + t.GetComponentInChildren<Text>().text);

        static void Click(IAPController store, string name) => store.productsParent.Find(name).GetComponent<Button>().onClick.Invoke();

        StoreFramePicker Picker()
        {
            // A fresh copy of the registered prefab is made under the canvas. One frame passes so
            // its first-frame setup has run before the caller reads it.
            StoreFramePicker p = Object.Instantiate(Resources.Load<GameObject>("Store Frame Picker"), host.Canvas.transform).GetComponent<StoreFramePicker>();
            host.Frames(1);
            return p;
        }

        /// <summary>
        /// It shows the frame sprite's name and the price text, such as "gold $1.49".
        /// </summary>
        static string Shown(StoreFramePicker p) => ((Image)Host.Get(p, "_frameImage")).sprite.name + " " + ((Text)Host.Get(p, "_framePrice")).text;

        [Fact]
        public void ChancesWithReadyAdOpenGiveAwayAndShowVideoReward()
        {
            Minigames chances = Chances();
            // With the ad marked ready, the coins game below rewards at once, without the loading
            // wait.
            Advertisement.StandInReady = true;
            chances.PlayMiniGame(Caps);
            host.Frames(1);
            GiveAway g = Object.FindObjectOfType<GiveAway>();
            // The counts appear in the order rocks, papers and scissors, unlike the order of the
            // move numbers.
            Assert.Equal("3 2 1", $"{g.rocksText.text} {g.papersText.text} {g.scissorsText.text}");
            Play(g, 0);
            JObject gift = host.Sent("GAway").Single();
            // Move 0 is rock, so the reward is "rocks"; the amount is whatever the give-away won,
            // with 15 power.
            Assert.Equal(("rocks", g.won, 15), ((string)gift["reward"], (int)gift["amount"], (int)gift["powerAmount"]));
            Assert.Equal("<size=50>+15</size>\npower", g.wonPowerTxt.text);

            chances.PlayMiniGame(Monets);
            host.Frames(2);
            // The 15 power attached to the give-away is also what the video reward sends.
            Assert.Equal(15, (int)host.Sent("videoWatched").Single()["powerAmount"]);
            // The 20 coins come from the scripted videoWatched answer, and the 15 power from the
            // request.
            Assert.Equal("Your reward: 20 coins and 15 power!", Host.AlertText());
            Host.NoExceptions();
        }

        [Fact]
        public void WithoutReadyAdTheWaitGainsPowerUntilTheAdLoadsAndEscapeStopsIt()
        {
            Minigames chances = Chances();
            int loads = host.Sent(".AccountDetailsRequest").Count;
            // The ad takes five seconds to load. Power grows once a second meanwhile, so 4 or 5
            // power are expected depending on how the seconds fall.
            Appodeal.StandInLoadSeconds = 5;
            chances.PlayMiniGame(Monets);
            host.Frames(1);
            Assert.True(chances.PanelVideoLoading.activeSelf);
            Assert.Equal("coinsLogo", chances.LoadingLogo.sprite.name);
            Assert.Equal("Loading the video...", chances.LoadingText.text);
            // It waits until the reward is sent, with 60 as the bound passed to Until.
            host.Until(() => host.Sent("videoWatched").Count > 0, 60);
            int power = (int)host.Sent("videoWatched")[0]["powerAmount"];
            Assert.InRange(power, 4, 5);
            Assert.Equal("+" + power, chances.PowerWaitingReward.text);
            Assert.Equal("Your power grows while you wait!", chances.LoadingText.text);
            Assert.False(chances.PanelVideoLoading.activeSelf);
            host.Frames(2);
            Assert.Equal($"Your reward: 20 coins and {power} power!", Host.AlertText());
            // The reward triggers exactly one more account load.
            Assert.Equal(loads + 1, host.Sent(".AccountDetailsRequest").Count);

            chances.PlayMiniGame(Caps);
            host.Frames(12);
            // Escape is pressed during the wait for the caps game's ad and cancels it.
            Engine.PressKey(KeyCode.Escape);
            host.Frames(1);
            Assert.False(chances.PanelVideoLoading.activeSelf);
            string shown = chances.PowerWaitingReward.text;
            host.Frames(60);
            // The counter stays the same for 60 more frames, so the wait has stopped counting.
            Assert.Equal(shown, chances.PowerWaitingReward.text);
            // No give-away was opened, because the ad was never shown.
            Assert.Null(Object.FindObjectOfType<GiveAway>());
            Host.NoExceptions();
        }

        [Fact]
        public void ClosingChancesWhileWaitingDropsTheAd()
        {
            Minigames chances = Chances();
            chances.PlayMiniGame(Monets);
            host.Frames(10);
            chances.Close();
            host.Frames(40);
            // Unity's overloaded equality makes a destroyed object equal null, so Close destroyed
            // the module, and no reward was sent for the dropped ad.
            Assert.True(chances == null);
            Assert.Empty(host.Sent("videoWatched"));
            Host.NoExceptions();
        }

        [Fact]
        public void HidingChancesWhileWaitingKeepsOnePowerCounterAndOneAdButton()
        {
            Minigames chances = Chances();
            // The play button is added after activation, with a label child for its text.
            Host.Add<Text>((chances.PlayLoadedAd = Host.Add<Button>(chances.transform, "Play")).transform, "Label");
            chances.PlayMiniGame(Monets);
            // Hiding and showing again during the wait must not start a second power counter; the
            // range below would double if it did.
            chances.gameObject.SetActive(false); chances.gameObject.SetActive(true);
            host.Frames(20);
            Assert.InRange(int.Parse(chances.PowerWaitingReward.text.Substring(1)), 1, 2); // one a second
            host.Frames(20); // the ad has loaded meanwhile, and each showing offers it
            // Two more hide-and-show cycles after the ad loaded must not add more click handlers.
            // Otherwise the single click below would send more than one reward.
            chances.gameObject.SetActive(false); chances.gameObject.SetActive(true);
            chances.gameObject.SetActive(false); chances.gameObject.SetActive(true);
            chances.PlayLoadedAd.onClick.Invoke(); host.Frames(2);
            Assert.Single(host.Sent("videoWatched"));
            Host.NoExceptions();
        }

        [Fact]
        public void GiveAwayOutcomesFollowTheOddsAndEachSendsGAwayOnce()
        {
            // Only the global setup runs here, so nothing is sent before the loop and
            // GS.Sent.Count can be checked against the loop counter.
            Minigames chances = Chances(false);
            // Every give-away request in the loop should then carry 7 as its power amount.
            chances.PowerForWaitingRecieved = 7;
            GameObject prefab = chances.Games[0].AdditionalGamePrefab;
            int[] counts = new int[3];
            for (int i = 0; i < 240; i++)
            {
                int move = i % 3;
                GiveAway g = Object.Instantiate(prefab, host.Canvas.transform).GetComponent<GiveAway>();
                Play(g, move);
                // The amount won names the outcome: 50 is a win, 10 a draw and 5 a loss, giving
                // indexes 0, 1 and 2.
                int outcome = Array.IndexOf(new[] { 50, 10, 5 }, g.won);
                counts[outcome]++;
                // With moves rock 0, scissors 1 and paper 2, each move beats the next one. Rock
                // (0) wins against scissors (0+1=1), draws against rock, and loses to paper
                // (0+2=2).
                Assert.Equal(new[] { (move + 1) % 3, move, (move + 2) % 3 }[outcome], g.oponentActiveCaps.FindIndex(c => c.activeSelf));
                // Exactly the result object for the outcome is shown, and the other two stay
                // hidden.
                Assert.Equal(new[] { outcome == 0, outcome == 1, outcome == 2 }, new[] { g.winGO, g.drawGO, g.looseGO }.Select(o => o.activeSelf));
                Assert.True(g.myActiveCaps[move].activeSelf && g.blocking.activeSelf);
                Assert.Equal($"You won {g.won} {new[] { "rock", "scissors", "paper" }[move]} chips!", g.wonTxt.text);
                // The profit texts are picked by move in the order rocks, scissors, papers.
                Assert.Equal("+" + g.won, new[] { g.RocksProfit, g.scissorsProfit, g.papersProfit }[move].text);
                JObject sent = JObject.Parse(GS.Sent.Last());
                Assert.Equal(("GAway", new[] { "rocks", "scissors", "papers" }[move], g.won, 7), ((string)sent["eventKey"], (string)sent["reward"], (int)sent["amount"], (int)sent["powerAmount"]));
                // A second play on the same give-away must send nothing, so the sent count stays
                // one per round.
                Play(g, (move + 1) % 3);
                Assert.Equal(i + 1, GS.Sent.Count);
            }
            // Over 240 rounds, wins must fall between 5 and 50, and draws and losses between 70
            // and 150 each. On failure, the message lists the three counts.
            Assert.True(counts[0] is >= 5 and <= 50 && counts[1] is >= 70 and <= 150 && counts[2] is >= 70 and <= 150, string.Join(" ", counts));
            Host.NoExceptions();
        }

        [Fact]
        public void StoreOpensAtCategoryBuysWithCoinsAndAsksTheStoreUnpaid()
        {
            StartStore();
            // The button opens the store at its category, so only the two "prom" packs are listed.
            OpenStore button = new GameObject("Buy caps").AddComponent<OpenStore>();
            button.category = "prom";
            button.ShowCategory();
            IAPController store = Object.FindObjectOfType<IAPController>();
            Assert.Equal(new[] { "caps_pack 50", "power_pack 900" }, Items(store));
            Click(store, "caps_pack");
            host.Frames(2);
            Assert.Equal("caps_pack", (string)host.Sent("usualBuy").Single()["shortCode"]);
            Assert.Equal("You bought 5 rock,5 paper,5 scissors for 50 coins.", Host.AlertText());
            // The purchase alert is confirmed first, so the next alert read is the one from the
            // second purchase.
            Host.ShownAlert().Confirm();
            Click(store, "power_pack");
            host.Frames(2);
            // The error answer for "power_pack" becomes this alert.
            Assert.Equal("Not enough coins.", Host.AlertText());

            // Removing bronze from the loaded account makes it offered in the picker again.
            UserManager.myInfo.virtualGoods.Remove("frame_bronze");
            StoreFramePicker picker = Picker();
            Assert.Equal("gold $1.49", Shown(picker));
            picker.PreviousFrame(); // bronze has no 14 days: its 28 days are shown
            Assert.Equal("bronze $1.29", Shown(picker));
            // The toggle stays on 28 days after the move, so gold now shows its 28-day price.
            picker.NextFrame();
            Assert.Equal("gold $2.49", Shown(picker));
            picker.BuyFrame();
            host.Frames(3);
            // Nothing was set to be paid, so the purchase ends unpaid and no receipt is sent to
            // the server.
            Assert.Empty(host.Sent("GoogleBought"));
            Host.NoExceptions();
        }

        [Fact]
        public void StoreAndFramePickerOfferOnlyTheirProductsAndPickerClosesWhenAllBought()
        {
            StartStore();
            // Only coin goods are listed, priced from the store prices and not from their coin
            // cost of 0.
            IAPController.ShowStoreCategory("coin");
            IAPController store = Object.FindObjectOfType<IAPController>();
            Assert.Equal(new[] { "coins_100 $0.99", "coins_500 $3.99" }, Items(store));

            StoreFramePicker picker = Picker();
            // Silver and bronze are owned and left out; wood is offered again.
            Assert.Equal(new[] { "gold", "wood" }, picker.uiFames.Select(f => f.Name));
            picker.OnToggleClick(28);
            Assert.Equal("gold $2.49", Shown(picker));
            picker.NextFrame();
            Assert.Equal("wood $1.79", Shown(picker));
            // Moving on from the last frame wraps to the first.
            picker.NextFrame();
            Assert.Equal("gold $2.49", Shown(picker));
            picker.PreviousFrame();
            picker.OnToggleClick(14);
            Assert.Equal("wood $0.99", Shown(picker));

            // The account answer is changed before buying, so the reload after the purchase shows
            // wood as owned.
            Bought("frame_wood", 1766000000000L);
            int loads = host.Sent(".AccountDetailsRequest").Count;
            // Only the next purchase, wood for 14 days, will be paid.
            UnityPurchasing.StandInPayNext("galranix.frame_wood_14");
            picker.BuyFrame();
            host.Frames(3);
            JObject bought = host.Sent("GoogleBought").Single(); // paid: its receipt is sent, the account reloaded
            Assert.Equal("galranix.frame_wood_14", (string)JObject.Parse((string)bought["receipt"])["ProductId"]);
            Assert.Equal(loads + 1, host.Sent(".AccountDetailsRequest").Count);
            // After the reload wood is dropped, and the picker falls back to gold at 14 days.
            Assert.Equal("gold $1.49", Shown(picker));
            Assert.Equal(new[] { "gold" }, picker.uiFames.Select(f => f.Name));

            Bought("frame_gold", 1766000000000L);
            UnityPurchasing.StandInPayNext("galranix.frame_gold_14");
            picker.BuyFrame();
            host.Frames(3);
            // With the last offered frame bought, the picker destroyed itself.
            Assert.True(picker == null);
            Host.NoExceptions();
        }
    }
}
