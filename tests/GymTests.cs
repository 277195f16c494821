// Each job run as the example runs it: the mod loaded by its MelonInfo attribute, a save entered,
// keys pressed frame by frame. All state is static, so the tests run one at a time.
using System;
using System.IO;
using System.Linq;
using ElleFen;
using HomeGymMod;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine;
using Xunit;
using ZenroLix;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a freshly loaded save with plenty of cash and an empty inventory, then
/// checks only outcomes the player could see: shop listings, root objects whose names start with
/// GYM_, the on-screen text, notices and fitness levels.
/// </summary>
public class GymTests : IDisposable
{
    private static readonly string StartLog;

    static GymTests()
    {
        // The preferences file must exist before World.Start, because the static constructor runs
        // once for the whole class and every test then sees a price multiplier of 0.5.
        var dir = Directory.CreateTempSubdirectory("homegym").FullName;
        MelonLoader.MelonPreferences.FilePath = Path.Combine(dir, "MelonPreferences.cfg");
        File.WriteAllText(MelonLoader.MelonPreferences.FilePath, "[HomeGym]\nPriceMultiplier = 0.5\n");
        // Startup output is captured here because loading happens only once, so later tests can't
        // capture the load message themselves.
        StartLog = Captured(World.Start);
    }

    public GymTests()
    {
        // Each test gets its own empty save folder, so pieces and levels saved by one test never
        // show up in the next.
        World.SaveFolder = Directory.CreateTempSubdirectory("homegym").FullName;
        World.Cash = 100000f;
        World.Load();
    }

    public void Dispose()
    {
        // The world is left before the inventory is cleared, and the equipped item is reset,
        // because the inventory is static and would otherwise carry into the next test.
        World.Leave();
        World.Inventory.Items.Clear();
        World.Inventory.EquippedItem = null;
    }

    private static string Captured(Action a)
    {
        var was = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        // The finally block restores the real console writer even if the action throws, so one
        // failing test can't swallow the output of the tests after it.
        try { a(); } finally { Console.SetOut(was); }
        return w.ToString();
    }

    /// <summary>
    /// Last throws when no notice has been sent, so tests read this only after an action that must
    /// send one.
    /// </summary>
    private static string LastNotice => World.Notices.Sent.Last().Text;
    private static string Screen => string.Join(" | ", GUI.Drawn.Select(d => d.Text).Where(t => t != ""));
    private static int Trunks => Object.FindObjectsOfType<FoliageRustleSound>().Length;
    /// <summary>
    /// Gives 0 when the item isn't in the inventory at all, rather than a null.
    /// </summary>
    private static int Count(string id) => World.Inventory.Items.Find(i => i.ID == id)?.Quantity ?? 0;

    private static string[] Placed() => Object.FindObjectsOfType<Transform>()
        .Where(t => t.parent == null && t.name.StartsWith("GYM_")).Select(t => $"{t.name} {t.position} {t.forward}").OrderBy(s => s).ToArray();

    // Buys, equips and places one in front of the player, turned by the given angle.
    private static Transform Place(string id, float turn = 0f)
    {
        // Only the yaw is set, because the pieces turn only about the vertical axis.
        World.Me.transform.rotation = Quaternion.Euler(0f, turn, 0f);
        World.Buy(id);
        World.Inventory.EquippedItem = World.Inventory.Items.Find(i => i.ID == id);
        World.Press(KeyCode.Mouse0);
        // Returns the last root GYM_ object in the found array, which tests treat as the piece
        // just placed.
        return Object.FindObjectsOfType<Transform>().Last(t => t.parent == null && t.name.StartsWith("GYM_"));
    }

    private static void PressWhen(KeyCode key, Func<bool> ready)
    {
        // The key is held even if ready never becomes true within 600 frames, so a timing
        // condition that never comes shows up as a failed assertion, not a hang.
        for (int i = 0; i < 600 && !ready(); i++) World.Frame();
        World.Hold(key);
    }

    /// <summary>
    /// Both bounds are strict: a marker of exactly 0.45 or 0.55 is not treated as green.
    /// </summary>
    private static bool Green => Workout.Marker > 0.45f && Workout.Marker < 0.55f;

    [Fact]
    public void Loading_registers_the_mod_its_preference_and_its_log_line()
    {
        Assert.Contains("Home Gym loaded. The equipment is at Dan's Hardware and Handy Hank's Hardware.", StartLog);
        Assert.True(Host.Ok);
        Assert.Equal(0.5f, Kit.PriceMultiplier());
    }

