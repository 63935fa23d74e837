// Stand-in for UnityEngine.Input, Touch and TouchPhase: keyboard/mouse/axis state set by the start or a test
// (stand-in-only SetKey, SetMouseButton, SetAxis, settable mousePosition); a press or release set between frames (the loop
// advances Time.frameCount at the end of a frame)
// counts as "down"/"up" during the next frame only. No touches.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> _downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> _upFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && _held.Add(key)) _downFrame[key] = Time.frameCount;
            else if (!pressed && _held.Remove(key)) _upFrame[key] = Time.frameCount;
        }

        // A fresh loop (PlayerLoop.Reset) starts with no input: frame numbers start again, so old presses must not count.
        internal static void Reset()
        {
            _held.Clear();
            _downFrame.Clear();
            _upFrame.Clear();
            _axes.Clear();
            mousePosition = Vector3.zero;
        }

        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

        public static void SetAxis(string axisName, float value) { _axes[axisName] = value; }

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _downFrame.TryGetValue(key, out int f) && f == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => _upFrame.TryGetValue(key, out int f) && f == Time.frameCount;

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static bool anyKeyDown
        {
            get
            {
                foreach (int f in _downFrame.Values) if (f == Time.frameCount) return true;
                return false;
            }
        }

        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
    }
}
