using UnityEngine;
using ZenroLix;

namespace HomeGymMod;

/// <summary>Builds the gym fixtures as code. Everything is composed from primitives so no asset
/// pipeline is needed. Each call returns a new object the scene can place.</summary>
internal static class GymModels
{
    private static Material Mat(string key, Color c, float metallic = 0f, float smoothness = 0.3f, Color? emission = null)
        => Models.Mat(key, c, metallic, smoothness, emission);

    private static GameObject P(Transform t, PrimitiveType type, Vector3 pos, Vector3 scale, Material m,
                                Vector3? euler = null, string name = null)
    {
        var o = Models.Prim(type, t, pos, scale, m, euler, false);
        if (name != null) o.name = name;
        return o;
    }

    private static Material Steel => Mat("gym_steel", new Color(0.16f, 0.17f, 0.19f), 0.70f, 0.45f);
    private static Material Chrome => Mat("gym_chrome", new Color(0.82f, 0.83f, 0.86f), 1.00f, 0.85f);
    private static Material Rubber => Mat("gym_rubber", new Color(0.05f, 0.05f, 0.055f), 0f, 0.15f);
    private static Material Leather => Mat("gym_leather", new Color(0.07f, 0.07f, 0.08f), 0f, 0.55f);
    private static Material Accent => Mat("gym_red", new Color(0.75f, 0.10f, 0.08f), 0.2f, 0.45f);

    /// <summary>Flat weight bench with an uprights rack. The bar rests on the hooks.</summary>
    public static GameObject Bench()
    {
        var root = Models.NewRoot("GYM_Bench");
        var t = root.transform;

        // pad and frame
        P(t, PrimitiveType.Cube, new Vector3(0f, 0.46f, -0.05f), new Vector3(0.30f, 0.09f, 1.20f), Leather, name: "Pad");
        P(t, PrimitiveType.Cube, new Vector3(0f, 0.405f, -0.05f), new Vector3(0.26f, 0.025f, 1.16f), Steel);
        P(t, PrimitiveType.Cube, new Vector3(0f, 0.36f, -0.05f), new Vector3(0.08f, 0.06f, 1.00f), Steel);
        // ends
        foreach (float z in new[] { -0.55f, 0.42f })
        {
            P(t, PrimitiveType.Cube, new Vector3(0f, 0.19f, z), new Vector3(0.06f, 0.36f, 0.06f), Steel);
            P(t, PrimitiveType.Cube, new Vector3(0f, 0.025f, z), new Vector3(0.50f, 0.05f, 0.07f), Steel);
            foreach (float x in new[] { -0.25f, 0.25f })
                P(t, PrimitiveType.Cylinder, new Vector3(x, 0.012f, z), new Vector3(0.07f, 0.012f, 0.07f), Rubber);
        }
        // uprights with hooks
        foreach (float x in new[] { -0.47f, 0.47f })
        {
            // The upright is 1.32 tall and centred at 0.66, so it stands on the floor and reaches
            // above the hooks.
            P(t, PrimitiveType.Cube, new Vector3(x, 0.66f, 0.55f), new Vector3(0.06f, 1.32f, 0.06f), Steel);
            P(t, PrimitiveType.Cube, new Vector3(x, 0.025f, 0.55f), new Vector3(0.07f, 0.05f, 0.60f), Steel);
            P(t, PrimitiveType.Cube, new Vector3(x, 1.08f, 0.50f), new Vector3(0.05f, 0.03f, 0.10f), Accent, name: "Hook");
            P(t, PrimitiveType.Cube, new Vector3(x, 1.115f, 0.46f), new Vector3(0.05f, 0.06f, 0.02f), Accent);
        }
        // cross bar between the uprights
        P(t, PrimitiveType.Cube, new Vector3(0f, 0.30f, 0.55f), new Vector3(0.94f, 0.05f, 0.05f), Accent);

        // The bar, a child of the bench.
        var bar = new GameObject("Bar").transform;
        bar.SetParent(t, false);
        // 1.12 puts the bar just above the hook tops (1.08 + 0.015 = 1.095, plus a 0.014 bar
        // radius). At z 0.5 the bar sits behind the hook lips at z 0.46, which keep it from
        // rolling toward the pad.
        bar.localPosition = new Vector3(0f, BarRackY, 0.5f); // resting across the hooks
        // The cylinder primitive is 2 units tall, so a y scale of 0.95 gives a 1.9 m bar. Rolling
        // it 90° about z lays it along x, spanning -0.95 to 0.95, past both uprights at ±0.47.
        P(bar, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.028f, 0.95f, 0.028f), Chrome, new Vector3(0f, 0f, 90f));
        foreach (float x in new[] { -1f, 1f })
        {
            P(bar, PrimitiveType.Cylinder, new Vector3(x * 0.82f, 0f, 0f), new Vector3(0.05f, 0.16f, 0.05f), Chrome, new Vector3(0f, 0f, 90f)); // collar
            P(bar, PrimitiveType.Cylinder, new Vector3(x * 0.70f, 0f, 0f), new Vector3(0.44f, 0.022f, 0.44f), Rubber, new Vector3(0f, 0f, 90f)); // plate
            P(bar, PrimitiveType.Cylinder, new Vector3(x * 0.75f, 0f, 0f), new Vector3(0.36f, 0.02f, 0.36f), Rubber, new Vector3(0f, 0f, 90f));
            P(bar, PrimitiveType.Cylinder, new Vector3(x * 0.70f, 0f, 0f), new Vector3(0.12f, 0.024f, 0.12f), Accent, new Vector3(0f, 0f, 90f)); // colour mark
            P(bar, PrimitiveType.Cylinder, new Vector3(x * 0.785f, 0f, 0f), new Vector3(0.07f, 0.012f, 0.07f), Chrome, new Vector3(0f, 0f, 90f)); // clip
        }

