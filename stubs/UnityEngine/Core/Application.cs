// Stand-in for Unity's Application (UnityEngine): the game root is SYDAVIO_ROOT or the current directory; isEditor is
// set by the host when it starts the game as the Unity editor plays it.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor { get; set; }
        public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }
        public static string dataPath { get { return Environment.GetEnvironmentVariable("SYDAVIO_ROOT") ?? Directory.GetCurrentDirectory(); } }
        public static string persistentDataPath { get { return Path.Combine(dataPath, "Profile"); } }

        public static void Quit() { Engine.Quit(); }
    }
}
