// Stand-in for UnityEngine.Input: the host queues touches, mouse and keys; they are the input of the next frame.
// As in Unity (simulateMouseWithTouches), the mouse position follows the first touch.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum KeyCode
    {
        /// <summary>
        /// Only a few of Unity's key codes are declared, and those present keep Unity's numeric
        /// values, which GetMouseButtonDown depends on when it adds the button number to Mouse0.
        /// </summary>
        None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Mouse0 = 323, Mouse1 = 324
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> s_QueuedTouches = new List<Touch>();
        static readonly HashSet<KeyCode> s_QueuedDown = new HashSet<KeyCode>(), s_QueuedUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static Touch[] s_Touches = new Touch[0];
        static Vector3? s_QueuedMouse;

        static Input() { Engine.ResetHooks += Reset; }

        static void Reset()
        {
            s_QueuedTouches.Clear(); s_QueuedDown.Clear(); s_QueuedUp.Clear(); s_Down.Clear(); s_Up.Clear(); s_Held.Clear();
            s_Touches = new Touch[0]; s_QueuedMouse = null; mousePosition = Vector3.zero;
        }

        /// <summary>Host: a touch for the next frame.</summary>
        public static void QueueTouch(Vector2 position, TouchPhase phase, int fingerId = 0, Vector2 deltaPosition = default(Vector2))
        {
            // Every queued touch reports a tapCount of 1 and a deltaTime of 0, whereas Unity
            // counts repeated taps and reports the time since the touch last changed.
            s_QueuedTouches.Add(new Touch { fingerId = fingerId, position = position, phase = phase, deltaPosition = deltaPosition, tapCount = 1 });
        }
        /// <summary>Host: a key pressed (and released) in the next frame.</summary>
        public static void QueueKey(KeyCode key, bool down = true, bool up = true)
        {
            if (down) s_QueuedDown.Add(key);
            if (up) s_QueuedUp.Add(key);
        }
        /// <summary>Host: the mouse position for the next frame, and Mouse0 presses as keys.</summary>

        internal static void NextFrame()
        {
            foreach (KeyCode k in s_Up) s_Held.Remove(k);
            s_Down = new HashSet<KeyCode>(s_QueuedDown); s_Up = new HashSet<KeyCode>(s_QueuedUp);
            s_QueuedDown.Clear(); s_QueuedUp.Clear();
            s_Held.UnionWith(s_Down);
            s_Touches = s_QueuedTouches.ToArray();
            s_QueuedTouches.Clear();
            if (s_QueuedMouse.HasValue) { mousePosition = s_QueuedMouse.Value; s_QueuedMouse = null; }
            else if (s_Touches.Length > 0) mousePosition = s_Touches[0].position;
        }

        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch[] touches { get { return s_Touches.ToArray(); } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
    }
}
