// Stand-in for Unity's Input (mouse, touch, keys, axes) whose state the host sets through InputHost.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Vector3 s_mousePosition;
        internal static readonly bool[] s_held = new bool[3];
        internal static readonly bool[] s_down = new bool[3];
        internal static readonly bool[] s_up = new bool[3];
        internal static readonly HashSet<KeyCode> s_keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        internal static readonly List<Touch> s_touches = new List<Touch>();

        public static Vector3 mousePosition { get { return s_mousePosition; } }
        public static int touchCount { get { return s_touches.Count; } }
        public static Touch[] touches { get { return s_touches.ToArray(); } }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        public static bool GetMouseButton(int button)
        {
            return s_held[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_down[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_up[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return s_keysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_keysUp.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            float v;
            return s_axes.TryGetValue(axisName, out v) ? v : 0f;
        }
    }

    // Host hook (not Unity API): the host's hand on the mouse, the touch screen and the keyboard.
    // Button 0 also drives one emulated touch (fingerId 0), as a phone reports a finger.
    public static class InputHost
    {
        private static readonly HashSet<KeyCode> s_releaseNext = new HashSet<KeyCode>();
        private static bool s_hooked;

        // Moves the pointer to pos and presses (down) or releases button 0.
        public static void SetMouse(Vector2 pos, bool down)
        {
            SetMouseButton(0, pos, down);
        }

        // Moves the pointer and sets the state of a mouse button (0 left, 1 right, 2 middle); the
        // EventSystem (made if the scene has none) turns a press and release of button 0 over a Button
        // or Toggle into a click.
        public static void SetMouseButton(int button, Vector2 pos, bool down)
        {
            Hook();
            if (down)
            {
                EventSystems.EventSystem.Ensure();
            }
            Vector2 delta = pos - (Vector2)Input.s_mousePosition;
            Input.s_mousePosition = new Vector3(pos.x, pos.y, 0f);
            if (down && !Input.s_held[button])
            {
                Input.s_down[button] = true;
            }
            else if (!down && Input.s_held[button])
            {
                Input.s_up[button] = true;
            }
            Input.s_held[button] = down;
            if (button == 0)
            {
                UpdateTouch(pos, delta, down);
            }
        }

        // A key goes down now (GetKeyDown during the next frame) and comes up in the frame after it.
        public static void PressKey(KeyCode key)
        {
            Hook();
            Input.s_keysDown.Add(key);
            Input.s_keysHeld.Add(key);
            s_releaseNext.Add(key);
        }

        // An axis value (e.g. "Mouse ScrollWheel") for the next frame.
        public static void SetAxis(string axisName, float value)
        {
            Hook();
            Input.s_axes[axisName] = value;
        }

        // Clears the one-frame flags; runs at the end of every frame.
        public static void EndFrame()
        {
            Input.s_keysUp.Clear();
            foreach (KeyCode k in s_releaseNext)
            {
                Input.s_keysHeld.Remove(k);
                Input.s_keysUp.Add(k);
            }
            s_releaseNext.Clear();
            Input.s_keysDown.Clear();
            Input.s_axes.Clear();
            for (int i = 0; i < 3; i++)
            {
                Input.s_down[i] = false;
                Input.s_up[i] = false;
            }
            for (int i = Input.s_touches.Count - 1; i >= 0; i--)
            {
                Touch t = Input.s_touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    Input.s_touches.RemoveAt(i);
                    continue;
                }
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                Input.s_touches[i] = t;
            }
        }

        // Clears all input state (between tests).
        public static void Reset()
        {
            EndFrame();
            Input.s_keysHeld.Clear();
            Input.s_keysUp.Clear();
            Input.s_touches.Clear();
            System.Array.Clear(Input.s_held, 0, 3);
            Input.s_mousePosition = Vector3.zero;
        }

        private static void UpdateTouch(Vector2 pos, Vector2 delta, bool down)
        {
            int index = Input.s_touches.FindIndex(t => t.fingerId == 0);
            if (index < 0)
            {
                if (down)
                {
                    Input.s_touches.Add(new Touch { fingerId = 0, position = pos, phase = TouchPhase.Began });
                }
                return;
            }
            Touch touch = Input.s_touches[index];
            touch.deltaPosition = touch.deltaPosition + delta;
            touch.position = pos;
            if (!down)
            {
                touch.phase = TouchPhase.Ended;
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                touch.phase = TouchPhase.Began;
            }
            else if (touch.phase != TouchPhase.Began && delta.sqrMagnitude > 0f)
            {
                touch.phase = TouchPhase.Moved;
            }
            Input.s_touches[index] = touch;
        }

        private static void Hook()
        {
            if (!s_hooked)
            {
                s_hooked = true;
                EngineHost.OnFrameEnd += dt => EndFrame();
                EngineHost.OnReset += Reset;
            }
        }
    }
}
