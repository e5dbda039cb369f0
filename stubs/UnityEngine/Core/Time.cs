// Stand-in for the Unity engine's Time: game time advances by a fixed step each frame of the EngineLoop.
namespace UnityEngine
{
    /// <summary>Frame and game time; advanced by EngineLoop.RunFrame.</summary>
    public static class Time
    {
        static float s_Time;
        static float s_UnscaledTime;
        static float s_DeltaTime;
        static float s_FixedDeltaTime = 0.02f;
        static float s_MaximumDeltaTime = 1f / 3f;
        static float s_TimeScale = 1f;
        static int s_FrameCount;
        internal static bool s_InFixed;
        internal static double s_LastFrameWall = double.NegativeInfinity;

        internal static void ResetClock()
        {
            s_Time = 0f;
            s_UnscaledTime = 0f;
            s_DeltaTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_MaximumDeltaTime = 1f / 3f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            s_InFixed = false;
            s_LastFrameWall = double.NegativeInfinity;
        }

        internal static void BeginFrame(float step)
        {
            s_FrameCount++;
            // Unity's realtimeSinceStartup follows the wall clock; here it grows only by each
            // frame's full step, which is not capped by maximumDeltaTime and not scaled by
            // timeScale.
            s_UnscaledTime += step;
            s_DeltaTime = System.Math.Min(step, s_MaximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        public static float time
        {
            get { return s_Time; }
        }

        public static float deltaTime
        {
            get { return s_InFixed ? s_FixedDeltaTime : s_DeltaTime; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = System.Math.Max(0.0001f, value); }
        }

        public static float maximumDeltaTime
        {
            get { return s_MaximumDeltaTime; }
            set { s_MaximumDeltaTime = value; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = System.Math.Max(0f, value); }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        /// <summary>Unscaled game time since the start (advances with the frames, like the rest of the clock).</summary>
        public static float realtimeSinceStartup
        {
            get { return s_UnscaledTime; }
        }
    }
}
