// Stand-in for the Unity engine: not the engine. Time: game time, advanced by EngineLoop.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        private static float frameTime;
        private static float frameDeltaTime;
        private static float scale = 1f;
        private static float fixedTime;
        private static bool inFixedStep;
        // FixedUpdate runs every this many seconds of game time.
        private const float fixedDeltaTime = 0.02f;

        // Seconds of game time since the start (scaled by timeScale); in FixedUpdate, the fixed step's time.
        public static float time
        {
            get { return inFixedStep ? fixedTime : frameTime; }
        }

        // Seconds of game time the frame took; in FixedUpdate, the fixed step.
        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : frameDeltaTime; }
        }

        // How fast game time runs: 1 is real time, 0 stops it.
        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static int frameCount { get; private set; }

        internal static void BeginFrame(float unscaledDeltaTime)
        {
            frameCount++;
            frameDeltaTime = unscaledDeltaTime * scale;
            frameTime += frameDeltaTime;
        }

        // Starts the next fixed step if one is due by the frame's time.
        internal static bool BeginFixedStep()
        {
            if (fixedTime + fixedDeltaTime > frameTime)
                return false;
            fixedTime += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep()
        {
            inFixedStep = false;
        }

        internal static void Reset()
        {
            frameTime = 0f;
            frameDeltaTime = 0f;
            scale = 1f;
            fixedTime = 0f;
            inFixedStep = false;
            frameCount = 0;
        }
    }
}