    [Fact]
    public void Both_hardware_stores_list_the_four_items_once_at_the_multiplied_price_and_sell_them()
    {
        World.Leave();
        World.Load();
        var shops = Object.FindObjectsOfType<ShopInterface>();
        foreach (var shop in shops.Where(s => s.ShopName.EndsWith("Hardware")))
            Assert.Equal(new[] { ("gym_bench", 600f), ("gym_bag", 225f), ("gym_treadmill", 900f), ("gym_mat", 60f) },
                shop.Listings.Select(l => (l.Item.ID, l.Price)));
        // Gas-Mart is checked to have no listings, so the items are added only to shops whose
        // names end in "Hardware".
        Assert.Empty(shops.Single(s => s.ShopName == "Gas-Mart").Listings);
        Assert.Equal("gym_mat", Il2CppScheduleOne.Registry.GetItem("gym_mat").Icon.name);

        World.Buy("gym_bench");
        Assert.Equal(1, Count("gym_bench"));
        Assert.Equal(100000f - 600f, World.Cash);
    }

    [Fact]
    public void Each_model_has_its_moving_parts_and_the_flooring_is_one_mesh_per_material()
    {
        var bench = GymModels.Bench().transform;
        Assert.All(new[] { "Bar", "Pad", "Hook" }, n => Assert.NotNull(bench.Find(n)));
        Assert.Equal(2, bench.GetComponentsInChildren<Collider>().Length);
        var body = GymModels.Bag().transform.Find("Swing").Find("BagBody");
        Assert.NotNull(body.GetComponent<BoxCollider>());
        var tread = GymModels.Treadmill().transform;
        Assert.All(new[] { "Belt", "Slats", "Screen" }, n => Assert.NotNull(tread.Find(n)));
        var mat = GymModels.Mat();
        var parts = mat.GetComponentsInChildren<MeshFilter>();
        Assert.Equal(new[] { "gym_tile", "gym_fleck" }, parts.Select(p => p.name));
        // The count is summed over both meshes, so the check holds however the vertices are split
        // between them.
        Assert.Equal(64 * 8, parts.Sum(p => p.sharedMesh.vertices.Length));
        foreach (var o in new Object[] { bench.gameObject, body.transform.parent.parent.gameObject, tread.gameObject, mat }) Object.Destroy(o);
    }

    [Fact]
    public void Placed_pieces_clear_their_trees_and_stand_again_after_save_and_reload()
    {
        Place("gym_bench");
        Place("gym_mat", 100f);
        Assert.Equal(0, Count("gym_bench"));
        // The fixture has five of these objects. Placing two pieces leaves two, so three were
        // cleared. Leaving brings all five back, and reloading clears the same three again.
        Assert.Equal(2, Trunks);
        // At 100 degrees the forward vector is (sin 100, 0, cos 100), about (0.985, 0, -0.174).
        // Two metres of that gives (1.97, 0, -0.35), and the facing of (1, 0, 0) is 90 degrees.
        var placed = Placed();
        Assert.Equal(2, placed.Length);
        // Two metres ahead at 100 degrees, turned to the nearest 90.
        Assert.Contains("GYM_Mat (1.97, 0, -0.35) (1, 0, 0)", placed);

        World.Hold(KeyCode.Space);
        World.Save();
        World.Leave();
        Assert.Empty(Placed());
        Assert.Equal(5, Trunks);
        World.Load();
        Assert.Equal(placed, Placed());
        Assert.Equal(2, Trunks);
    }

    [Fact]
    public void Holding_right_mouse_picks_up_but_not_during_a_workout_or_with_a_weapon()
    {
        Place("gym_bench");
        World.Press(KeyCode.E);
        // A full one-second hold during a workout leaves the bench in place. Escape then ends the
        // workout before the weapon case is tried.
        World.Hold(KeyCode.Mouse1, 1f);
        Assert.Single(Placed());
        World.Press(KeyCode.Escape);
        Assert.False(Workout.Active);

        World.Inventory.Equippable = World.Me.AddComponent<Equippable_MeleeWeapon>();
        World.Hold(KeyCode.Mouse1, 1f);
        Assert.Single(Placed());
        World.Inventory.Equippable = null;

        GameObject removed = null;
        Action<GameObject> seen = g => removed = g;
        Kit.Removed += seen;
        // A 0.5 s hold keeps the bench and a 0.65 s hold removes it. Picking it up returns the
        // bench to the inventory and brings all five cleared objects back.
        World.Hold(KeyCode.Mouse1, 0.5f);
        Assert.Single(Placed());
        World.Hold(KeyCode.Mouse1, 0.65f);
        Kit.Removed -= seen;
        Assert.Empty(Placed());
        Assert.NotNull((object)removed);
        Assert.Equal(1, Count("gym_bench"));
        Assert.Equal(5, Trunks);
    }

