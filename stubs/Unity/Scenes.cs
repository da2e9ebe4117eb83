// Stand-in for UnityEngine.SceneManagement: the one active scene, named after the current stage.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() => true;
    }

    public static class SceneManager
    {
        internal static string activeSceneName = "title";
        public static Scene GetActiveScene() => new Scene { name = activeSceneName };
    }
}
