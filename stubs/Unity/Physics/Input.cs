// Stand-in for the Unity engine: Input with a pointer and keys the host sets, no touches, axes or motion (not the engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        const int buttons = 3;
        static readonly bool[] held = new bool[buttons];
        static readonly int[] downFrame = new int[buttons];
        static readonly int[] upFrame = new int[buttons];
        static readonly Dictionary<KeyCode, int> keyDownFrame = new Dictionary<KeyCode, int>();

        static Input() { Reset(); }

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }

        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetKeyDown(KeyCode key) { return keyDownFrame.TryGetValue(key, out int frame) && frame == Time.frameCount; }

        public static bool GetMouseButtonDown(int button) { return button >= 0 && button < buttons && downFrame[button] == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return button >= 0 && button < buttons && upFrame[button] == Time.frameCount; }

        // The host's side (not Unity). As in Unity, input given between frames is seen by the next frame:
        // GetMouseButtonDown/Up and GetKeyDown are true during the frame after the press/release.
        public static void SetMouse(Vector3 position) { mousePosition = position; }
        public static void PressMouse(int button = 0)
        {
            held[button] = true;
            downFrame[button] = Time.frameCount + 1;
        }
        public static void ReleaseMouse(int button = 0)
        {
            held[button] = false;
            upFrame[button] = Time.frameCount + 1;
        }

        public static void PressKey(KeyCode key) { keyDownFrame[key] = Time.frameCount + 1; }

        internal static void Reset()
        {
            mousePosition = Vector3.zero;
            keyDownFrame.Clear();
            for (int i = 0; i < buttons; i++)
            {
                held[i] = false;
                downFrame[i] = upFrame[i] = -1;
            }
        }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { None = 0, G = 103, F13 = 294 }
}
