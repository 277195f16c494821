/*
 * Tracks a timed right-mouse hold on one target object, completing after 0.6 seconds of unscaled
 * time and exposing Progress for the bar that Draw paints. The caller must call Held every frame.
 * _lastFrame records the last call, so a gap of more than two frames restarts the hold and hides
 * the bar. Releasing the button, switching target or equipping a weapon resets the progress. Draw
 * paints the bar through Ui.Fill and only does so while Showing is true.
 */
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenroLix
{
    // Right-mouse hold pickup. Ignored while a ranged or melee weapon is equipped.
    internal static class PickupHold
    {
        /// <summary>
        /// Measured in unscaled time, so a changed time scale does not shorten or lengthen the
        /// hold.
        /// </summary>
        private const float Seconds = 0.6f;

        /// <summary>
        /// Unscaled time the current hold began; -1 means no hold is running.
        /// </summary>
        private static float _start = -1f;
        /// <summary>
        /// Instance ID of the object the running hold belongs to; 0 when there is no target.
        /// </summary>
        private static int _target;
        private static int _lastFrame = -10;

        public static float Progress { get; private set; }

        /// <summary>
        /// The bar is visible only if Held ran within the last two frames. A call on frame 100
        /// still shows on frame 102 but not on frame 103.
        /// </summary>
        public static bool Showing => Progress > 0f && Time.frameCount - _lastFrame <= 2;

        // True on the frame the hold completes.
        public static bool Held(GameObject target)
        {
            int id = target != null ? target.GetInstanceID() : 0;
            int frame = Time.frameCount;
            // More than two frames without a call counts as a break, so the hold restarts instead
            // of crediting the gap.
            bool resumed = frame - _lastFrame > 2;
            _lastFrame = frame;

            if (id == 0 || !MouseHeld() || HoldingWeapon())
            {
                _start = -1f;
                Progress = 0f;
                _target = id;
                return false;
            }

            // A new hold begins when none is running, the target changed, or calls lapsed.
            if (_start < 0f || id != _target || resumed)
            {
                _target = id;
                Progress = 0f;
                // Starting also needs ElleFen.Keys.MouseDown(1) to be true; otherwise the hold
                // stays unarmed and the check repeats on the next call.
                if (!ElleFen.Keys.MouseDown(1))
                {
                    _start = -1f;
                    return false;
                }
                _start = Time.unscaledTime;
            }

            // For example, 0.3 seconds after the start Progress is 0.5, and it is clamped to 1
            // from 0.6 seconds on.
            Progress = Mathf.Clamp01((Time.unscaledTime - _start) / Seconds);
            if (Progress < 1f) return false;

            // Reset after completing, so true comes back for a single call and the next hold must
            // pass the start check again.
            _start = -1f;
            Progress = 0f;
            return true;
        }

        /// <summary>
        /// Tries legacy Input first, then the new Input System mouse if that throws, and returns
        /// false if both fail.
        /// </summary>
        private static bool MouseHeld()
        {
            try { return Input.GetMouseButton(1); }
            catch
            {
                try
                {
                    Mouse m = Mouse.current;
                    return m != null && m.rightButton.isPressed;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Any failure while reading the inventory counts as no weapon, so pickup is not blocked.
        /// </summary>
        private static bool HoldingWeapon()
        {
            try
            {
                Equippable eq = PlayerSingleton<PlayerInventory>.Instance?.Equippable;
                if (eq == null) return false;
                return eq.TryCast<Equippable_RangedWeapon>() != null || eq.TryCast<Equippable_MeleeWeapon>() != null;
            }
            catch { return false; }
        }

        public static void Draw()
        {
            if (!Showing) return;

            const float w = 220f;
            // The bar is 220 px wide, centred horizontally and 40 px below 68% of the screen
            // height; the second fill covers the width times Progress.
            float x = Screen.width * 0.5f - w * 0.5f;
            float y = Screen.height * 0.68f + 40f;
            Ui.Fill(new Rect(x, y, w, 8f), new Color(0f, 0f, 0f, 0.6f));
            Ui.Fill(new Rect(x, y, w * Progress, 8f), new Color(1f, 1f, 1f, 0.9f));
        }
    }
}
