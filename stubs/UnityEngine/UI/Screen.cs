// Stand-in for Unity's Screen (UnityEngine): a 1920x1080 screen the host may resize.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1366, height = 768 },
            new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 }
        };

        /// <summary>
        /// The new size applies at once here, unlike Unity, which switches resolution only after
        /// the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
