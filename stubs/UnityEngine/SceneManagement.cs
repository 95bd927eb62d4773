// Stand-in for Unity's UnityEngine.SceneManagement: the active scene and scene loads that the host builds (Unity is not rebuilt here).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        /// <summary>Loads at the end of the frame: what DontDestroyOnLoad did not keep is destroyed, then the host builds the scene.</summary>
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = Engine.Scenes[sceneBuildIndex];
    }
}
