namespace ElleFen
{
    using System;
    using UnityEngine;
    using UnityEngine.InputSystem;

    /// Presses read through the legacy Input manager, or the new Input System where the legacy one
    /// throws.
    public static class Keys
    {
        /// True on the frame the mouse button (0 left, 1 right) goes down.
        public static bool MouseDown(int button)
        {
            try { return Input.GetMouseButtonDown(button); }
            catch
            {
                try
                {
                    Mouse m = Mouse.current;
                    return m != null && (button == 0 ? m.leftButton : m.rightButton).wasPressedThisFrame;
                }
                catch { return false; }
            }
        }

        /// True on the frame the key goes down.
        public static bool Pressed(KeyCode key)
        {
            try { return Input.GetKeyDown(key); }
            catch
            {
                try
                {
                    Keyboard k = Keyboard.current;
                    return k != null && Enum.TryParse(key.ToString(), out Key nk) && k[nk].wasPressedThisFrame;
                }
                catch { return false; }
            }
        }
    }
}