        // Colliders: the bench frame and the uprights.
        Models.AddBoxCollider(root, new Vector3(0f, 0.30f, -0.05f), new Vector3(0.50f, 0.60f, 1.25f));
        Models.AddBoxCollider(root, new Vector3(0f, 0.68f, 0.55f), new Vector3(1f, 1.36f, 0.15f));
        // The block spans x ±0.5 and z -0.6 to 0.8, covering both the bench and the rack.
        Models.NavBlock(root, new Vector3(0f, 0.5f, 0.1f), new Vector3(1f, 1f, 1.4f));
        return root;
    }

    /// <summary>Punching bag on a stand. The bag body hangs from a pivot and carries its own collider.</summary>
    public static GameObject Bag()
    {
        var root = Models.NewRoot("GYM_Bag");
        var t = root.transform;
        var leather = Mat("gym_bag", new Color(0.62f, 0.07f, 0.06f), 0f, 0.5f);

        // base plate
        P(t, PrimitiveType.Cube, new Vector3(0f, 0.03f, 0.35f), new Vector3(0.9f, 0.06f, 0.6f), Steel);
        foreach (float x in new[] { -0.3f, 0.3f })
            P(t, PrimitiveType.Cylinder, new Vector3(x, 0.1f, 0.45f), new Vector3(0.3f, 0.04f, 0.3f), Rubber);

        // upright + arm
        P(t, PrimitiveType.Cube, new Vector3(0f, 1.18f, 0.35f), new Vector3(0.09f, 2.30f, 0.09f), Steel);
        P(t, PrimitiveType.Cube, new Vector3(0f, 2.30f, 0.07f), new Vector3(0.09f, 0.09f, 0.65f), Steel);
        P(t, PrimitiveType.Cube, new Vector3(0f, 2.05f, 0.24f), new Vector3(0.05f, 0.05f, 0.42f), Steel, new Vector3(45f, 0f, 0f));

        // The swinging bag hangs from the arm. Pivot at the top so it can pendulum.
        var pivot = new GameObject("Swing").transform;
        pivot.SetParent(t, false);
        // The pivot sits under the arm, which spans z -0.255 to 0.395, and in front of the upright
        // at z 0.35. The bag therefore hangs clear of the stand.
        pivot.localPosition = new Vector3(0f, 2.25f, -0.2f);
        P(pivot, PrimitiveType.Cylinder, new Vector3(0f, -0.2f, 0f), new Vector3(0.015f, 0.2f, 0.015f), Chrome); // chain
        P(pivot, PrimitiveType.Cylinder, new Vector3(0f, -0.43f, 0f), new Vector3(0.2f, 0.03f, 0.2f), Rubber); // swivel
        var bag = P(pivot, PrimitiveType.Cylinder, new Vector3(0f, -0.95f, 0f), new Vector3(0.38f, 0.5f, 0.38f),
                    leather, name: "BagBody");
        // rope wraps
        foreach (float y in new[] { -0.62f, -1.28f })
            P(pivot, PrimitiveType.Cylinder, new Vector3(0f, y, 0f), new Vector3(0.39f, 0.03f, 0.39f), Rubber);
        P(pivot, PrimitiveType.Cylinder, new Vector3(0f, -1.46f, 0f), new Vector3(0.37f, 0.012f, 0.37f), Rubber);

        // The bag must be hittable: a collider lives on the bag body.
        var col = bag.AddComponent<BoxCollider>();
        // A box of (1, 2, 1) matches the cylinder mesh bounds in local space. Under the body's
        // scale it is 0.38 wide and 1 tall, and it moves with the pivot when the bag swings.
        col.size = new Vector3(1f, 2f, 1f);

        // This collider wraps only the base and upright. The hanging bag relies on its own
        // collider.
        Models.AddBoxCollider(root, new Vector3(0f, 1.15f, 0.35f), new Vector3(0.9f, 2.3f, 0.6f));
        // It covers z -0.4 to 0.6, which includes the bag's reach down to z -0.39. BagStand stays
        // outside it.
        Models.NavBlock(root, new Vector3(0f, 1f, 0.1f), new Vector3(0.9f, 2f, 1f));
        return root;
    }

    /// <summary>Treadmill: deck with belt, handrails and a console with a glowing screen.</summary>
    public static GameObject Treadmill()
    {
        var root = Models.NewRoot("GYM_Treadmill");
        var t = root.transform;
        var shell = Mat("gym_shell", new Color(0.62f, 0.64f, 0.67f), 0.30f, 0.5f);
        // The emission channels go above 1, so the screen glows brighter than its base colour.
        var screen = Mat("gym_screen", new Color(0.200f, 0.75f, 0.90f), 0f, 0.8f, new Color(0.4f, 1.6f, 2.2f));

        // deck frame
        P(t, PrimitiveType.Cube, new Vector3(0f, 0.09f, 0f), new Vector3(0.8f, 0.14f, 1.95f), shell);
        P(t, PrimitiveType.Cube, new Vector3(0f, 0.165f, -0.02f), new Vector3(0.56f, 0.012f, 1.75f), Rubber, name: "Belt");
        foreach (float x in new[] { -0.34f, 0.34f })
            P(t, PrimitiveType.Cube, new Vector3(x, 0.175f, 0f), new Vector3(0.11f, 0.03f, 1.9f), Steel); // side rails
        P(t, PrimitiveType.Cube, new Vector3(0f, 0.15f, 0.92f), new Vector3(0.8f, 0.20f, 0.18f), Accent); // front roller cover
        // surface slats suggest motion
        var slats = new GameObject("Slats").transform;
        slats.SetParent(t, false);
        for (int i = 0; i < 12; i++)
            P(slats, PrimitiveType.Cube, new Vector3(0f, 0.173f, -0.85f + i * 0.145f), new Vector3(0.54f, 0.004f, 0.025f),
              Steel, name: "Slat");

        // handrails up to the console
        foreach (float x in new[] { -0.37f, 0.37f })
        {
            P(t, PrimitiveType.Cube, new Vector3(x, 0.66f, 0.90f), new Vector3(0.06f, 1.05f, 0.08f), shell,
              new Vector3(-12f, 0f, 0f));
            P(t, PrimitiveType.Cylinder, new Vector3(x, 1.02f, 0.55f), new Vector3(0.04f, 0.3f, 0.04f), Rubber,
              new Vector3(90f, 0f, 0f));
        }
        // console and display
        P(t, PrimitiveType.Cube, new Vector3(0f, 1.22f, 0.98f), new Vector3(0.78f, 0.30f, 0.09f), shell,
          new Vector3(30f, 0f, 0f));
        P(t, PrimitiveType.Cube, new Vector3(0f, 1.235f, 0.935f), new Vector3(0.5f, 0.15f, 0.02f), screen,
          new Vector3(30f, 0f, 0f), name: "Screen");
        P(t, PrimitiveType.Cube, new Vector3(0f, 1.08f, 0.82f), new Vector3(0.7f, 0.04f, 0.2f), Steel,
          new Vector3(-10f, 0f, 0f)); // shelf

        Models.AddBoxCollider(root, new Vector3(0f, 0.09f, 0f), new Vector3(0.8f, 0.18f, 1.95f));
        Models.AddBoxCollider(root, new Vector3(0f, 0.75f, 0.92f), new Vector3(0.82f, 1.30f, 0.2f));
        Models.NavBlock(root, new Vector3(0f, 0.5f, 0f), new Vector3(0.85f, 1f, 2f));
        return root;
    }

    /// <summary>Exercise mat: four dark tiles with light flecks, merged into one mesh.
    /// Centered on the origin, flush on the floor.</summary>
    public static GameObject Mat()
    {
        var root = Models.NewRoot("GYM_Mat");
        var t = root.transform;
        var tile = Mat("gym_tile", new Color(0.09f, 0.09f, 0.1f), 0f, 0.1f);
        var fleck = Mat("gym_fleck", new Color(0.30f, 0.30f, 0.32f), 0f, 0.1f);
        // four tiles making a 2x2 mat
        for (int i = 0; i < 4; i++)
        {
            // i % 2 gives 0,1,0,1 and integer i / 2 gives 0,0,1,1, so centres land at ±0.5. The
            // 0.99 tiles leave 1 cm seams across a mat from -1 to 1.
            float cx = (i % 2 - 0.5f) * 1.0f;
            float cz = (i / 2 - 0.5f) * 1.0f;
            P(t, PrimitiveType.Cube, new Vector3(cx, 0.012f, cz), new Vector3(0.99f, 0.024f, 0.99f), tile);
        }
        // scatter a few flecks so it breaks up the flat look
        var rnd = new System.Random(5);
        for (int i = 0; i < 60; i++)
        {
            // The range ±0.95 keeps each fleck (0.025 wide) inside the mat edge.
            float x = (float)rnd.NextDouble() * 1.9f - 0.95f;
            float z = (float)rnd.NextDouble() * 1.9f - 0.95f;
            // The fleck spans y 0.024 to 0.025, sitting on the tile tops rather than inside them.
            P(t, PrimitiveType.Cube, new Vector3(x, 0.0245f, z), new Vector3(0.025f, 0.001f, 0.025f), fleck);
        }
        Models.Combine(t);
        // The collider matches the 2 × 2 m footprint and the tile height.
        Models.AddBoxCollider(root, new Vector3(0f, 0.012f, 0f), new Vector3(2f, 0.024f, 2f));
        return root;
    }

    /// <summary>The mat tilted to a 3/4 view under a parent object, for use as an icon.</summary>
    public static GameObject MatIcon()
    {
        var icon = new GameObject("GYM_MatIcon");
        var mat = Mat();
        mat.transform.SetParent(icon.transform, false);
        // The right-hand rotation applies first, so the mat turns 45° about y and then tilts 30°
        // about x. Swapping the order gives a different view.
        mat.transform.localRotation = Quaternion.Euler(30f, 0f, 0f) * Quaternion.Euler(0f, 45f, 0f);
        return icon;
    }

    // Points the player stands at to use the equipment, in each prefab's root space.
    public static readonly Vector3 BenchSeat = new Vector3(0f, 0.5f, -0.55f);
    /// <summary>
    /// BagStand is a metre in front of the bag and outside its walking block.
    /// </summary>
    public static readonly Vector3 BagStand = new Vector3(0f, 0.02f, -1.2f);
    /// <summary>
    /// The y of 0.2 is just above the belt top at about 0.171.
    /// </summary>
    public static readonly Vector3 TreadStand = new Vector3(0f, 0.2f, -0.2f);
    // Bar rest heights.
    public const float BarRackY = 1.12f;
    public const float BarLowY = 0.78f;
}
