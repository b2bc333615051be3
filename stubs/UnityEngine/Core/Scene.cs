// Stand-in for Unity's Scene (UnityEngine.SceneManagement).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string sceneName;

        internal Scene(string name) { sceneName = name; }

        public string name { get { return sceneName ?? ""; } }
    }
}
