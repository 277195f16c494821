namespace ElleFen
{
    using System;
    using System.IO;
    using Il2CppScheduleOne;
    using Il2CppScheduleOne.DevUtilities;
    using Il2CppScheduleOne.Persistence;
    using Il2CppScheduleOne.PlayerScripts;
    using Il2CppScheduleOne.UI;
    using MelonLoader;

    /// Save data that travels with the game's save, a hook just before the game saves,
    /// notifications and the log.
    public static class FortifyApi
    {
        private static readonly MelonLogger.Instance Logger = new MelonLogger.Instance("ElleFen");
        private static string _iconId;

        static FortifyApi()
        {
            // The game's own save call raises BeforeSave first, so mods write into the save being made.
            new HarmonyLib.Harmony("ElleFen.FortifyApi").Patch(HarmonyLib.AccessTools.Method(typeof(SaveManager), nameof(SaveManager.Save)),
                prefix: new HarmonyLib.HarmonyMethod(typeof(FortifyApi), nameof(SavePrefix)));
        }

        public static event Action BeforeSave;
        private static void SavePrefix() => BeforeSave?.Invoke();

        /// A save is loaded and the local player exists.
        public static bool InGame
        {
            get
            {
                var lm = Singleton<LoadManager>.Instance;
                return lm != null && lm.IsGameLoaded && Player.Local != null;
            }
        }

        /// A file per key inside the loaded save's folder; null while no save is loaded.
        private static string PathOf(string key)
        {
            var folder = Singleton<LoadManager>.Instance?.LoadedGameFolderPath;
            return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "Mods", key + ".txt");
        }

        /// The text saved under key in the loaded save, or null where nothing was saved.
        public static string GetData(string key)
        {
            var p = PathOf(key);
            return p != null && File.Exists(p) ? File.ReadAllText(p) : null;
        }

        public static void SetData(string key, string text)
        {
            var p = PathOf(key);
            if (p == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllText(p, text);
        }

        /// Notifications show the icon of this item.
        public static void SetNotifyIcon(string itemId) => _iconId = itemId;

        public static void Notify(string title, string text)
        {
            var icon = _iconId != null ? Registry.GetItem(_iconId)?.Icon : null;
            Singleton<NotificationsManager>.Instance?.SendNotification(title, text, icon);
        }

        public static void Log(string text) => Logger.Msg(text);
    }
}
