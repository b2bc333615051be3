// Stand-in for Unity's QualitySettings (UnityEngine): quality values as plain state.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level;
        public static float shadowDistance { get; set; } = 150f;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
    }
}
