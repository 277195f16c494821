// The host's part: MelonLoader (finds the mod by its MelonInfo attribute, calls OnInitializeMelon,
// then OnUpdate and OnGUI each frame) and the world around the player: the player, the two hardware
// stores and a gas station, the save folder, the clock and a few trees in front of the player.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using UnityEngine;

public static class World
{
    public const float Dt = 1f / 60f;
    public static MelonMod Mod;
    public static GameObject Me;
    public static float Cash = 5000f;
    public static bool Sprinting;
    public static string SaveFolder = Path.GetFullPath(Path.Combine("Saves", "SaveGame_1"));
    public static LoadManager Loader;
    public static NotificationsManager Notices;

    public static void Start()
    {
        if (Mod != null) return;
        var info = Assembly.Load("HomeGym").GetCustomAttribute<MelonInfoAttribute>();
        Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        Mod.OnInitializeMelon();

        var managers = new GameObject("Managers");
        Loader = managers.AddComponent<LoadManager>();
        managers.AddComponent<SaveManager>();
        Notices = managers.AddComponent<NotificationsManager>();
        foreach (var name in new[] { "Dan's Hardware", "Handy Hank's Hardware", "Gas-Mart" })
            new GameObject(name).AddComponent<ShopInterface>().ShopName = name;

        // Trees two and eight metres ahead, three metres apart; the near ones have trunks.
        var pos = new float[40];
        for (int i = 0; i < 10; i++)
        {
            (pos[i * 4], pos[i * 4 + 2], pos[i * 4 + 3]) = ((i % 5 - 2) * 3f, i < 5 ? 2f : 8f, 1f);
            if (i < 5) new GameObject("Tree_Trunk").AddComponent<FoliageRustleSound>().transform.position = new Vector3(pos[i * 4], 0f, pos[i * 4 + 2]);
        }
        var bytes = new byte[160];
        Buffer.BlockCopy(pos, 0, bytes, 0, 160);
        var tex = new Texture2D(10, 1, TextureFormat.RGBAFloat, false);
        tex.LoadRawTextureData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<byte>(bytes));
        managers.AddComponent<InstancingManager>().BackedInstanceObjects.Add(new InstanceObjectData { Id = "Tree_Pine", PositionData = tex, InstanceCount = 10 });

        NewPlayer();
        Me.SetActive(false);
    }

    // The game makes a new player on each load; its inventory comes from the save.
    private static void NewPlayer()
    {
        var old = Me;
        Me = new GameObject("Player");
        Me.AddComponent<Player>();
        Me.AddComponent<PlayerMovement>();
        Me.AddComponent<PlayerHealth>();
        Me.AddComponent<PlayerInventory>();
        new GameObject("Fists").AddComponent<PunchController>().transform.SetParent(Me.transform, false);
        if (old == null) return;
        Inventory.Items.AddRange(old.GetComponent<PlayerInventory>().Items);
        UnityEngine.Object.Destroy(old);
    }

    public static PlayerInventory Inventory => Me.GetComponent<PlayerInventory>();
    public static PlayerMovement Movement => Me.GetComponent<PlayerMovement>();

    // Enters the save in SaveFolder, the player at the origin facing north.
    public static void Load()
    {
        NewPlayer();
        Player.Local = Me.GetComponent<Player>();
        (Loader.LoadedGameFolderPath, Loader.IsGameLoaded) = (SaveFolder, true);
        Frame();
    }

    public static void Leave()
    {
        Loader.IsGameLoaded = false;
        Player.Local = null;
        Frame();
        Me.SetActive(false);
    }

    // The game saves: what it writes of its own the stand-in leaves out.
    public static void Save() => Il2CppScheduleOne.DevUtilities.Singleton<SaveManager>.Instance.Save();

    public static string Buy(string id)
    {
        var listing = UnityEngine.Object.FindObjectsOfType<ShopInterface>().SelectMany(s => s.Listings).FirstOrDefault(l => l.Item.ID == id);
        if (listing == null) return "no shop sells " + id;
        if (Cash < listing.Price) return "not enough cash";
        Cash -= listing.Price;
        Inventory.AddItemToInventory(new ItemInstance { Definition = listing.Item });
        return $"bought {listing.Item.Name} for {listing.Price}";
    }

    public static void Frame()
    {
        Time.frameCount++;
        Time.deltaTime = Dt;
        Time.unscaledTime += Dt;
        // The game's sprint drains 20 stamina a second.
        if (Sprinting) Movement.SetStamina(Math.Max(0f, Movement.CurrentStaminaReserve - 20f * Dt));
        Mod.OnUpdate();
        GUI.Drawn.Clear();
        Mod.OnGUI();
        Input.Down.Clear();
    }

    public static void Run(float seconds)
    {
        for (int i = 0; i < Math.Max(1, (int)Math.Round(seconds / Dt)); i++) Frame();
    }

    // The key goes down and is held for the given time (one frame at the least).
    public static void Hold(KeyCode key, float seconds = 0f)
    {
        Input.Down.Add(key);
        Input.Held.Add(key);
        Run(seconds);
        Input.Held.Remove(key);
    }

    public static void Press(KeyCode key)
    {
        Hold(key);
        Run(0.1f - Dt);
    }
}
