/*
 * Translates keyboard and mouse state, read through Unity's Input class, into the abstract buttons
 * and axes of InputSource. Buttons resolve through two lookup tables, checking the mouse table
 * before the keyboard one, and a button in neither reports false. Each axis is built from a pair
 * of held keys and gives -1, 0 or 1. The target's game object, stored by TargetUpdated, anchors a
 * screen-space direction from that object to the mouse cursor.
 */
using UnityEngine;
using System.Collections.Generic;


namespace PlayerInput {
public class KeyboardMouseInputSource<TTarget> : InputSource<TTarget> where TTarget : MonoBehaviour {
    Dictionary<InputButton, KeyCode> buttonMappingKeyboard = new Dictionary<InputButton, KeyCode>() {
        {InputButton.MenuSelect, KeyCode.Return},
        {InputButton.MenuCancel, KeyCode.Escape},
    };

    /// <summary>
    /// Values are Unity mouse button indices passed to Input.GetMouseButton and its Down and Up
    /// variants.
    /// </summary>
    Dictionary<InputButton, int> buttonMappingMouse = new Dictionary<InputButton, int>() {
        // No mouse buttons are mapped by default
    };

    KeyCode rangedActivateMapping = KeyCode.LeftShift;
    KeyCode fireMapping;

    struct KeyboardAxis {
        public KeyCode Right, Up, Left, Down;
    }

    KeyboardAxis moveAxis = new KeyboardAxis() {
        Right = KeyCode.D, Up = KeyCode.W, Left = KeyCode.A, Down = KeyCode.S
    };

    KeyboardAxis menuAxis = new KeyboardAxis() {
        Right = KeyCode.RightArrow, Up = KeyCode.UpArrow, Left = KeyCode.LeftArrow, Down = KeyCode.DownArrow
    };

    GameObject mouseCenterObject = null;

    /// <summary>
    /// Factor applied to the vertical screen offset before normalising, so upward and downward
    /// cursor offsets count for less than sideways ones.
    /// </summary>
    float perspectiveCorrectY = 0.7f;

    /// <summary>
    /// Keeps only the game object, whose transform position is read afresh on every direction
    /// query.
    /// </summary>
    protected override void TargetUpdated(TTarget target) {
        mouseCenterObject = target.gameObject;
    }

    /// <summary>
    /// Each opposing pair sums to zero when both keys are held, e.g. D and A together give 1 + -1 =
    /// 0. Axes without a key pair, such as the rake axes, always read 0.
    /// </summary>
    public override float Axis(InputAxis axis) {
        switch(axis) {
            case InputAxis.MoveX:
                return (Input.GetKey(moveAxis.Right) ? 1.0f : 0.0f) + (Input.GetKey(moveAxis.Left) ? -1.0f : 0.0f);
            case InputAxis.MoveY:
                return (Input.GetKey(moveAxis.Up) ? 1.0f : 0.0f) + (Input.GetKey(moveAxis.Down) ? -1.0f : 0.0f);

            case InputAxis.MenuX:
                return (Input.GetKey(menuAxis.Right) ? 1.0f : 0.0f) + (Input.GetKey(menuAxis.Left) ? -1.0f : 0.0f);
            case InputAxis.MenuY:
                return (Input.GetKey(menuAxis.Up) ? 1.0f : 0.0f) + (Input.GetKey(menuAxis.Down) ? -1.0f : 0.0f);

            default:
                return 0.0f;
        }
    }

    /// <summary>
    /// Returns a unit direction on screen from the stored object to the cursor, or zero when no
    /// target object has been stored. Example: an offset of (100, 100) scales to (100, 70) and
    /// normalises to about (0.819, 0.573).
    /// </summary>
    Vector3 GetHeroToMouseVector() {
        if(mouseCenterObject == null)
            return Vector3.zero;

        Vector3 mousePosition = Input.mousePosition;
        Vector3 worldPoint = mouseCenterObject.transform.position;
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(worldPoint);
        Vector3 delta = mousePosition - screenPoint;
        // Screen depth is no part of the direction on screen.
        delta.z = 0;

        // Stupid iso
        delta.y *= perspectiveCorrectY;
        return delta.normalized;
    }

    /// <summary>
    /// Because the mouse table is checked first, a button mapped in both tables follows the mouse
    /// button.
    /// </summary>
    public override bool ButtonDown(InputButton button) {
        if(buttonMappingMouse.ContainsKey(button)) {
            // Button mapped to mouse button
            return Input.GetMouseButton(buttonMappingMouse[button]);
        } else if(buttonMappingKeyboard.ContainsKey(button)) {
            // Button mapped to keyboard key
            return Input.GetKey(buttonMappingKeyboard[button]);
        } else {
            // Button not mapped
            return false;
        }
    }

    /// <summary>
    /// True only on the frame the mapped key or mouse button went down, unlike ButtonDown, which
    /// stays true while it is held.
    /// </summary>
    public override bool ButtonPressedThisFrame(InputButton button) {
        if(buttonMappingMouse.ContainsKey(button)) {
            // Button mapped to mouse button
            return Input.GetMouseButtonDown(buttonMappingMouse[button]);
        } else if(buttonMappingKeyboard.ContainsKey(button)) {
            // Button mapped to keyboard key
            return Input.GetKeyDown(buttonMappingKeyboard[button]);
        } else {
            // Button not mapped
            return false;
        }
    }

    public override bool ButtonReleasedThisFrame(InputButton button) {
        if(buttonMappingMouse.ContainsKey(button)) {
            // Button mapped to mouse button
            return Input.GetMouseButtonUp(buttonMappingMouse[button]);
        } else if(buttonMappingKeyboard.ContainsKey(button)) {
            // Button mapped to keyboard key
            return Input.GetKeyUp(buttonMappingKeyboard[button]);
        } else {
            // Button not mapped
            return false;
        }
    }
}
}
