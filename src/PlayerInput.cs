/*
 * Defines the player's input actions as static fields, each with a single fixed binding, and turns
 * an action's bindings into display text. Other code reads values straight from these fields, as
 * PlayerMovement does with Look, Move and Sprint.
 */
using UnityEngine.InputSystem;

public static class PlayerInput
{
    public static readonly InputAction Player_AttackPrimary = new("AttackPrimary", binding: "<Mouse>/leftButton");
    public static readonly InputAction Player_AttackSecondary = new("AttackSecondary", binding: "<Mouse>/rightButton");
    public static readonly InputAction Player_Reload = new("Reload", binding: "<Keyboard>/r");
    public static readonly InputAction Player_ToggleFlashlight = new("ToggleFlashlight", binding: "<Keyboard>/f");
    public static readonly InputAction Player_InteractTap = new("InteractTap", binding: "<Keyboard>/e");
    /// <summary>
    /// Move has only the gamepad left-stick binding, so keyboard keys give no movement unless a
    /// test sets this control directly.
    /// </summary>
    public static readonly InputAction Player_Move = new("Move", binding: "<Gamepad>/leftStick");
    public static readonly InputAction Player_Look = new("Look", binding: "<Mouse>/delta");
    public static readonly InputAction Player_Sprint = new("Sprint", binding: "<Keyboard>/leftShift");

    public static string GetDisplayString(InputAction action)
    {
        return action.GetBindingDisplayString();
    }
}
