using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;

namespace ZenroLix
{
    // What the mod tells the kit: what E does on its pieces, when it is busy, what may be picked
    // up, and its settings.
    internal static class Kit
    {
        // Item id to what E does on a placed piece of that item.
        public static readonly Dictionary<string, Action<GameObject>> Use = new Dictionary<string, Action<GameObject>>();
        // While true nothing is looked at, used, picked up or placed.
        public static Func<bool> Busy = () => false;
        public static Func<GameObject, bool> CanPickUp = _ => true;
        // A placed piece went back into the inventory.
        public static event Action<GameObject> Removed;
        // Gives one of each item in debug mode; None turns it off.
        public static KeyCode DevGiveKey = KeyCode.None;
        public static Func<float> PriceMultiplier = () => 1f;
        public static MelonLogger.Instance Log;

        internal static void OnRemoved(GameObject piece) => Removed?.Invoke(piece);
    }
}
