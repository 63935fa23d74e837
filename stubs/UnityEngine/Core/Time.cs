// Stand-in for UnityEngine.Time: frame clock, advanced by the player loop by a fixed step (no wall clock).
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_levelLoadTime;
        static float s_fixedDeltaTime = -1f;

        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float unscaledDeltaTime => PlayerLoop.Step;
        public static float deltaTime => PlayerLoop.Step * timeScale;
        public static float timeScale { get; set; } = 1f;
        public static float timeSinceLevelLoad => time - s_levelLoadTime;
        public static float fixedDeltaTime
        {
            get => s_fixedDeltaTime < 0 ? PlayerLoop.Step : s_fixedDeltaTime;
            set => s_fixedDeltaTime = value;
        }
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            time = realtimeSinceStartup = s_levelLoadTime = 0f;
            timeScale = 1f;
            s_fixedDeltaTime = -1f;
            frameCount = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            time += deltaTime;
            realtimeSinceStartup += unscaledDeltaTime;
        }
    }
}
