// Stand-in for the Unity engine: not the engine. Keeps the quality settings the game sets; they change nothing here.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }

        public static int masterTextureLimit { get; set; }

        public static int maxQueuedFrames { get; set; } = 2;

        public static int shadowCascades { get; set; } = 4;

        public static int vSyncCount { get; set; } = 1;
    }
}
