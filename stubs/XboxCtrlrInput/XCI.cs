// Stand-in for the XboxCtrlrInput gamepad library and its pads: buttons and sticks that the host
// sets, and the motor strengths that SetVibration gives, kept for the host to read. Written here
// from the game scripts' calls; not the library's code.
using System.Collections.Generic;
using UnityEngine;

namespace XboxCtrlrInput
{
    public enum XboxController
    {
        First,
        Second,
        Third,
        Fourth
    }

    public enum XboxButton
    {
        A,
        B,
        Start
    }

    public enum XboxAxis
    {
        LeftStickX,
        LeftStickY,
        RightStickX,
        RightStickY
    }

    public static class XCI
    {
        public static readonly ButtonStates<(XboxController, XboxButton)> Buttons = new ButtonStates<(XboxController, XboxButton)>();
        static Dictionary<(XboxController, XboxAxis), float> axes = new Dictionary<(XboxController, XboxAxis), float>();
        static Dictionary<XboxController, (float left, float right)> motors = new Dictionary<XboxController, (float left, float right)>();

        static XCI()
        {
            Engine.Cleared += () => { axes.Clear(); motors.Clear(); };
        }

        public static bool GetButton(XboxButton button, XboxController controller) { return Buttons.Held((controller, button)); }
        public static bool GetButtonDown(XboxButton button, XboxController controller) { return Buttons.Down((controller, button)); }
        public static bool GetButtonUp(XboxButton button, XboxController controller) { return Buttons.Up((controller, button)); }
        public static float GetAxis(XboxAxis axis, XboxController controller) { return axes.GetValueOrDefault((controller, axis)); }
        public static void SetVibration(XboxController controller, float left, float right) { motors[controller] = (left, right); }

        /// <summary>The host's side: a stick's reading.</summary>
        public static void SetAxis(XboxController controller, XboxAxis axis, float value) { axes[(controller, axis)] = value; }

        /// <summary>The host's side: the motor strengths last given.</summary>
        public static (float left, float right) Vibration(XboxController controller) { return motors.GetValueOrDefault(controller); }
    }
}
