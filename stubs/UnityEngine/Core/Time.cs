// Stand-in for the Unity engine (UnityEngine): Time, advanced by the player loop one step a frame.
// deltaTime = step x timeScale (fixedDeltaTime inside FixedUpdate); unscaled and realtime values count
// simulated time, not the machine's clock.
namespace UnityEngine
{
    public static class Time
    {
        static float s_deltaTime, s_unscaledDeltaTime, s_time, s_unscaledTime;
        static float s_fixedDeltaTime = 0.02f;
        static float s_timeScale = 1f;
        static int s_frameCount;
        internal static bool inFixedUpdate;

        public static float deltaTime { get { return inFixedUpdate ? s_fixedDeltaTime : s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static float time { get { return s_time; } }
        public static float unscaledTime { get { return s_unscaledTime; } }
        public static float realtimeSinceStartup { get { return s_unscaledTime; } }
        public static int frameCount { get { return s_frameCount; } }

        public static float fixedDeltaTime
        {
            get { return s_fixedDeltaTime; }
            set { s_fixedDeltaTime = value; }
        }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value; }
        }

        internal static void BeginFrame(float step)
        {
            s_frameCount++;
            s_unscaledDeltaTime = step;
            s_deltaTime = step * s_timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += step;
        }

        internal static void Clear()
        {
            s_deltaTime = s_unscaledDeltaTime = s_time = s_unscaledTime = 0f;
            s_fixedDeltaTime = 0.02f;
            s_timeScale = 1f;
            s_frameCount = 0;
            inFixedUpdate = false;
        }
    }
}
