// Stand-in for the Unity engine: not the engine. Debug: logging to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        // Draws a line in the editor's scene view: there is none here, so it draws nothing.
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }
    }
}
