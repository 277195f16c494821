/*
 * Keeps the pieces placed in the current save and drives them each frame. Update watches
 * FortifyApi.InGame. When it turns true, Enter registers the catalog in the shops and rebuilds the
 * pieces from the saved "placed" text; when it turns false, Leave destroys them. While in a save
 * and Kit is not busy, each frame finds the piece looked at, runs its use action on E, picks it up
 * after a hold and places the held catalog item on a left click. SavePieces, hooked to
 * FortifyApi.BeforeSave by Init, writes the pieces back, and DrawHint shows the keys for what is
 * looked at and held. Init must run first, and Update does nothing until Ok is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElleFen;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;

namespace ZenroLix
{
    // Runs the kit inside the mod: the catalog in the shops, the placed pieces kept with the save,
    // and looking at, using, picking up and placing pieces.
    internal static class Host
    {
        /// <summary>
        /// Both are in world units. Reach caps the flat distance LookedAt accepts, and
        /// PlaceDistance sets how far ahead Place puts a piece.
        /// </summary>
        private const float Reach = 3f;
        private const float PlaceDistance = 2f;
        // Trees stay this far (plus TreeCut's own margin) from a piece's centre.
        private const float ClearRadius = 1.5f;

        /// <summary>
        /// Turn is the snapped yaw in degrees, kept so SavePieces writes back the exact angle. Key
        /// names the piece's clearing in TreeCut and is unique per placed object through its
        /// instance id.
        /// </summary>
        private sealed class Piece
        {
            public ItemSpec Spec;
            public GameObject Go;
            public float Turn;
            public string Key;
        }

        private static readonly List<Piece> Pieces = new List<Piece>();
        private static string _prefix;
        private static string[] _shops;
        private static Action _loaded, _leaving;
        /// <summary>
        /// The InGame value seen on the last frame, so Enter and Leave run once per change rather
        /// than every frame.
        /// </summary>
        private static bool _in;
        /// <summary>
        /// Set each frame by Update and read by DrawHint; cleared as soon as its piece is removed.
        /// </summary>
        private static Piece _looked;

        // Set by the mod once everything is in place; nothing runs before.
        public static bool Ok;

        /// <summary>
        /// Each call adds another BeforeSave handler, so it is meant to run once. Null shops gives
        /// the two hardware stores.
        /// </summary>
        public static void Init(MelonMod mod, string key, string title, string prefix, string[] shops, Action loaded, Action leaving)
        {
            Kit.Log = mod.LoggerInstance;
            MelonPreferences.CreateCategory(key, title);
            _prefix = prefix;
            _shops = shops ?? new[] { "Dan's Hardware", "Handy Hank's Hardware" };
            _loaded = loaded;
            _leaving = leaving;
            FortifyApi.BeforeSave += SavePieces;
        }

        // False unless the kit runs and a save is loaded.
        public static bool Update()
        {
            if (!Ok) return false;
            bool inGame = FortifyApi.InGame;
            if (inGame != _in)
            {
                _in = inGame;
                if (inGame) Enter(); else Leave();
            }
            if (!inGame) return false;
            TreeCut.Update();
            // While Kit is busy the save still counts as loaded, but _looked is not refreshed and
            // no use, pickup or placement happens.
            if (Kit.Busy()) return true;

            _looked = LookedAt();
            if (_looked != null && Keys.Pressed(KeyCode.E) && Kit.Use.TryGetValue(_looked.Spec.Id, out var use)) use(_looked.Go);
            if (PickupHold.Held(_looked?.Go) && Kit.CanPickUp(_looked.Go)) PickUp(_looked);
            var held = Held();
            // Placement runs after pickup, so one frame can both pick up a piece and place the
            // held item.
            if (held != null && Keys.MouseDown(0)) Place(held);
            // Gives one of every catalog item, and only when a key is set and MelonDebug is on.
            if (Kit.DevGiveKey != KeyCode.None && Keys.Pressed(Kit.DevGiveKey) && MelonDebug.IsEnabled())
                foreach (var spec in Catalog.Items) Give(spec.Id);
            return true;
        }

        private static void Enter()
        {
            Catalog.Register(_shops);
            // Each line is "id x y z turn", as SavePieces writes it. For example, "bench 1.5 0 -2
            // 90" puts a bench at (1.5, 0, -2) turned 90 degrees. Ids the catalog does not know
            // are skipped.
            foreach (var line in (FortifyApi.GetData(_prefix + "placed") ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var f = line.Split(' ');
                var spec = Catalog.Get(f[0]);
                if (spec != null) Spawn(spec, new Vector3(Num(f[1]), Num(f[2]), Num(f[3])), Num(f[4]));
            }
            // Called after the pieces exist, so the callback can find them.
            _loaded?.Invoke();
        }

        private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static void Leave()
        {
            // Called before the pieces are destroyed, while they still exist.
            _leaving?.Invoke();
            foreach (var p in Pieces) UnityEngine.Object.Destroy(p.Go);
            Pieces.Clear();
            _looked = null;
            TreeCut.Reset();
        }

        // One line a piece: id, position and turn.
        private static void SavePieces()
        {
            // Outside a save there are no pieces, so nothing is written and the stored text stays
            // as it was.
            if (!_in) return;
            FortifyApi.SetData(_prefix + "placed", string.Join("\n", Pieces.Select(p =>
            {
                var v = p.Go.transform.position;
                // Invariant formatting keeps '.' as the decimal point, which matches Num.
                return FormattableString.Invariant($"{p.Spec.Id} {v.x} {v.y} {v.z} {p.Turn}");
            })));
        }

        // The nearest piece within reach and within about 60 degrees of where the player faces.
        private static Piece LookedAt()
        {
            var me = Player.Local.transform;
            Piece best = null;
            float bestDist = Reach;
            foreach (var p in Pieces)
            {
                // Height is dropped, so pieces above or below still count. Dot > 0.5 × dist means
                // the angle to a level forward is under 60 degrees. For example, a piece at d =
                // (1, 0, 2) while facing +z has dist 2.24 and dot 2 > 1.12, so it counts.
                var d = p.Go.transform.position - me.position;
                d.y = 0f;
                float dist = d.magnitude;
                if (dist < bestDist && Vector3.Dot(d, me.forward) > 0.5f * dist) { best = p; bestDist = dist; }
            }
            return best;
        }

        // The catalog item in the player's hand, if any.
        private static ItemSpec Held()
        {
            var eq = PlayerSingleton<PlayerInventory>.Instance?.EquippedItem;
            return eq == null ? null : Catalog.Get(eq.ID);
        }

        private static void Give(string id) =>
            PlayerSingleton<PlayerInventory>.Instance?.AddItemToInventory(new ItemInstance { Definition = Registry.GetItem(id) });

        // On the ground in front of the player, turned to the player's facing in RotateStep steps.
        private static void Place(ItemSpec spec)
        {
            var me = Player.Local.transform;
            var f = me.forward;
            // The yaw comes from forward's x and z, so facing +x gives 90. The position uses the
            // raw yaw and the turn uses the snapped one: yaw 100 with step 45 rounds 2.22 to 2,
            // which turns the piece 90 degrees.
            float yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            Spawn(spec, me.position + Quaternion.Euler(0f, yaw, 0f) * Vector3.forward * PlaceDistance, Mathf.Round(yaw / spec.RotateStep) * spec.RotateStep);
            var inv = PlayerSingleton<PlayerInventory>.Instance;
            var eq = inv.EquippedItem;
            // One item is used per placement; the last one is removed from the inventory and the
            // hand is emptied.
            if (--eq.Quantity <= 0) { inv.Items.Remove(eq); inv.EquippedItem = null; }
        }

        // Ground pieces stand on the land, so the trees there are cleared.
        private static void Spawn(ItemSpec spec, Vector3 pos, float turn)
        {
            var go = spec.BuildModel();
            go.transform.position = pos;
            go.transform.rotation = Quaternion.Euler(0f, turn, 0f);
            var piece = new Piece { Spec = spec, Go = go, Turn = turn, Key = _prefix + go.GetInstanceID() };
            Pieces.Add(piece);
            TreeCut.Add(piece.Key, pos, ClearRadius);
        }

        private static void PickUp(Piece piece)
        {
            // Kit.OnRemoved gets the object before Destroy, while it is still live. Clearing
            // _looked stops DrawHint from naming a piece that is gone.
            Pieces.Remove(piece);
            TreeCut.Remove(piece.Key);
            Give(piece.Spec.Id);
            Kit.OnRemoved(piece.Go);
            UnityEngine.Object.Destroy(piece.Go);
            _looked = null;
        }

        public static void DrawHint()
        {
            var lines = new List<string>();
            if (_looked != null)
            {
                if (Kit.Use.ContainsKey(_looked.Spec.Id)) lines.Add("E: use the " + _looked.Spec.Name);
                lines.Add("Hold right mouse: pick up the " + _looked.Spec.Name);
            }
            var held = Held();
            if (held != null) lines.Add("Left click: place the " + held.Name);
            if (lines.Count > 0)
                Ui.Text(new Rect(Screen.width * 0.5f - 300f, Screen.height * 0.68f, 600f, 36f), string.Join("    ", lines), 18, Color.white);
            PickupHold.Draw();
        }
    }
}
