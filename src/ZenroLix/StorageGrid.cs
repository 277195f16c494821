/*
 * Forces the storage menu's slot grid to a fixed column count and shifts its close button down by
 * the extra rows. The game's original values are saved the first time each one is changed.
 * _changed and _btnMoved mark which saved values are pending. Restore writes them back to the
 * StorageMenu singleton and clears both flags. Patch installs Before as a Harmony prefix on the
 * menu's Open, Close and CloseMenu methods, so Restore runs before the game opens or closes the
 * menu. Columns may be called again and again.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZenroLix
{
    // Sets the storage menu's grid to a fixed column count and moves its close button to match.
    // The original layout is put back whenever the menu opens or closes.
    internal static class StorageGrid
    {
        private static bool _changed;
        private static bool _btnMoved;
        private static bool _patched;
        private static GridLayoutGroup.Constraint _constraintWas;
        private static int _countWas;
        private static Vector2 _btnWas;

        // Optional. Without it the layout is put back only when Restore is called directly.
        public static void Patch(HarmonyLib.Harmony h)
        {
            // _patched is set before the try, so a patch attempt that fails is never retried.
            if (_patched || h == null) return;
            _patched = true;
            try
            {
                HarmonyMethod pre = new HarmonyMethod(typeof(StorageGrid), nameof(Before));
                int hooked = 0;
                foreach (MethodInfo m in AccessTools.GetDeclaredMethods(typeof(StorageMenu)))
                    if (m.Name == "Open" || m.Name == "Close" || m.Name == "CloseMenu")
                    {
                        // Each overload with a matching name is prefixed, and each one counts
                        // toward hooked.
                        h.Patch(m, prefix: pre);
                        hooked++;
                    }
                if (hooked == 0)
                    Kit.Log?.Warning("Storage screen: nothing to hook, so its layout is put back when ours closes only.");
            }
            catch (Exception e)
            {
                Kit.Log?.Warning("Storage screen: " + e.Message);
            }
        }

        private static void Before() { Restore(); }

        public static void Columns(StorageMenu menu, int cols, int slots)
        {
            GridLayoutGroup g = menu?.SlotGridLayout;
            if (g == null || cols < 1) return;

            // Saved only on the first change since the last Restore, so repeated calls do not
            // record our own values as the originals.
            if (!_changed) { _constraintWas = g.constraint; _countWas = g.constraintCount; _changed = true; }
            // For example, 10 slots in 4 columns gives 3 rows.
            int rows = Mathf.CeilToInt((float)slots / cols);
            g.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            g.constraintCount = cols;

            RectTransform btn = menu.CloseButtonContainer;
            if (btn == null) return;
            if (!_btnMoved) { _btnWas = btn.anchoredPosition; _btnMoved = true; }
            // Moves the button down by one cell height plus spacing for each row beyond the first.
            // It is measured from the saved position, so repeated calls do not add up; 3 rows of
            // 80 px cells with 10 px spacing move it 180 px.
            btn.anchoredPosition = _btnWas - new Vector2(0f, Mathf.Max(0, rows - 1) * (g.cellSize.y + g.spacing.y));
        }

        public static void Restore()
        {
            if (!_changed && !_btnMoved) return;
            try
            {
                StorageMenu menu = Singleton<StorageMenu>.Instance;
                GridLayoutGroup g = menu != null ? menu.SlotGridLayout : null;
                if (_changed && g != null)
                {
                    g.constraint = _constraintWas;
                    g.constraintCount = _countWas;
                }
                RectTransform btn = menu != null ? menu.CloseButtonContainer : null;
                if (_btnMoved && btn != null) btn.anchoredPosition = _btnWas;
            }
            catch { }
            // Both flags clear even when restoring threw or the menu was gone, so stale saved
            // values are not written back later.
            _changed = false;
            _btnMoved = false;
        }
    }
}
