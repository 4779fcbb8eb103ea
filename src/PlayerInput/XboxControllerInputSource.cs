/*
 * Translates the state of one Xbox pad into the abstract buttons and axes of InputSource through
 * the XboxCtrlrInput library. Each instance is bound to a single controller slot given at
 * construction, and every query and vibration call is forwarded to XCI with that slot. Buttons and
 * axes go through fixed lookup tables, and a static list exposes the four controller slots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using XboxCtrlrInput;

namespace PlayerInput {
public class XboxControllerInputSource<TTarget> : InputSource<TTarget> where TTarget : MonoBehaviour {
    static List<XboxController> allControllers;
    public static IEnumerable<XboxController> AllControllers { get { return allControllers; } }

    static XboxControllerInputSource() {
        // Lists the four slots in order, so callers can create one input source per slot.
        allControllers = new List<XboxController>() { XboxController.First, XboxController.Second, XboxController.Third, XboxController.Fourth };
    }

    Dictionary<InputButton, XboxButton> buttonMapping = new Dictionary<InputButton, XboxButton>() {
        {InputButton.MenuSelect, XboxButton.A},
        {InputButton.MenuCancel, XboxButton.B},
    };

    /// <summary>
    /// The menu and movement axes share the left stick, so both read the same value at the same
    /// time.
    /// </summary>
    Dictionary<InputAxis, XboxAxis> axisMapping = new Dictionary<InputAxis, XboxAxis>() {
        { InputAxis.MenuX, XboxAxis.LeftStickX },
        { InputAxis.MenuY, XboxAxis.LeftStickY },

        { InputAxis.RakeX, XboxAxis.RightStickX },
        { InputAxis.RakeY, XboxAxis.RightStickY },

        { InputAxis.MoveX, XboxAxis.LeftStickX },
        { InputAxis.MoveY, XboxAxis.LeftStickY },
    };

    XboxController controller;

    public XboxController Controller { get { return controller; } }

    public XboxControllerInputSource(XboxController controller) {
        this.controller = controller;
    }

    protected override void VibrateInternal(float left, float right) {
        XCI.SetVibration(this.controller, left, right);
    }

    /// <summary>
    /// Only MenuSelect and MenuCancel are in the table, so querying any other button makes the
    /// dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public override bool ButtonPressedThisFrame(InputButton button) {
        return XCI.GetButtonDown(buttonMapping[button], this.controller);
    }

    public override bool ButtonReleasedThisFrame(InputButton button) {
        return XCI.GetButtonUp(buttonMapping[button], this.controller);
    }

    public override bool ButtonDown(InputButton button) {
        return XCI.GetButton(buttonMapping[button], this.controller);
    }

    /// <summary>
    /// An axis missing from the table, such as any not listed above, throws KeyNotFoundException
    /// rather than returning 0.
    /// </summary>
    public override float Axis(InputAxis axis) {
        return XCI.GetAxis(axisMapping[axis], this.controller);
    }
}
}
