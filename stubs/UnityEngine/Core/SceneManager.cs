// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement): the load happens at the start of the next Engine.Step.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static Scene active;

        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
    }
}
