// Stand-in for the Unity engine: not the engine. Application: facts about the running program.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // Always a player, never the editor.
        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        // The frame rate asked for; -1 is the platform's default. The host program may read it.
        public static int targetFrameRate { get; set; } = -1;

        // Where the game keeps its saved files (PlayerPrefs too): the folder named by the environment
        // variable UNITY_PERSISTENT_DATA_PATH when set, else a folder under the user's home.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Game");
                return path;
            }
        }

        // Asks the program to end: sets IsQuitRequested, which the host program reads.
        public static void Quit()
        {
            IsQuitRequested = true;
        }

        public static bool IsQuitRequested { get; internal set; }
    }
}
