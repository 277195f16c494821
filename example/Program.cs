// The start: reads one command a line and prints what changed (log lines come straight from the
// mod's logger). Commands are listed in the README.
using System;
using System.Globalization;
using System.Linq;
using Il2CppScheduleOne.PlayerScripts.Health;
using UnityEngine;

World.Start();
// How many World.Notices.Sent entries are already printed, so each pass prints only the new ones.
int notices = 0;
// The screen text and inventory line printed last; each is printed again only when it changes.
string screen = "", stuff = "";
for (string line; (line = Console.ReadLine()) != null;)
{
    var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0) continue;
    // Parses with the invariant culture, so "1.5" reads the same on any locale. A missing word
    // gives d, and a non-number throws FormatException, which the catch reports as a bad command.
    float Arg(int i, float d) => w.Length > i ? float.Parse(w[i], CultureInfo.InvariantCulture) : d;
    // Case is ignored, so "press e" gives KeyCode.E. An unknown name throws ArgumentException and
    // a missing word throws IndexOutOfRangeException; both are reported as a bad command.
    KeyCode Key() => Enum.Parse<KeyCode>(w[1], true);
    var me = World.Me.transform;
    try
    {
        switch (w[0])
        {
            case "load": World.Load(); break;
            case "leave": World.Leave(); break;
            case "buy": Console.WriteLine(World.Buy(w[1])); break;
            // With no id the search compares each ID with null, so normally nothing matches and
            // the hand is emptied.
            case "equip": World.Inventory.EquippedItem = World.Inventory.Items.Find(i => i.ID == (w.Length > 1 ? w[1] : null)); World.Frame(); break;
            // The yaw goes on the right, so the player turns about their own up axis; a plain
            // "turn" turns 90 degrees.
            case "turn": me.rotation = me.rotation * Quaternion.Euler(0f, Arg(1, 90f), 0f); World.Frame(); break;
            case "walk": if (World.Movement.canMove) me.position = me.position + me.forward * Arg(1, 1f); World.Frame(); break;
            case "press": World.Press(Key()); break;
            case "hold": World.Hold(Key(), Arg(2, 1f)); break;
            case "wait": World.Run(Arg(1, 0.1f)); break;
            case "hit":
                var health = World.Me.GetComponent<PlayerHealth>();
                // Health is read before and after, so the damage printed is what was taken, not
                // what was asked for.
                float before = health.CurrentHealth;
                health.TakeDamage(Arg(1, 10f));
                Console.WriteLine($"took {before - health.CurrentHealth:0.##} damage, health {health.CurrentHealth:0.##}");
                break;
            case "run":
                // Sprint lasts only for this wait. Stamina is printed and then refilled to 100, so
                // the next run starts full.
                World.Sprinting = true;
                World.Run(Arg(1, 1f));
                World.Sprinting = false;
                Console.WriteLine($"stamina {World.Movement.CurrentStaminaReserve:0.#}");
                World.Movement.SetStamina(100f);
                break;
            case "punch":
                var pc = World.Me.GetComponentInChildren<Il2CppScheduleOne.Combat.PunchController>(true);
                Console.WriteLine($"punch damage {pc.MinPunchDamage:0.#} to {pc.MaxPunchDamage:0.#}");
                break;
            case "day": S1API.GameTime.TimeManager.ElapsedDays++; World.Frame(); Console.WriteLine("day " + S1API.GameTime.TimeManager.ElapsedDays); break;
            case "save": World.Save(); Console.WriteLine("saved"); break;
            case "gui":
                foreach (var d in GUI.Drawn)
                {
                    // A label with a background prints its first four raw bytes in hex, which for
                    // RGBA32 is the first pixel; other labels print their text.
                    var px = d.Style.normal.background?.GetRawTextureData();
                    Console.WriteLine($"  {d.Rect} " + (px != null ? $"fill #{px[0]:X2}{px[1]:X2}{px[2]:X2}{px[3]:X2}" : d.Text));
                }
                break;
            default: Console.WriteLine("unknown command: " + w[0]); break;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) { Console.WriteLine("bad command: " + line); }

    foreach (var n in World.Notices.Sent.Skip(notices)) Console.WriteLine($"[notice] {n.Title}: {n.Text}" + (n.Icon != null ? $" (icon {n.Icon.name})" : ""));
    notices = World.Notices.Sent.Count;
    // Labels with empty text, such as plain backgrounds, are left out.
    var now = string.Join(" | ", GUI.Drawn.Where(d => d.Text != "").Select(d => d.Text));
    if (now != screen) Console.WriteLine("[screen] " + (now == "" ? "(nothing)" : now));
    screen = now;
    var inv = $"[inventory] {string.Join(", ", World.Inventory.Items.Select(i => $"{i.Definition.Name} x{i.Quantity}"))}  cash {World.Cash:0.##}";
    if (inv != stuff) Console.WriteLine(inv);
    stuff = inv;
}
// Reached when input ends; writes the preference entries created during the run.
MelonLoader.MelonPreferences.Save();
