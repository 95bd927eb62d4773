/*
 * Covers the start-up path: a splash scene leads into the menu scene, where loading signs in,
 * checks the version and loads each module, and it also covers the failure paths for missing
 * answers, an old version and a lost connection. Each test installs BuildMenu as the scene-load
 * hook, so the Canvas and loading view exist as soon as the menu scene loads. The test then runs
 * frames through its own host until a condition holds and asserts on the requests sent, the UI
 * texts and the loaded state.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Galranix.Tests
{
    /// <summary>Jobs 1 and 2: the start, signing in and loading; a lost connection and an old version.</summary>
    public class StartTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each Fact, so every test gets a fresh
        /// Host.
        /// </summary>
        readonly Host host = new Host();
        Loading_view loadingView;

        // The menu scene as far as loading needs it: the Canvas and the loading view.
        void BuildMenu(string scene)
        {
            // The hook runs on every scene load, so the splash scene load adds nothing.
            if (scene != Constants.MenuScene) return;
            new GameObject("Canvas").AddComponent<Canvas>();
            GameObject go = new GameObject("Loading");
            go.SetActive(false);
            loadingView = go.AddComponent<Loading_view>();
            loadingView.progressText = Host.Add<Text>(go.transform, "Progress");
            loadingView.bar = Host.Add<Slider>(go.transform, "Bar");
            loadingView.OtherGraphics = Host.Child(go.transform, "Menu");
            go.SetActive(true);
        }

        [Fact]
        public void SplashLoadsMenuWhereLoadingSignsInAndLoadsEveryModule()
        {
            Engine.OnSceneLoad = BuildMenu;
            // A single splash lasting one second, after which the splash scene moves on to the
            // menu.
            new GameObject("Splash").AddComponent<SplashScene>().splashes.Add(new SplashInstance { duration = 1f });
            host.Global();
            List<string> states = new List<string>();
            host.Until(() =>
            {
                // Records each change of the progress text once and in order; consecutive frames
                // with the same text add nothing.
                if (loadingView != null && states.LastOrDefault() != loadingView.progressText.text) states.Add(loadingView.progressText.text);
                return SceneManager.GetActiveScene().name == Constants.MenuScene && GLOBAL.Instance.setupsLoaded && !GLOBAL.Loading;
            });
            // Extra frames let anything still running after loading finish before the asserts.
            host.Frames(20);

            // Filtering the list by what was sent keeps the list order, so equality holds only if
            // every key was sent at least once; the order in which they were sent is not checked.
            Assert.Equal(new[] { ".DeviceAuthenticationRequest", "versionCheck", ".GetPropertySetRequest", ".GetPropertyRequest", "GetGSetups", ".AccountDetailsRequest", "GetChallenges", "GetKnocks" },
                new[] { ".DeviceAuthenticationRequest", "versionCheck", ".GetPropertySetRequest", ".GetPropertyRequest", "GetGSetups", ".AccountDetailsRequest", "GetChallenges", "GetKnocks" }.Where(k => host.Sent(k).Count > 0));
            Assert.Contains("Counting coins...", states);
            Assert.Contains("Loading games...", states);
            Assert.Equal(1f, loadingView.bar.value);
            Assert.True(loadingView.OtherGraphics.activeSelf);
            Assert.Equal("Alice", UserManager.myInfo.displayName);
            Assert.Equal(500, UserManager.myInfo.currencies.coins);
            Assert.Equal(new[] { "en", "ru" }, GLOBAL.Instance.langsList);
            Assert.Equal(3, GLOBAL.Instance.medalsConfig.expStars.Count);
            Assert.Equal(5, SessionsController.Instance.sessions.Count);
            Assert.Single(KnockModule.inst.knockList);
            Host.NoExceptions();
        }

        [Fact]
        public void FailedTournamentsAnswerStillEndsLoadingAndOpensTheMenu()
        {
            Engine.OnSceneLoad = BuildMenu;
            host.Answers.Remove("GetGSetups");
            host.Answers.Remove(".AccountDetailsRequest"); // the account fails too: its load still counts as done
            new GameObject("Splash").AddComponent<SplashScene>().splashes.Add(new SplashInstance { duration = 1f });
            host.Global();
            host.Until(() => SceneManager.GetActiveScene().name == Constants.MenuScene && GLOBAL.Instance.setupsLoaded && !GLOBAL.Loading);

            // The tournaments answer is missing, so no leaderboard configs were ever set.
            Assert.Null(GLOBAL.Instance.lbConfigs);
            Host.NoExceptions();
        }

        [Fact]
        public void OldVersionShowsUpdateDialogAndStopsLoading()
        {
            Program.NoConnectionPrefab();
            // The versionCheck answer reports 2.5, which the test expects to count as newer than
            // the running app.
            host.Script("versionCheck")["version"] = 2.5;
            host.Global().Reconnect();
            host.Until(() => Object.FindObjectOfType<NoConnectionNotification>() != null);
            NoConnectionNotification dialog = Object.FindObjectOfType<NoConnectionNotification>();

            Assert.Equal("Update needed", dialog.headerText.text);
            Assert.False(GLOBAL.Loading);
            // No property request was sent, so loading stopped right after the version check.
            Assert.Empty(host.Sent(".GetPropertySetRequest"));
            dialog.button.onClick.Invoke();
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void LostConnectionShowsDialogWhoseButtonLoadsAgain()
        {
            Program.NoConnectionPrefab();
            GS.StandInOnline = false;
            host.Global().Reconnect();
            host.Until(() => Object.FindObjectOfType<NoConnectionNotification>() != null);
            NoConnectionNotification dialog = Object.FindObjectOfType<NoConnectionNotification>();
            host.Frames(5);

            Assert.Equal("No connection", dialog.headerText.text);
            Assert.Equal("Reconnect", dialog.buttonText.text);
            Assert.Single(host.Canvas.GetComponentsInChildren<NoConnectionNotification>());
            Assert.False(GLOBAL.Loading);

            GS.StandInOnline = true;
            dialog.button.onClick.Invoke();
            host.Until(() => !GLOBAL.Loading && SessionsController.Instance.IsDone());
            // Unity's overloaded == reports a destroyed object as null, while Assert.Null would
            // still see the live C# reference.
            Assert.True(dialog == null);
            // Exactly one sign-in request over both attempts.
            Assert.Single(host.Sent(".DeviceAuthenticationRequest"));
            Host.NoExceptions();
        }
    }
}
