// Stand-in for the host: UnityEngine's Time (the engine can't be had here).
namespace UnityEngine
{
    // The clocks are the frame loop's (FrameLoop.Step advances them by 1/60 s a frame), not the wall clock,
    // so runs are repeatable; realtimeSinceStartup is the unscaled frame clock too.
    public static class Time
    {
        internal const float FrameStep = 1f / 60f;

        internal static double s_time, s_fixedTime, s_unscaledTime, s_realtime;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        internal static float s_timeScale = 1f, s_fixedDeltaTime = FrameStep;
        internal static int s_frameCount;
        internal static bool s_inFixedStep;

        public static float time => (float)(s_inFixedStep ? s_fixedTime : s_time);
        public static float deltaTime => s_inFixedStep ? s_fixedDeltaTime : s_deltaTime;
        public static float fixedTime => (float)s_fixedTime;
        public static float unscaledTime => (float)s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float realtimeSinceStartup => (float)s_realtime;
        public static int frameCount => s_frameCount;

        public static float fixedDeltaTime
        {
            get => s_fixedDeltaTime;
            set => s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f;
        }

        public static float timeScale
        {
            get => s_timeScale;
            set
            {
                if (value < 0f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                s_timeScale = value;
            }
        }

        internal static void ResetClocks()
        {
            s_time = s_fixedTime = s_unscaledTime = s_realtime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_timeScale = 1f;
            s_fixedDeltaTime = FrameStep;
            s_frameCount = 0;
            s_inFixedStep = false;
        }
    }
}
