// Stand-in for the Unity engine: not the engine. Input: the keyboard and mouse as a program or a test
// sets them. What is set is read from the next frame (EngineLoop.RunFrame) on; GetKeyDown/GetKeyUp and
// the mouse button edges are true in the one frame in which the state changed.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> keysSet = new HashSet<KeyCode>();
        private static HashSet<KeyCode> keysNow = new HashSet<KeyCode>();
        private static HashSet<KeyCode> keysBefore = new HashSet<KeyCode>();
        private static readonly bool[] buttonsSet = new bool[3];
        private static readonly bool[] buttonsNow = new bool[3];
        private static readonly bool[] buttonsBefore = new bool[3];
        private static readonly Dictionary<string, float> axesSet = new Dictionary<string, float>();
        private static Dictionary<string, float> axesNow = new Dictionary<string, float>();
        private static string typedSet = "";
        private static string typedNow = "";
        private static Vector3 currentMousePosition;
        private static Vector3 lastFrameMousePosition;
        private static Vector3 mouseMovement;

        // Holds a key down (true) or lets it go (false) from the next frame on.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
                keysSet.Add(key);
            else
                keysSet.Remove(key);
        }

        // Holds a mouse button (0 left, 1 right, 2 middle) down or lets it go from the next frame on.
        public static void SetMouseButton(int button, bool down)
        {
            buttonsSet[button] = down;
        }

        // Moves an axis by value in the next frame only (as the mouse axes move): for example
        // "Mouse ScrollWheel". "Mouse X" and "Mouse Y" also follow mousePosition.
        public static void SetAxis(string axisName, float value)
        {
            axesSet[axisName] = value;
        }

        // Types the characters in the next frame ('\b' is backspace, '\n' return).
        public static void AddInputString(string text)
        {
            typedSet += text;
        }

        // The characters typed in this frame.
        public static string inputString
        {
            get { return typedNow; }
        }

        // The mouse position in pixels, from the bottom left of the screen.
        public static Vector3 mousePosition
        {
            get { return currentMousePosition; }
            set { currentMousePosition = value; }
        }

        public static bool GetKey(KeyCode key)
        {
            return keysNow.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysNow.Contains(key) && !keysBefore.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !keysNow.Contains(key) && keysBefore.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < 3 && buttonsNow[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button >= 0 && button < 3 && buttonsNow[button] && !buttonsBefore[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < 3 && !buttonsNow[button] && buttonsBefore[button];
        }

        // Whether a key or a mouse button went down in this frame.
        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode key in keysNow)
                {
                    if (!keysBefore.Contains(key))
                        return true;
                }
                for (int button = 0; button < 3; button++)
                {
                    if (buttonsNow[button] && !buttonsBefore[button])
                        return true;
                }
                return false;
            }
        }

        // The axes the game reads are the mouse's, which the engine does not smooth: the same as GetAxisRaw.
        public static float GetAxis(string axisName)
        {
            return GetAxisRaw(axisName);
        }

        public static float GetAxisRaw(string axisName)
        {
            float value;
            axesNow.TryGetValue(axisName, out value);
            // The engine's mouse axes are the movement in pixels times a sensitivity of 0.1.
            if (axisName == "Mouse X")
                value += mouseMovement.x * 0.1f;
            else if (axisName == "Mouse Y")
                value += mouseMovement.y * 0.1f;
            return value;
        }

        internal static void BeginFrame()
        {
            HashSet<KeyCode> swap = keysBefore;
            keysBefore = keysNow;
            keysNow = swap;
            keysNow.Clear();
            keysNow.UnionWith(keysSet);
            for (int button = 0; button < 3; button++)
            {
                buttonsBefore[button] = buttonsNow[button];
                buttonsNow[button] = buttonsSet[button];
            }
            typedNow = typedSet;
            typedSet = "";
            axesNow = new Dictionary<string, float>(axesSet);
            axesSet.Clear();
            mouseMovement = currentMousePosition - lastFrameMousePosition;
            lastFrameMousePosition = currentMousePosition;
        }

        internal static void Reset()
        {
            keysSet.Clear();
            keysNow.Clear();
            keysBefore.Clear();
            for (int button = 0; button < 3; button++)
            {
                buttonsSet[button] = false;
                buttonsNow[button] = false;
                buttonsBefore[button] = false;
            }
            axesSet.Clear();
            axesNow.Clear();
            typedSet = "";
            typedNow = "";
            currentMousePosition = Vector3.zero;
            lastFrameMousePosition = Vector3.zero;
            mouseMovement = Vector3.zero;
        }
    }
}
