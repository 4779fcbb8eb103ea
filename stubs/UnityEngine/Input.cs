// Stand-in for the Unity engine (UnityEngine): keyboard and mouse input, set by the host through
// ButtonStates. Written here from the game scripts' calls; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Return,
        Escape,
        LeftShift,
        A,
        D,
        S,
        W,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow
    }

    /// <summary>
    /// The host's side of buttons: which are held, and which went down or up this frame.
    /// </summary>
    public class ButtonStates<T>
    {
        HashSet<T> held = new HashSet<T>();
        HashSet<T> down = new HashSet<T>();
        HashSet<T> up = new HashSet<T>();

        public ButtonStates()
        {
            Engine.FrameEnded += () => { down.Clear(); up.Clear(); };
            Engine.Cleared += () => held.Clear();
        }

        public void Set(T button, bool isHeld)
        {
            if (isHeld ? held.Add(button) : held.Remove(button))
                (isHeld ? down : up).Add(button);
        }

        public bool Held(T button) { return held.Contains(button); }
        public bool Down(T button) { return down.Contains(button); }
        public bool Up(T button) { return up.Contains(button); }
    }

    public static class Input
    {
        public static readonly ButtonStates<KeyCode> Keys = new ButtonStates<KeyCode>();
        public static readonly ButtonStates<int> MouseButtons = new ButtonStates<int>();
        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key) { return Keys.Held(key); }
        public static bool GetKeyDown(KeyCode key) { return Keys.Down(key); }
        public static bool GetKeyUp(KeyCode key) { return Keys.Up(key); }
        public static bool GetMouseButton(int button) { return MouseButtons.Held(button); }
        public static bool GetMouseButtonDown(int button) { return MouseButtons.Down(button); }
        public static bool GetMouseButtonUp(int button) { return MouseButtons.Up(button); }
    }
}
