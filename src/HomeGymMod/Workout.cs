namespace HomeGymMod
{
    using ElleFen;
    using Il2CppScheduleOne.DevUtilities;
    using Il2CppScheduleOne.PlayerScripts;
    using UnityEngine;
    using ZenroLix;

    /// <summary>The three stats, in the order of Fitness.Names.</summary>
    internal enum Stat { Strength, Cardio, Power }

    /// <summary>The workout in progress: bench press (Strength), treadmill (Cardio) or heavy bag
    /// (Power). A finished set counts through Fitness.AddSet; Escape stops early.</summary>
    internal static class Workout
    {
        // Bench: the marker sweeps the meter to and fro; Space in the green band is a good rep.
        private const float Sweep = 0.8f, GreenLow = 0.4f, GreenHigh = 0.6f;
        private const int Reps = 6;
        // Treadmill: each tap of the other key adds pace, which falls with time; time with the pace
        // in the green finishes the set.
        private const float TapPace = 0.08f, PaceFall = 0.25f, PaceLow = 0.5f, PaceHigh = 0.8f, RunSeconds = 5f;
        // Heavy bag: the called punch must land in time.
        private const float CallSeconds = 1.5f;
        private const int Hits = 8;
        // On the bench and the bag this many misses end the set without counting it.
        private const int MaxMisses = 3;

        private static readonly KeyCode[] Steps = { KeyCode.A, KeyCode.D };
        private static readonly KeyCode[] Punches = { KeyCode.W, KeyCode.A, KeyCode.D };
        private static readonly string[] PunchNames = { "Jab", "Left hook", "Right hook" };
        private static readonly System.Random Rng = new System.Random();

        private static GameObject _piece;
        // The moving part (Bar, Slats or Swing) and where it rests.
        private static Transform _part;
        private static Vector3 _partPos;
        private static Quaternion _partRot;
        private static Stat _stat;
        private static int _good, _misses, _call;
        // Bench: time into the set; treadmill: time in the green; bag: time left for the call.
        private static float _t;
        // What the part still has to move: the bar's rep, the bag's swing, the slats' offset.
        private static float _anim;
        private static float _pace;
        private static KeyCode _lastTap;

        public static bool Active => _piece != null;

        /// <summary>The marker's place on the meter, 0 to 1: the sweep on the bench, the pace on the
        /// treadmill, the time left for the called punch on the bag.</summary>
        internal static float Marker => _stat == Stat.Strength ? Mathf.PingPong(_t * Sweep, 1f) : _stat == Stat.Cardio ? _pace : _t / CallSeconds;

        public static void TryUse(GameObject piece)
        {
            var t = piece.transform;
            Transform part;
            Stat s;
            Vector3 stand;
            if ((part = t.Find("Bar")) != null) { s = Stat.Strength; stand = GymModels.BenchSeat; }
            else if ((part = t.Find("Slats")) != null) { s = Stat.Cardio; stand = GymModels.TreadStand; }
            else if ((part = t.Find("Swing")) != null) { s = Stat.Power; stand = GymModels.BagStand; }
            else return;
            if (Fitness.Spent(s))
            {
                FortifyApi.Notify("Home Gym", $"{Fitness.Names[(int)s]} is done for today ({Fitness.SetsPerDay} sets). Come back tomorrow.");
                return;
            }
            var me = Player.Local.transform;
            me.position = t.TransformPoint(stand);
            me.rotation = t.rotation;
            SetMove(false);
            (_piece, _part, _partPos, _partRot, _stat) = (piece, part, part.localPosition, part.localRotation, s);
            (_good, _misses, _t, _anim, _pace, _lastTap) = (0, 0, 0f, 0f, 0f, KeyCode.None);
            if (s == Stat.Power) Call();
        }

        /// <summary>Gives movement back and puts the moving part back at rest.</summary>
        public static void End()
        {
            if (_part != null) { _part.localPosition = _partPos; _part.localRotation = _partRot; }
            _piece = null;
            _part = null;
            SetMove(true);
        }

        private static void SetMove(bool on)
        {
            var pm = PlayerSingleton<PlayerMovement>.Instance;
            if (pm != null) pm.canMove = on;
        }

        public static void Update()
        {
            if (!Active) return;
            if (Keys.Pressed(KeyCode.Escape)) { End(); return; }
            float dt = Time.deltaTime;
            if (_stat == Stat.Strength) Bench(dt);
            else if (_stat == Stat.Cardio) Tread(dt);
            else Bag(dt);
        }

        private static void Bench(float dt)
        {
            _t += dt;
            // A good rep takes the bar down to the chest and back up in 0.6 s.
            _anim = Mathf.Max(0f, _anim - dt / 0.6f);
            var p = _partPos;
            p.y = Mathf.Lerp(GymModels.BarRackY, GymModels.BarLowY, Mathf.Sin(_anim * Mathf.PI));
            _part.localPosition = p;
            if (!Keys.Pressed(KeyCode.Space)) return;
            if (Marker >= GreenLow && Marker <= GreenHigh)
            {
                _anim = 1f;
                if (++_good >= Reps) Finish();
            }
            else if (++_misses >= MaxMisses) Fail();
        }

        private static void Tread(float dt)
        {
            foreach (var k in Steps)
            {
                if (!Keys.Pressed(k)) continue;
                // The same key twice adds nothing.
                if (k != _lastTap) _pace = Mathf.Clamp01(_pace + TapPace);
                _lastTap = k;
            }
            _pace = Mathf.Max(0f, _pace - PaceFall * dt);
            // The slats run back with the pace, one slat gap (0.145) over and over.
            _anim = Mathf.Repeat(_anim + _pace * 3f * dt, 0.145f);
            _part.localPosition = _partPos - new Vector3(0f, 0f, _anim);
            if (_pace >= PaceLow && _pace <= PaceHigh && (_t += dt) >= RunSeconds) Finish();
        }

        private static void Bag(float dt)
        {
            // A hit swings the bag back and forth, dying away over half a second.
            _anim = Mathf.Max(0f, _anim - dt * 2f);
            _part.localRotation = _partRot * Quaternion.Euler(Mathf.Sin(_anim * Mathf.PI * 3f) * 12f * _anim, 0f, 0f);
            int got = -1;
            for (int i = 0; i < Punches.Length; i++) if (Keys.Pressed(Punches[i])) got = i;
            if (got == _call)
            {
                _anim = 1f;
                if (++_good >= Hits) { Finish(); return; }
                Call();
            }
            else if (got >= 0 || (_t -= dt) <= 0f)
            {
                if (++_misses >= MaxMisses) { Fail(); return; }
                Call();
            }
        }

        private static void Call()
        {
            _call = Rng.Next(Punches.Length);
            _t = CallSeconds;
        }

        private static void Finish()
        {
            var s = _stat;
            End();
            // A level-up is notified by AddSet itself.
            if (Fitness.AddSet(s) == null)
                FortifyApi.Notify("Home Gym", $"{Fitness.Names[(int)s]} set done: {Fitness.Today(s)}/{Fitness.SetsPerDay} today.");
        }

        private static void Fail()
        {
            var s = _stat;
            End();
            FortifyApi.Notify("Home Gym", $"Too many misses: the {Fitness.Names[(int)s]} set doesn't count.");
        }

        public static void Draw()
        {
            const float w = 440f;
            float x = Screen.width * 0.5f - w * 0.5f, y = Screen.height * 0.6f;
            Ui.Fill(new Rect(x - 12f, y - 12f, w + 24f, 160f), new Color(0f, 0f, 0f, 0.6f));
            string title, count;
            float low, high;
            if (_stat == Stat.Strength)
            {
                (title, low, high) = ("Bench press: Space when the marker is in the green", GreenLow, GreenHigh);
                count = $"Reps {_good}/{Reps}   Misses {_misses}/{MaxMisses}";
            }
            else if (_stat == Stat.Cardio)
            {
                (title, low, high) = ("Treadmill: tap A and D in turn, keep the pace in the green", PaceLow, PaceHigh);
                count = $"In the green {_t:0.0}/{RunSeconds:0} s";
            }
            else
            {
                (title, low, high) = ($"Heavy bag: {PunchNames[_call]} ({Punches[_call]})!", 0f, Marker);
                count = $"Hits {_good}/{Hits}   Misses {_misses}/{MaxMisses}";
            }
            // A bar with a green band and a white marker.
            var r = new Rect(x, y + 40f, w, 16f);
            Ui.Fill(r, new Color(0.25f, 0.25f, 0.28f, 0.95f));
            Ui.Fill(new Rect(r.x + r.width * low, r.y, r.width * (high - low), r.height), new Color(0.2f, 0.8f, 0.3f, 0.95f));
            Ui.Fill(new Rect(r.x + r.width * Marker - 2f, r.y - 4f, 4f, r.height + 8f), Color.white);
            Ui.Text(new Rect(x, y, w, 30f), title, 18, Color.white);
            Ui.Text(new Rect(x, y + 64f, w, 26f), count, 16, Color.white);
            Ui.Text(new Rect(x, y + 94f, w, 26f),
                $"{Fitness.Names[(int)_stat]} {Fitness.Level(_stat)}: {Fitness.Xp(_stat)}/{Fitness.Need(_stat)} sets to the next level, {Fitness.Today(_stat)}/{Fitness.SetsPerDay} today   (Esc: stop)",
                14, new Color(0.8f, 0.8f, 0.8f));
        }
    }
}
