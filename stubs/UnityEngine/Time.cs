// Stand-in for Unity's Time: a fixed step each frame, scaled by timeScale, so runs and tests are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// This is just deltaTime, with none of Unity's smoothing over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float unscaledDeltaTime { get { return Engine.FrameStep; } }
        public static float fixedDeltaTime { get; set; } = Engine.FrameStep;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Counts fixed steps rather than wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
        public static int frameCount { get; private set; }
        static float s_levelLoadTime;

        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = s_levelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
        internal static void Advance()
        {
            frameCount++;
            deltaTime = Engine.FrameStep * timeScale;
            time += deltaTime;
            realtimeSinceStartup += Engine.FrameStep;
        }
        internal static void OnLevelLoaded() { s_levelLoadTime = time; }
    }
}
