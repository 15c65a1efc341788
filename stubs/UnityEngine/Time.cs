// Stand-in for UnityEngine.Time: advanced by the host by a fixed step per frame (Host.FrameTime), timeScale honoured.
namespace UnityEngine
{
    public static partial class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get { return time; } }
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float captureDeltaTime { get; set; }
        static float levelLoadTime;

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            // A step longer than maximumDeltaTime is not capped as it is in Unity.
            deltaTime = step * timeScale;
            // Each frame step overwrites fixedDeltaTime, which in Unity changes only when set.
            fixedDeltaTime = step;
            unscaledTime += step;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() { levelLoadTime = time; }

        internal static void ResetClock()
        {
            timeScale = 1f; deltaTime = 0; unscaledDeltaTime = 0; time = 0; unscaledTime = 0; frameCount = 0; levelLoadTime = 0;
            fixedDeltaTime = 0.02f;
        }
    }
}
