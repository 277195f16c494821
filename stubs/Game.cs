// Stand-in for the game's own classes (Il2CppScheduleOne.*) and S1API's clock: data holders only.
// The world around the player (shops, purchases, saving, the clock) is the host's part: see example/.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;
using UnityEngine.UI;

namespace Il2CppScheduleOne.DevUtilities
{
    public static class Singleton<T> where T : Object { public static T Instance => Object.FindObjectOfType<T>(); }
    public static class PlayerSingleton<T> where T : Object { public static T Instance => Object.FindObjectOfType<T>(); }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour { public static Player Local; }

    public class PlayerMovement : MonoBehaviour
    {
        public static float StaticMoveSpeedMultiplier = 1f;
        public float CurrentStaminaReserve = 100f;
        public bool canMove = true;
        public void SetStamina(float value, bool notify = true) => CurrentStaminaReserve = value;
    }

    public class PlayerInventory : MonoBehaviour
    {
        public readonly List<ItemInstance> Items = new List<ItemInstance>();
        public ItemInstance EquippedItem;
        public Equippable Equippable;

        public void AddItemToInventory(ItemInstance item)
        {
            var have = Items.Find(i => i.ID == item.ID);
            // This stub stacks onto any item with the same ID, with no StackLimit or slot count.
            // The game's inventory is made of slots that each hold at most StackLimit.
            if (have != null) have.Quantity += item.Quantity; else Items.Add(item);
        }
    }
}

namespace Il2CppScheduleOne.PlayerScripts.Health
{
    public class PlayerHealth : MonoBehaviour
    {
        public float CurrentHealth = 100f;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(float damage) => CurrentHealth -= damage;
    }
}

namespace Il2CppScheduleOne.Combat
{
    public class PunchController : MonoBehaviour { public float MinPunchDamage = 20f, MaxPunchDamage = 60f; }
}

namespace Il2CppScheduleOne.Equipping
{
    public class Equippable : MonoBehaviour { }
    public class Equippable_RangedWeapon : Equippable { }
    public class Equippable_MeleeWeapon : Equippable { }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition : Object
    {
        public string ID, Name, Description;
        public int StackLimit;
        public Sprite Icon;
    }

    public class ItemInstance
    {
        public ItemDefinition Definition;
        public int Quantity = 1;
        public string ID => Definition.ID;
    }
}

namespace Il2CppScheduleOne
{
    public static class Registry
    {
        private static readonly Dictionary<string, ItemDefinition> Items = new Dictionary<string, ItemDefinition>();
        public static ItemDefinition GetItem(string id) => Items.TryGetValue(id, out var d) ? d : null;
        public static void AddToRegistry(ItemDefinition d) => Items[d.ID] = d;
    }
}

namespace Il2CppScheduleOne.UI.Shop
{
    public class ShopListing { public ItemDefinition Item; public float Price; }
    public class ShopInterface : MonoBehaviour
    {
        public string ShopName;
        public readonly List<ShopListing> Listings = new List<ShopListing>();
    }
}

namespace Il2CppScheduleOne.UI
{
    public class NotificationsManager : MonoBehaviour
    {
        public readonly List<(string Title, string Text, Sprite Icon)> Sent = new List<(string, string, Sprite)>();
        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true) => Sent.Add((title, subtitle, icon));
    }

    public class StorageMenu : MonoBehaviour
    {
        public GridLayoutGroup SlotGridLayout;
        public RectTransform CloseButtonContainer;
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public class LoadManager : MonoBehaviour
    {
        public bool IsGameLoaded;
        public string LoadedGameFolderPath;
    }

    public class SaveManager : MonoBehaviour
    {
        /// <summary>The game writes its save here; the stand-in has nothing of its own to write.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save() { }
    }
}

namespace Il2CppScheduleOne.Map
{
    public class FoliageRustleSound : MonoBehaviour { }
}

namespace Il2CppScheduleOne.Instancing
{
    public class InstanceObjectData
    {
        public string Id;
        public Texture2D PositionData;
        public int InstanceCount;
    }
    public class InstancingManager : MonoBehaviour
    {
        public readonly List<InstanceObjectData> BackedInstanceObjects = new List<InstanceObjectData>();
    }
}

namespace S1API.GameTime
{
    public static class TimeManager { public static int ElapsedDays { get; set; } }
}
