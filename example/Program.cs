// The start: does Unity's part for the game (builds the first scene's objects and runs frames).
// Usage: dotnet run --project example [answers.json]   (default: example/server.json)
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Galranix;
using UnityEngine;
using UnityEngine.UI;

public class Program
{
    static void Main(string[] args)
    {
        string answers = args.Length > 0 ? args[0] : Path.Combine("example", "server.json");
        Environment.SetEnvironmentVariable("GAMESPARKS_STANDIN", Path.GetFullPath(answers));
        Engine.Scenes = new List<string> { "Splash", Constants.MenuScene, Constants.GameScene };
        Engine.OnSceneLoad = BuildScene;

        NoConnectionPrefab();

        // The first scene: the splash, its Canvas, and GLOBAL's object.
        new GameObject("Splash").AddComponent<SplashScene>().splashes.Add(new SplashInstance { duration = 1f });
        FirstScene();

        bool loaded = false;
        for (int frame = 0; frame < 600 && !loaded; frame++)
        {
            Engine.RunFrame();
            loaded = SceneManagerName() == Constants.MenuScene && GLOBAL.Instance.setupsLoaded && !GLOBAL.Loading;
            NoConnectionNotification shown = UnityEngine.Object.FindObjectOfType<NoConnectionNotification>();
            if (shown != null)
            {
                Console.WriteLine("[dialog] " + shown.headerText.text + " | " + shown.mainText.text + " | " + shown.buttonText.text);
                return;
            }
        }
        Engine.RunFrames(5);
        Console.WriteLine(loaded ? "Signed in as " + UserManager.myInfo.displayName + " (" + UserManager.myInfo.userId + ")" : "Loading did not finish");
        if (!loaded) return;
        Console.WriteLine("Coins: " + UserManager.myInfo.currencies.coins + ", power: " + UserManager.Instance.extra.power + ", free slots: " + UserManager.Instance.extra.FreeSlots);
        Console.WriteLine("Languages: " + string.Join(", ", GLOBAL.Instance.langsList));
        Console.WriteLine("Tournaments: " + (GLOBAL.Instance.lbConfigs == null ? "none" : string.Join(", ", GLOBAL.Instance.lbConfigs.Keys)));
        Console.WriteLine("Sessions: " + string.Join(", ", SessionsController.Instance.sessions.Select(s => s._id + " " + s.gameState)));
        Console.WriteLine("Dialogs: " + string.Join(", ", KnockModule.inst.knockList.Select(k => k._id + " (" + k.newAmount + " new)")));
    }

    /// <summary>The no-connection dialog prefab, which GLOBAL shows when the server can't be reached or the version is old.</summary>
    public static void NoConnectionPrefab()
    {
        GameObject dialog = Engine.Prefab("NoConnectionNotification");
        NoConnectionNotification notification = dialog.AddComponent<NoConnectionNotification>();
        notification.headerText = Child<Text>(dialog, "Header Text");
        notification.mainText = Child<Text>(dialog, "Main Text");
        notification.buttonText = Child<Text>(dialog, "Button Text");
        notification.Header = Child<Image>(dialog, "Header");
        notification.button = Child<Button>(dialog, "Button");
        Resources.Register("NoConnectionNotification", notification);
    }

    /// <summary>The first scene's Canvas and GLOBAL's object with the server, the modules and the managers the game keeps alive.</summary>
    public static GLOBAL FirstScene()
    {
        new GameObject("Canvas").AddComponent<Canvas>();
        GameObject root = new GameObject("GLOBAL");
        root.SetActive(false);
        root.AddComponent<GameSparkServer>();
        root.AddComponent<UserManager>();
        root.AddComponent<SessionsController>();
        root.AddComponent<KnockModule>();
        root.AddComponent<GLOBAL>();
        root.AddComponent<SoundManager>();
        root.AddComponent<DBManager>();
        root.AddComponent<FBPPManager>();
        root.AddComponent<PurchaseManager.PurchaseManager>();
        root.SetActive(true);
        return root.GetComponent<GLOBAL>();
    }

    static string SceneManagerName()
    {
        return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    }

    // The menu scene, as far as loading needs it: its Canvas and the loading view, which starts the loading.
    static void BuildScene(string scene)
    {
        if (scene != Constants.MenuScene) return;
        new GameObject("Canvas").AddComponent<Canvas>();
        GameObject loading = new GameObject("Loading");
        loading.SetActive(false);
        Loading_view view = loading.AddComponent<Loading_view>();
        view.progressText = Child<Text>(loading, "Progress");
        view.bar = Child<Slider>(loading, "Bar");
        loading.SetActive(true);
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }
}
