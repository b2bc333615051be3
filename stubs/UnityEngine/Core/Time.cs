// Stand-in for Unity's Time (UnityEngine): advanced by Engine.Step; realtimeSinceStartup counts the unscaled frame time.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            realtimeSinceStartup += dt;
            // deltaTime is dt times timeScale with no cap here, while Unity limits it to
            // Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void ResetAll()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