    [Fact]
    public void The_flooring_shows_only_the_pick_up_hint_and_E_does_nothing_there()
    {
        Place("gym_mat");
        Assert.Equal("Hold right mouse: pick up the Gym Flooring", Screen);
        World.Press(KeyCode.E);
        Assert.False(Workout.Active);
        // Turned 180 degrees, the bench is placed away from the flooring, and its hint starts with
        // the use prompt before the pick-up prompt.
        Place("gym_bench", 180f);
        Assert.StartsWith("E: use the Weight Bench    Hold right mouse: pick up the Weight Bench", Screen);
    }

    [Fact]
    public void Bench_reps_in_the_green_make_a_strength_set_and_three_misses_end_it_uncounted()
    {
        var bench = Place("gym_bench");
        World.Press(KeyCode.E);
        // Comparing formatted vectors ignores float differences below the printed precision.
        Assert.Equal(bench.TransformPoint(GymModels.BenchSeat).ToString(), World.Me.transform.position.ToString());
        Assert.False(World.Movement.canMove);
        // A marker below 0.3 is outside the green band, so three presses there are three misses,
        // which ends the set without counting it.
        for (int i = 0; i < 3; i++) PressWhen(KeyCode.Space, () => Workout.Marker < 0.3f);
        Assert.False(Workout.Active);
        Assert.Equal("Too many misses: the Strength set doesn't count.", LastNotice);
        Assert.True(World.Movement.canMove);

        World.Press(KeyCode.E);
        PressWhen(KeyCode.Space, () => Green);
        // Partway through a rep, the bar has dropped more than 0.1 below its rack height. After
        // the sixth green rep the set counts and the bar is back at the rack.
        World.Run(0.2f);
        Assert.True(bench.Find("Bar").localPosition.y < GymModels.BarRackY - 0.1f);
        for (int i = 0; i < 5; i++) PressWhen(KeyCode.Space, () => Green);
        Assert.False(Workout.Active);
        Assert.Equal(1, Fitness.Today(Stat.Strength));
        Assert.Equal(GymModels.BarRackY, bench.Find("Bar").localPosition.y);
    }

    [Fact]
    public void Treadmill_alternate_taps_keep_the_pace_for_a_cardio_set_and_one_key_alone_does_not()
    {
        var slats = Place("gym_treadmill").Find("Slats");
        World.Press(KeyCode.E);
        // Twenty taps of the same key keep the marker under 0.1, so pace only comes from
        // alternating A and D.
        for (int i = 0; i < 20; i++) World.Press(KeyCode.A);
        Assert.True(Workout.Marker < 0.1f);
        var key = KeyCode.D;
        for (int i = 0; i < 1000 && Workout.Active; i++)
        {
            // While the marker is above 0.65 the loop waits a frame instead of tapping.
            if (Workout.Marker > 0.65f) { World.Frame(); continue; }
            World.Press(key);
            key = key == KeyCode.A ? KeyCode.D : KeyCode.A;
            // By the eleventh step the slats must have moved. After the set ends, they rest at 0
            // again.
            if (i == 10) Assert.NotEqual(0f, slats.localPosition.z);
        }
        Assert.Equal(1, Fitness.Today(Stat.Cardio));
        Assert.Equal(0f, slats.localPosition.z);
    }

    [Fact]
    public void Heavy_bag_hits_of_the_called_punch_make_a_power_set_and_wrong_or_late_punches_are_misses()
    {
        Place("gym_bag");
        // The called key is read from the first text between parentheses on screen. Wrong always
        // returns a different key: W, or A when W is the one called.
        KeyCode Called() => Enum.Parse<KeyCode>(Screen.Split('(', ')')[1]);
        KeyCode Wrong() => Called() == KeyCode.W ? KeyCode.A : KeyCode.W;
        World.Press(KeyCode.E);
        World.Hold(Wrong());
        // After one wrong punch, waiting 1.6 s with no punch adds a second miss. The next wrong
        // punch is the third, and it ends the set with no power gained.
        World.Run(1.6f);
        Assert.Contains("Misses 2/3", Screen);
        World.Hold(Wrong());
        Assert.False(Workout.Active);
        Assert.Equal(0, Fitness.Today(Stat.Power));

        World.Press(KeyCode.E);
        // Eight punches of whatever key is called at each moment make one power set.
        for (int i = 0; i < 8; i++) World.Press(Called());
        Assert.False(Workout.Active);
        Assert.Equal(1, Fitness.Today(Stat.Power));
    }

