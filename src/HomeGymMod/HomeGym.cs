[assembly: MelonLoader.MelonInfo(typeof(HomeGymMod.GymCore), "Home Gym", "1.0.0", "Home Gym")]

namespace HomeGymMod
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using ElleFen;
    using Il2CppScheduleOne.Combat;
    using Il2CppScheduleOne.DevUtilities;
    using Il2CppScheduleOne.PlayerScripts;
    using Il2CppScheduleOne.PlayerScripts.Health;
    using UnityEngine;
    using ZenroLix;

    /// <summary>
    /// Home Gym: train at home, get stronger for good.
    /// Press E at a bench, treadmill or heavy bag and work through a set: hit Space when the bar is
    /// in the green on the bench, tap A and D in turn to keep your pace in the green on the
    /// treadmill, and throw the punch the heavy bag calls. Every few sets raises a stat:
    ///   Strength - take up to 40% less damage;
    ///   Cardio   - sprint up to twice as long and, where the game allows it, move up to 10% faster;
    ///   Power    - your punches land up to 60% harder.
    /// The levels live in your save; the stat changes themselves are not saved.
    ///
    /// Needs MelonLoader 0.7 and S1API 3.2.3 or newer.
    /// </summary>
    public sealed class GymCore : MelonLoader.MelonMod
    {
        internal const string BenchId = "gym_bench";
        internal const string BagId = "gym_bag";
        internal const string TreadId = "gym_treadmill";
        internal const string MatId = "gym_mat";

        private static float _warnedAt = -100f;
        private static MelonLoader.MelonPreferences_Entry<float> _price;

        public override void OnInitializeMelon()
        {
            try
            {
                // On leaving a session the workout is ended before the stat changes are reverted.
                Host.Init(this, "HomeGym", "Home Gym", "gym_", null, Fitness.Load, () =>
                {
                    Workout.End();
                    Fitness.Revert();
                });
                FortifyApi.BeforeSave += Fitness.Save;

                // Strength takes a share off the damage that lands on your health (see Fitness.DamageCut).
                try
                {
                    var m = HarmonyLib.AccessTools.Method(typeof(PlayerHealth), "TakeDamage");
                    // If this patch fails, only the damage cut is lost and the rest of the mod
                    // still loads.
                    HarmonyInstance.Patch(m, prefix: new HarmonyLib.HarmonyMethod(typeof(Fitness), "TakeDamagePrefix"));
                }
                catch (Exception e) { LoggerInstance.Warning("Strength won't soften hits (" + e.Message + ")."); }

                _price = MelonLoader.MelonPreferences.GetCategory("HomeGym")
                    .CreateEntry("PriceMultiplier", 1f, "Price multiplier", "Multiplies the shop prices (1 = normal, 0 = free). Applies after a game restart.");
                // Read each time it is asked for; before the entry exists this gives 1.
                Kit.PriceMultiplier = () => _price?.Value ?? 1f;

                FortifyApi.SetNotifyIcon(BenchId);

                Catalog.Add(new ItemSpec
                {
                    Id = BenchId, Name = "Weight Bench", Kind = PlaceKind.Ground,
                    Price = 1200f, RotateStep = 90f, StackLimit = 3,
                    IconColor = new Color(0.10f, 0.10f, 0.12f),
                    BuildModel = GymModels.Bench,
                    Description = "A flat bench with a rack and a loaded barbell. Press E to bench press: hit Space when the bar is in the green. Every few sets you get stronger (Strength): take up to 40% less damage, for good."
                });
                Catalog.Add(new ItemSpec
                {
                    Id = BagId, Name = "Heavy Bag", Kind = PlaceKind.Ground,
                    Price = 450f, RotateStep = 90f, StackLimit = 3,
                    IconColor = new Color(0.62f, 0.07f, 0.06f),
                    BuildModel = GymModels.Bag,
                    Description = "A heavy bag on a stand. Press E to train: throw the punch it calls (W jab, A left hook, D right hook) before time runs out. Builds Power: up to 60% harder punches for good."
                });
                Catalog.Add(new ItemSpec
                {
                    Id = TreadId, Name = "Treadmill", Kind = PlaceKind.Ground,
                    Price = 1800f, RotateStep = 90f, StackLimit = 3,
                    IconColor = new Color(0.62f, 0.64f, 0.67f),
                    BuildModel = GymModels.Treadmill,
                    Description = "A treadmill with a lit console. Press E to run: tap A and D in turn and keep your pace in the green. Builds Cardio: sprint up to twice as long and move up to 10% faster, for good."
                });
                Catalog.Add(new ItemSpec
                {
                    Id = MatId, Name = "Gym Flooring", Kind = PlaceKind.Ground,
                    Price = 120f, RotateStep = 90f, StackLimit = 20,
                    IconColor = new Color(0.09f, 0.09f, 0.10f),
                    BuildModel = GymModels.Mat,
                    IconModel = GymModels.MatIcon,
                    Description = "Four tiles of black rubber gym flooring (2 x 2 m). Lay down as many as you like."
                });

                // The flooring gets no use action, so pressing E on it starts nothing.
                Kit.Use[BenchId] = Workout.TryUse;
                Kit.Use[BagId] = Workout.TryUse;
                Kit.Use[TreadId] = Workout.TryUse;
                Kit.Busy = () => Workout.Active;
                // Equipment can't be picked up during a workout, and removing any piece ends the
                // workout in progress.
                Kit.CanPickUp = _ => !Workout.Active;
                Kit.Removed += _ => { if (Workout.Active) Workout.End(); };
                Kit.DevGiveKey = KeyCode.M;
                Host.Ok = true;
                LoggerInstance.Msg("Home Gym loaded. The equipment is at Dan's Hardware and Handy Hank's Hardware.");
            }
            catch (Exception e)
            {
                LoggerInstance.Error("Home Gym couldn't start: " + e.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer.");
            }
        }

        public override void OnUpdate()
        {
            if (!Host.Update()) return;
            // A failure here is swallowed on its own so fitness and workout still update.
            try { Ui.Capture(); } catch { }
            try { Fitness.Update(); Workout.Update(); }
            catch (Exception e)
            {
                // At most one warning per 30 seconds of real time; the starting value of -100 lets
                // the first one through at once.
                if (Time.unscaledTime - _warnedAt > 30f) { _warnedAt = Time.unscaledTime; LoggerInstance.Warning("Home gym: " + e.Message); }
            }
        }

        public override void OnGUI()
        {
            if (!Host.Ok || !FortifyApi.InGame) return;
            if (Workout.Active)
            {
                try { Workout.Draw(); } catch { }
            }
            else Host.DrawHint();
        }
    }

    /// <summary>Your fitness: three stats that climb the more you train them, and what they do.
    /// Strength softens hits; Cardio lets you sprint longer and move faster; Power makes your
    /// punches hit harder. Each stat caps at level 10, and up to 8 sets a day count per stat.
    /// Levels live in your save; the stat changes they make are not saved and are undone when
    /// you leave the game.</summary>
    internal static class Fitness
    {
        public const int MaxLevel = 10;
        public const int SetsPerDay = 8;
        public static readonly string[] Names = { "Strength", "Cardio", "Power" };

        internal sealed class Data
        {
            /// <summary>
            /// Each array is indexed by Stat: 0 Strength, 1 Cardio, 2 Power, matching Names.
            /// </summary>
            public int[] Level { get; set; } = new int[Names.Length];
            public int[] Xp { get; set; } = new int[Names.Length];
            public int[] Today { get; set; } = new int[Names.Length];
            /// <summary>
            /// -1 matches no in-game day, so the first Roll always clears Today.
            /// </summary>
            public int Day { get; set; } = -1;
        }
        private static Data _d = new Data();
        private static float _speedFactor = 1f;
        private static float _lastStamina = -1f;
        private static readonly Dictionary<IntPtr, (float Min, float Max)> PunchBase = new Dictionary<IntPtr, (float, float)>();

        /// <summary>The speed boost is only used when the game's static move speed multiplier is
        /// writable; this is checked once.</summary>
        private static bool SpeedOk => _speedOk < 0 ? (_speedOk = Statics.Writable<PlayerMovement>("StaticMoveSpeedMultiplier") ? 1 : 0) == 1 : _speedOk == 1;
        /// <summary>
        /// -1 means not checked yet, 1 writable, 0 not writable.
        /// </summary>
        private static int _speedOk = -1;

        // ---- levels ----

        public static int Level(Stat s) => _d.Level[(int)s];
        public static int Xp(Stat s) => _d.Xp[(int)s];
        /// <summary>
        /// Sets for the next level: 2 at level 0, 20 at level 9; 110 sets in all to reach level 10.
        /// </summary>
        public static int Need(Stat s) => 2 * (Level(s) + 1);

        // ---- the daily limit ----

        public static int Today(Stat s) { Roll(); return _d.Today[(int)s]; }
        public static bool Spent(Stat s) { return Today(s) >= SetsPerDay; }

        /// <summary>Share of damage taken off at each level: 0%, 4%, 8%, ..., 40%.</summary>
        public static float DamageCut(int lvl) => 0.04f * lvl;
        /// <summary>
        /// Level 10 gives 2.0, twice the stamina.
        /// </summary>
        public static float StaminaFactor(int lvl) => 1f + 0.10f * lvl;
        /// <summary>
        /// Level 10 gives 1.10, 10% faster.
        /// </summary>
        public static float SpeedFactor(int lvl) => 1f + 0.01f * lvl;
        /// <summary>
        /// Level 10 gives 1.6, 60% harder punches.
        /// </summary>
        public static float PunchFactor(int lvl) => 1f + 0.06f * lvl;

        public static string Effect(Stat s, int lvl)
        {
            switch (s)
            {
                case Stat.Strength: return $"take {DamageCut(lvl) * 100f:0}% less damage";
                case Stat.Cardio: return SpeedOk ? $"+{(StaminaFactor(lvl) - 1f) * 100f:0}% stamina, +{(SpeedFactor(lvl) - 1f) * 100f:0}% speed" : $"+{(StaminaFactor(lvl) - 1f) * 100f:0}% stamina";
                default: return $"+{(PunchFactor(lvl) - 1f) * 100f:0}% punch damage";
            }
        }

        private static int Day
        {
            get
            {
                // If the game time can't be read every check counts as day 0, so the daily count
                // never clears.
                try { return S1API.GameTime.TimeManager.ElapsedDays; }
                catch { return 0; }
            }
        }

        /// <summary>A new in-game day clears the per-day set counts.</summary>
        private static void Roll()
        {
            int day = Day;
            if (_d.Day == day) return;
            _d.Day = day;
            for (int i = 0; i < Names.Length; i++) _d.Today[i] = 0;
        }

        // ---- load / save ----

        public static void Load()
        {
            _d = new Data();
            try
            {
                var text = FortifyApi.GetData("Fitness");
                // Empty or missing data, or JSON that reads as null, starts from zero.
                if (!string.IsNullOrEmpty(text)) _d = JsonSerializer.Deserialize<Data>(text) ?? new Data();
            }
            catch (Exception e)
            {
                Kit.Log?.Warning("Couldn't read your fitness (" + e.Message + ").");
            }
            // A missing or too short array is replaced by zeros for all three stats, not padded.
            if (_d.Level == null || _d.Level.Length < Names.Length) _d.Level = new int[Names.Length];
            if (_d.Xp == null || _d.Xp.Length < Names.Length) _d.Xp = new int[Names.Length];
            if (_d.Today == null || _d.Today.Length < Names.Length) _d.Today = new int[Names.Length];
            Apply();
            Kit.Log?.Msg("Fitness ready (speed boost " + (SpeedOk ? "on" : "not available in this game version") + ").");
            if (_d.Level[0] + _d.Level[1] + _d.Level[2] > 0) Kit.Log?.Msg($"Fitness: Strength {_d.Level[0]}, Cardio {_d.Level[1]}, Power {_d.Level[2]}.");
        }

        public static void Save()
        {
            try { FortifyApi.SetData("Fitness", JsonSerializer.Serialize(_d)); } catch { }
        }

        // ---- a set done ----

        public static string AddSet(Stat s)
        {
            Roll();
            int si = (int)s;
            // The set counts toward today's limit even at max level.
            _d.Today[si]++;
            if (_d.Level[si] >= MaxLevel) return null;
            _d.Xp[si]++;
            if (_d.Xp[si] < Need(s)) return null;
            // XP goes up by one per set, so it reaches Need exactly and nothing is carried over.
            _d.Xp[si] = 0;
            _d.Level[si]++;
            Apply();
            string msg = $"{Names[si]} {_d.Level[si]}: {Effect(s, _d.Level[si])}.";
            FortifyApi.Notify("Home Gym", msg);
            Kit.Log?.Msg("Fitness: " + msg);
            return msg;
        }

        /// <summary>Harmony prefix on PlayerHealth.TakeDamage: Strength takes its share off the hit.</summary>
        public static void TakeDamagePrefix(ref float damage) => damage *= 1f - DamageCut(Level(Stat.Strength));

        // ---- making it show ----

        /// <summary>Swaps the previous Cardio speed factor on the game's static move speed multiplier
        /// for the current one (only when SpeedOk), and asks for a fresh punch check.</summary>
        public static void Apply()
        {
            if (SpeedOk) try
            {
                float next = SpeedFactor(_d.Level[(int)Stat.Cardio]);
                // Multiplying by the ratio keeps any other change to the shared multiplier.
                // Example: Cardio 3 to 4 multiplies it by 1.04 / 1.03.
                PlayerMovement.StaticMoveSpeedMultiplier *= next / _speedFactor;
                _speedFactor = next;
            }
            catch { }
            // The punch damage is rescaled on the next Update instead of waiting up to 3 seconds.
            _nextPunchCheck = 0f;
        }

        /// <summary>Leaving your session: your run goes back to normal, whatever your level is.</summary>
        public static void Revert()
        {
            // Divides out only this mod's share of the multiplier.
            if (SpeedOk) { try { PlayerMovement.StaticMoveSpeedMultiplier /= _speedFactor; } catch { } }
            _speedFactor = 1f;
            _lastStamina = -1f;
            PunchBase.Clear();
            // The levels are dropped so a later save can't write this session's levels before Load
            // runs.
            _d = new Data();
        }

        private static float _nextPunchCheck;

        private static void Stamina()
        {
            try
            {
                var pm = PlayerSingleton<PlayerMovement>.Instance;
                if (pm == null) { _lastStamina = -1f; return; }
                float cur = pm.CurrentStaminaReserve;
                float f = StaminaFactor(_d.Level[(int)Stat.Cardio]);
                // Only drops are softened; level 0 and the first reading after a reset are
                // skipped.
                if (_lastStamina >= 0f && cur < _lastStamina && f > 1.001f)
                {
                    // Gives back 1 - 1/f of each drop. Example: f = 2 and a drop of 10 gives back
                    // 5, so stamina lasts twice as long.
                    float loss = (_lastStamina - cur) * (1f - 1f / f);
                    cur += loss;
                    pm.SetStamina(cur, false);
                }
                // The refunded value becomes the new baseline, so the refund is not seen as a drop
                // or a gain next frame.
                _lastStamina = cur;
            }
            catch { }
        }

        /// <summary>Runs every frame: gives back part of each stamina loss by Cardio level, and every
        /// 3 seconds scales the local player's punch damage by Power level.</summary>
        public static void Update()
        {
            Stamina();
            if (Time.unscaledTime < _nextPunchCheck) return;
            // Real time, so pausing or slowing the game does not stretch the interval.
            _nextPunchCheck = Time.unscaledTime + 3f;
            try
            {
                // Your own punch; its base damage is remembered the first time it is seen.
                var player = Player.Local;
                if (player == null) return;
                var pc = player.GetComponentInChildren<PunchController>(true);
                if (pc == null)
                {
                    // Take any punch controller that belongs to this player, or the only one there is.
                    var all = UnityEngine.Object.FindObjectsOfType<PunchController>();
                    foreach (var p in all) if (p != null && p.transform.IsChildOf(player.transform)) { pc = p; break; }
                    if (pc == null && all.Length == 1) pc = all[0];
                }
                if (pc == null) return;
                var key = pc.Pointer;
                // The base is stored per native object the first time it is seen, so scaling again
                // never compounds. Example: Power 5 on a base of 10 to 20 gives 13 to 26 every
                // time.
                if (!PunchBase.TryGetValue(key, out var b)) { b = (pc.MinPunchDamage, pc.MaxPunchDamage); PunchBase[key] = b; }
                float f = PunchFactor(_d.Level[(int)Stat.Power]);
                pc.MinPunchDamage = b.Min * f;
                pc.MaxPunchDamage = b.Max * f;
            }
            catch { }
        }

    }
}
