/*
 * Immediate-mode OnGUI helpers. Capture reads the mouse position in GUI coordinates and latches a
 * left click. Click consumes that latch so only one control reacts to each click. Capture is
 * expected to run each frame before controls are drawn. Fills and images are drawn as GUI.Label
 * backgrounds with cached GUIStyles, and each 8-bit RGBA colour gets its own 2x2 texture. Button
 * combines Fill, Frame and Text and reports a consumed click.
 */
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenroLix
{
    // Drawing and buttons for the OnGUI layer.
    internal static class Ui
    {
        // Legacy Input.mousePosition throws under the new Input System. Falls back to the new one when the old path is unreachable.
        private static Vector2 MouseGui()
        {
            Vector2 p = new Vector2();
            bool got = false;
            try { p = Input.mousePosition; got = true; } catch { }
            if (!got)
            {
                try
                {
                    Mouse m = Mouse.current;
                    if (m != null) p = m.position.ReadValue();
                }
                catch { }
            }
            // Screen y counts up from the bottom while GUI y counts down from the top, so y 100 on
            // a 1080 px screen becomes 980.
            return new Vector2(p.x, Screen.height - p.y);
        }

        private static Vector2 _mouse;
        private static bool _click;
        private static int _clickFrame;

        public static void Capture()
        {
            _mouse = MouseGui();
            // A latched click that nobody consumes is dropped once more than one frame has passed.
            // A click set on frame 50 is still available on frame 51 and cleared by the first
            // Capture on frame 52.
            if (ElleFen.Keys.MouseDown(0))
            {
                _click = true;
                _clickFrame = Time.frameCount;
            }
            else if (_click && Time.frameCount - _clickFrame > 1)
            {
                _click = false;
            }
        }

        public static Vector2 MousePos => _mouse;
        public static bool Hover(Rect r) => r.Contains(_mouse);

        public static bool Click(Rect r)
        {
            if (!_click || !r.Contains(_mouse)) return false;
            // Consuming the latch stops overlapping buttons, or later OnGUI events in the same
            // frame, from also firing.
            _click = false;
            return true;
        }

        // Styles are cached per text layout and per fill colour.
        private static readonly Dictionary<int, GUIStyle> Styles = new Dictionary<int, GUIStyle>();
        private static readonly Dictionary<int, GUIStyle> Solid = new Dictionary<int, GUIStyle>();

        private static GUIStyle SolidStyle(Color c)
        {
            // Each channel is clamped and rounded to 0..255; for example, 0.6 becomes 153.
            int r8 = (int)(Math.Clamp(c.r, 0f, 1f) * 255f + 0.5f);
            int g8 = (int)(Math.Clamp(c.g, 0f, 1f) * 255f + 0.5f);
            int b8 = (int)(Math.Clamp(c.b, 0f, 1f) * 255f + 0.5f);
            int a8 = (int)(Math.Clamp(c.a, 0f, 1f) * 255f + 0.5f);
            // Packs RGBA into one int, so colours that round to the same bytes share one style and
            // texture.
            int key = (r8 << 24) | (g8 << 16) | (b8 << 8) | a8;
            // A cached style is rebuilt if its texture has been destroyed.
            if (Solid.TryGetValue(key, out GUIStyle s) && s != null && s.normal.background != null) return s;

            // Past 600 colours the cache is emptied, textures and all.
            if (Solid.Count > 600)
            {
                foreach (GUIStyle old in Solid.Values)
                    if (old != null && old.normal.background != null) UnityEngine.Object.Destroy(old.normal.background);
                Solid.Clear();
            }

            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            Color32 c32 = new Color32((byte)r8, (byte)g8, (byte)b8, (byte)a8);
            tex.SetPixels32(new Il2CppStructArray<Color32>(new[] { c32, c32, c32, c32 }));
            tex.Apply();
            // DontUnloadUnusedAsset keeps an unused-asset unload from freeing the texture while
            // the cache still holds it.
            tex.hideFlags = HideFlags.DontUnloadUnusedAsset;

            s = new GUIStyle();
            s.normal.background = tex;
            s.border = new RectOffset(0, 0, 0, 0);
            s.padding = new RectOffset(0, 0, 0, 0);
            s.margin = new RectOffset(0, 0, 0, 0);
            Solid[key] = s;
            return s;
        }

        public static void Fill(Rect r, Color c)
        {
            // Fills that are almost transparent are skipped without creating a texture.
            if (c.a <= 0.003f) return;
            GUI.Label(r, "", SolidStyle(c));
        }
        private static readonly Dictionary<IntPtr, GUIStyle> Pictures = new Dictionary<IntPtr, GUIStyle>();

        // Draws a texture as a label background. The style is cached per texture.
        public static void Image(Rect r, Texture2D tex)
        {
            if (tex == null) return;
            // Keyed by native pointer. A cached style that holds another texture (the old one was
            // destroyed and this one got its pointer) is rebuilt.
            if (!Pictures.TryGetValue(tex.Pointer, out GUIStyle s) || s == null || s.normal.background != tex)
            {
                s = new GUIStyle();
                s.normal.background = tex;
                s.border = new RectOffset(0, 0, 0, 0);
                s.padding = new RectOffset(0, 0, 0, 0);
                Pictures[tex.Pointer] = s;
            }
            GUI.Label(r, "", s);
        }

        // Draws a texture with Graphics.DrawTexture, during repaint only.
        public static void Picture(Rect r, Texture tex)
        {
            if (tex == null) return;
            Event e = Event.current;
            // Layout and input events draw nothing; Graphics.DrawTexture is only called during the
            // repaint pass.
            if (e == null || e.type != EventType.Repaint) return;
            Graphics.DrawTexture(r, tex);
        }

        public static void Frame(Rect r, Color c, float t = 2f)
        {
            // Four strips of thickness t run along the top, bottom, left and right edges; the
            // corners are painted twice.
            Fill(new Rect(r.x, r.y, r.width, t), c);
            Fill(new Rect(r.x, r.yMax - t, r.width, t), c);
            Fill(new Rect(r.x, r.y, t, r.height), c);
            Fill(new Rect(r.xMax - t, r.y, t, r.height), c);
        }

        public static void Text(Rect r, string s, int size, Color c,
            TextAnchor a = TextAnchor.MiddleCenter, bool bold = true, bool wrap = true)
        {
            // The key packs wrap into bit 0, bold into bit 1, the anchor (0..8) times 4 and the
            // size times 64. Size 17, MiddleCenter (4), bold and wrapped gives 1088 + 16 + 2 + 1 =
            // 1107.
            int key = size * 64 + (int)a * 4 + (bold ? 2 : 0) + (wrap ? 1 : 0);
            if (!Styles.TryGetValue(key, out GUIStyle st) || st == null)
            {
                st = new GUIStyle(GUI.skin.label)
                {
                    fontSize = size,
                    alignment = a,
                    fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
                    wordWrap = wrap
                };
                Styles[key] = st;
            }
            // Text colour is set on every call because one cached style serves all colours.
            st.normal.textColor = c;
            GUI.Label(r, s ?? "", st);
        }

        public static bool Button(Rect r, string label, bool enabled = true,
            bool selected = false, int size = 17)
        {
            // The hover highlight only applies to enabled buttons.
            bool h = enabled && r.Contains(_mouse);
            Color fill = !enabled ? new Color(0.18f, 0.18f, 0.20f, 0.9f)
                : selected ? new Color(0.85f, 0.65f, 0.20f, 0.97f)
                : h ? new Color(0.36f, 0.32f, 0.46f, 0.97f)
                : new Color(0.24f, 0.22f, 0.30f, 0.95f);
            Fill(r, fill);
            Frame(r, enabled ? new Color(1f, 1f, 1f, h ? 0.55f : 0.25f) : new Color(1f, 1f, 1f, 0.08f), 2f);
            Text(r, label, size, !enabled ? new Color(0.5f, 0.5f, 0.55f)
                : selected ? Color.black : Color.white,
                TextAnchor.MiddleCenter, true, true);
            // A disabled button never calls Click, so it leaves the latched click for other
            // controls.
            return enabled && Click(r);
        }
    }
}
