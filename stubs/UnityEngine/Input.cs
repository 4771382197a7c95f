// Stand-in for Unity's Input: the host queues pointer and key actions; each frame takes the next one.
// Input.mousePosition uses Unity's bottom-left origin; queued points are in GUI (top-left) coordinates.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Menu = 319
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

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
        public enum ActionKind { PointerDown, PointerMove, PointerUp, KeyDown, KeyUp, Text }
        public struct Action
        {
            public ActionKind kind;
            public Vector2 point;
            public KeyCode key;
            public string text;
        }

        static readonly Queue<Action> s_queue = new Queue<Action>();
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        internal static readonly List<Action> s_frameActions = new List<Action>();
        static Vector2 s_guiPoint;

        // The input manager's virtual axes and buttons (Unity's defaults, and the game's Fire4..Fire8).
        static readonly Dictionary<string, KeyCode[]> s_buttons = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } }, { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } }, { "Fire4", new[] { KeyCode.Q } }, { "Fire5", new[] { KeyCode.E } },
            { "Fire6", new[] { KeyCode.R } }, { "Fire7", new[] { KeyCode.F } }, { "Fire8", new[] { KeyCode.Z } },
            { "Jump", new[] { KeyCode.Space } }, { "Submit", new[] { KeyCode.Return } }, { "Cancel", new[] { KeyCode.Escape } },
        };
        static readonly Dictionary<string, KeyCode[]> s_axes = new Dictionary<string, KeyCode[]>
        {
            { "Horizontal", new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.D } },
            { "Vertical", new[] { KeyCode.DownArrow, KeyCode.UpArrow, KeyCode.S, KeyCode.W } },
        };

        public static void Queue(Action a) { s_queue.Enqueue(a); }
        public static void QueueClick(float x, float y)
        {
            Queue(new Action { kind = ActionKind.PointerDown, point = new Vector2(x, y) });
            Queue(new Action { kind = ActionKind.PointerUp, point = new Vector2(x, y) });
        }
        public static void QueueKey(KeyCode key)
        {
            Queue(new Action { kind = ActionKind.KeyDown, key = key });
            Queue(new Action { kind = ActionKind.KeyUp, key = key });
        }
        public static void QueueText(string text) { Queue(new Action { kind = ActionKind.Text, text = text }); }
        public static int QueuedActions { get { return s_queue.Count; } }

        internal static void Reset()
        {
            s_queue.Clear(); s_held.Clear(); s_down.Clear(); s_up.Clear(); s_frameActions.Clear();
            s_guiPoint = Vector2.zero;
        }

        // Takes the next queued action for this frame (text goes along with the action after it in the same frame).
        internal static void BeginFrame()
        {
            s_frameActions.Clear();
            while (s_queue.Count > 0)
            {
                Action a = s_queue.Dequeue();
                s_frameActions.Add(a);
                switch (a.kind)
                {
                    case ActionKind.PointerDown: s_guiPoint = a.point; Press(KeyCode.Mouse0); break;
                    case ActionKind.PointerMove: s_guiPoint = a.point; break;
                    case ActionKind.PointerUp: s_guiPoint = a.point; Release(KeyCode.Mouse0); break;
                    case ActionKind.KeyDown: Press(a.key); break;
                    case ActionKind.KeyUp: Release(a.key); break;
                    case ActionKind.Text: continue;
                }
                // Stops after one pointer or key action, so QueueClick takes two frames, the press
                // in one and the release in the next, whereas Unity applies every input event that
                // arrived before the frame.
                break;
            }
        }
        internal static void EndFrame() { s_down.Clear(); s_up.Clear(); }

        static void Press(KeyCode k) { if (s_held.Add(k)) s_down.Add(k); }
        static void Release(KeyCode k) { if (s_held.Remove(k)) s_up.Add(k); }

        internal static Vector2 GuiPoint { get { return s_guiPoint; } }
        public static Vector3 mousePosition { get { return new Vector3(s_guiPoint.x, Screen.height - s_guiPoint.y, 0f); } }

        public static bool GetMouseButton(int button) { return s_held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return s_down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return s_up.Contains(KeyCode.Mouse0 + button); }
        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
        public static bool anyKey { get { return s_held.Count > 0; } }
        public static bool anyKeyDown { get { return s_down.Count > 0; } }

        static KeyCode[] Button(string name)
        {
            if (!s_buttons.TryGetValue(name, out KeyCode[] keys)) throw new ArgumentException("Input Button " + name + " is not setup.");
            return keys;
        }
        public static bool GetButton(string name) { return Button(name).Any(s_held.Contains); }
        public static bool GetButtonDown(string name) { return Button(name).Any(s_down.Contains); }
        public static bool GetButtonUp(string name) { return Button(name).Any(s_up.Contains); }
        public static float GetAxisRaw(string name)
        {
            if (!s_axes.TryGetValue(name, out KeyCode[] k)) throw new ArgumentException("Input Axis " + name + " is not setup.");
            float v = 0f;
            if (s_held.Contains(k[0]) || s_held.Contains(k[2])) v -= 1f;
            if (s_held.Contains(k[1]) || s_held.Contains(k[3])) v += 1f;
            return v;
        }
        /// <summary>
        /// Returns the raw value at once, unlike Unity, whose keyboard axes move toward -1, 0 or 1
        /// gradually by their sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string name) { return GetAxisRaw(name); }

        // A device with a mouse: no touches.
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool multiTouchEnabled { get; set; }
    }
}