    [Fact]
    public void Two_sets_raise_a_level_with_the_bench_icon_and_a_ninth_set_waits_for_the_next_day()
    {
        Place("gym_bench");
        for (int i = 0; i < 8; i++) Fitness.AddSet(Stat.Strength);
        var up = World.Notices.Sent.Single(n => n.Text == "Strength 1: take 4% less damage.");
        Assert.Equal("gym_bench", up.Icon.name);
        World.Press(KeyCode.E);
        Assert.False(Workout.Active);
        Assert.Equal("Strength is done for today (8 sets). Come back tomorrow.", LastNotice);
        S1API.GameTime.TimeManager.ElapsedDays++;
        World.Press(KeyCode.E);
        Assert.True(Workout.Active);
    }

    [Fact]
    public void Levels_cut_damage_soften_stamina_speed_up_and_harden_punches_until_leaving()
    {
        foreach (var s in new[] { Stat.Strength, Stat.Cardio, Stat.Power }) { Fitness.AddSet(s); Fitness.AddSet(s); }
        var health = World.Me.GetComponent<PlayerHealth>();
        float before = health.CurrentHealth;
        health.TakeDamage(10f);
        // With one level, 10 damage costs 9.6 health, matching the 4% in the level notice.
        Assert.Equal(9.6f, before - health.CurrentHealth, 3);

        World.Movement.SetStamina(100f);
        World.Sprinting = true;
        World.Run(1f);
        World.Sprinting = false;
        // One second of sprinting drains 20 / 1.1, about 18.2 stamina, checked to the nearest
        // whole unit. At these levels the speed multiplier is 1.01, and punch damage is 21.2 to
        // 63.6.
        Assert.Equal(100f - 20f / 1.1f, World.Movement.CurrentStaminaReserve, 0);
        Assert.Equal(1.01f, PlayerMovement.StaticMoveSpeedMultiplier, 4);
        var punch = World.Me.GetComponentInChildren<Il2CppScheduleOne.Combat.PunchController>(true);
        Assert.Equal((21.2f, 63.6f), (MathF.Round(punch.MinPunchDamage, 2), MathF.Round(punch.MaxPunchDamage, 2)));

        // Leaving puts the static speed multiplier back to 1. Loading again gives Dispose a loaded
        // world to leave.
        World.Leave();
        Assert.Equal(1f, PlayerMovement.StaticMoveSpeedMultiplier, 4);
        World.Load();
    }

    [Fact]
    public void Levels_go_out_with_the_save_and_a_damaged_file_loads_as_zero_with_a_warning()
    {
        Fitness.AddSet(Stat.Cardio);
        Fitness.AddSet(Stat.Cardio);
        World.Save();
        World.Leave();
        // Levels read 0 while no save is loaded and come back from the save folder on load.
        Assert.Equal(0, Fitness.Level(Stat.Cardio));
        World.Load();
        Assert.Equal(1, Fitness.Level(Stat.Cardio));

        // Stored fitness text that isn't valid JSON loads as level 0 and logs a warning, rather
        // than failing the load.
        FortifyApi.SetData("Fitness", "{ not json");
        World.Leave();
        var log = Captured(World.Load);
        Assert.Contains("Couldn't read your fitness", log);
        Assert.Equal(0, Fitness.Level(Stat.Cardio));
    }

    [Fact]
    public void M_gives_one_of_each_item_only_in_debug_mode()
    {
        World.Press(KeyCode.M);
        Assert.Empty(World.Inventory.Items);
        // Debug mode is switched off right after the press, because it is static and would let M
        // give items in later tests.
        MelonLoader.MelonDebug.Enabled = true;
        World.Press(KeyCode.M);
        MelonLoader.MelonDebug.Enabled = false;
        Assert.Equal(new[] { ("gym_bench", 1), ("gym_bag", 1), ("gym_treadmill", 1), ("gym_mat", 1) }, World.Inventory.Items.Select(i => (i.ID, i.Quantity)));
    }
}
