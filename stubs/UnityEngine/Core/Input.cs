// Stand-in for the Unity engine's Input: nothing is pressed or touched unless the host sets it (Input.Set... below).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keys, mouse, touches and sensors. The Set... members are the host's (tests, start) way to press things;
    /// a key or button set down counts as "down" in the next frame that runs and as held until it is set up.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly List<Touch> s_Touches = new List<Touch>();
        static readonly bool[] s_MouseHeld = new bool[3];
        static readonly bool[] s_MouseDown = new bool[3];
        static readonly bool[] s_MouseUp = new bool[3];
        static Vector3 s_MousePosition;
        static Vector3 s_Acceleration = new Vector3(0f, 0f, -1f);
        static string s_InputString = "";
        static readonly Gyroscope s_Gyro = new Gyroscope();

        internal static void ResetState()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Touches.Clear();
            for (int i = 0; i < 3; i++)
            {
                s_MouseHeld[i] = s_MouseDown[i] = s_MouseUp[i] = false;
            }
            s_MousePosition = Vector3.zero;
            s_Acceleration = new Vector3(0f, 0f, -1f);
            s_InputString = "";
            s_Gyro.rotationRate = Vector3.zero;
        }

        /// <summary>Clears what lasts one frame (key/button down and up, typed text, ended touches).</summary>
        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            for (int i = 0; i < 3; i++)
            {
                s_MouseDown[i] = s_MouseUp[i] = false;
            }
            s_InputString = "";
        }

        // ---- host side ----

        /// <summary>Host: presses (true) or releases (false) a key.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && s_Held.Add(key))
            {
                s_Down.Add(key);
            }
            else if (!held && s_Held.Remove(key))
            {
                s_Up.Add(key);
            }
        }

        /// <summary>Host: presses (true) or releases (false) a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool held)
        {
            if (held && !s_MouseHeld[button])
            {
                s_MouseDown[button] = true;
            }
            else if (!held && s_MouseHeld[button])
            {
                s_MouseUp[button] = true;
            }
            s_MouseHeld[button] = held;
        }

        /// <summary>Host: the mouse position in screen pixels.</summary>
        public static void SetMousePosition(Vector3 position)
        {
            s_MousePosition = position;
        }

        /// <summary>Host: the touches of the coming frames (empty: no finger on the screen).</summary>
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches.Clear();
            s_Touches.AddRange(touches);
        }

        /// <summary>Host: text typed in the coming frame.</summary>
        public static void SetInputString(string text)
        {
            s_InputString = text ?? "";
        }

        /// <summary>Host: the accelerometer value.</summary>
        public static void SetAcceleration(Vector3 acceleration)
        {
            s_Acceleration = acceleration;
        }

        // ---- engine API ----

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_Up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < 3 && s_MouseHeld[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button >= 0 && button < 3 && s_MouseDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < 3 && s_MouseUp[button];
        }

        public static bool anyKey
        {
            get { return s_Held.Count > 0 || s_MouseHeld[0] || s_MouseHeld[1] || s_MouseHeld[2]; }
        }

        public static bool anyKeyDown
        {
            get { return s_Down.Count > 0 || s_MouseDown[0] || s_MouseDown[1] || s_MouseDown[2]; }
        }

        public static string inputString
        {
            get { return s_InputString; }
        }

        public static Vector3 mousePosition
        {
            get { return s_MousePosition; }
        }

        public static int touchCount
        {
            get { return s_Touches.Count; }
        }

        public static Vector3 acceleration
        {
            get { return s_Acceleration; }
        }

        public static Gyroscope gyro
        {
            get { return s_Gyro; }
        }
    }

    /// <summary>One finger on the screen.</summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>What a finger did this frame.</summary>
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    /// <summary>The gyroscope; reports no rotation unless the host sets a value.</summary>
    public sealed class Gyroscope
    {
        public Vector3 rotationRate { get; set; }
    }
}
