// Stand-in for the Unity engine: not the engine. Screen: the size of the game's window and the
// resolutions it may take. Nothing is shown; the values are kept.
namespace UnityEngine
{
    public static class Screen
    {
        private static readonly Resolution[] supported =
        {
            new Resolution { width = 1024, height = 768 },
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1366, height = 768 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; } = true;

        public static bool lockCursor { get; set; }

        public static bool showCursor { get; set; } = true;

        // The resolutions the screen supports, the smallest first.
        public static Resolution[] resolutions
        {
            get { return (Resolution[])supported.Clone(); }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
