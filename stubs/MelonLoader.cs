// Stand-in for MelonLoader 0.7: the mod base class, the logger (to the console), debug mode (the
// --melonloader.debug launch flag) and the preferences kept in UserData/MelonPreferences.cfg.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// Keeps only the type and name. MelonLoader's attribute also exposes the version, author
        /// and download link, which this stub drops.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
            => (SystemType, Name) = (type, name);
        public Type SystemType { get; }
        public string Name { get; }
    }

    public abstract class MelonMod
    {
        protected MelonMod()
        {
            string name = GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>()?.Name ?? GetType().Name;
            HarmonyInstance = new HarmonyLib.Harmony(name);
            LoggerInstance = new MelonLogger.Instance(name);
        }
        public HarmonyLib.Harmony HarmonyInstance { get; }
        public MelonLogger.Instance LoggerInstance { get; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;
            public Instance(string name) => _name = name;
            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
            public void Warning(string text) => Console.WriteLine($"[{_name}] [Warning] {text}");
            public void Error(string text) => Console.WriteLine($"[{_name}] [Error] {text}");
        }
    }

    public static class MelonDebug
    {
        public static bool Enabled = Environment.GetCommandLineArgs().Contains("--melonloader.debug");
        public static bool IsEnabled() => Enabled;
    }

    public static class MelonPreferences
    {
        public static string FilePath = Path.Combine("UserData", "MelonPreferences.cfg");
        private static readonly List<MelonPreferences_Category> Categories = new List<MelonPreferences_Category>();
        private static TomlDocument _file;
        internal static TomlDocument File => _file ??= System.IO.File.Exists(FilePath) ? TomlParser.ParseFile(FilePath) : TomlDocument.CreateEmpty();

        public static MelonPreferences_Category CreateCategory(string identifier, string display_name)
        {
            var c = GetCategory(identifier);
            if (c == null) Categories.Add(c = new MelonPreferences_Category(identifier));
            return c;
        }

        public static MelonPreferences_Category GetCategory(string identifier) => Categories.Find(c => c.Identifier == identifier);

        public static void Save()
        {
            var doc = TomlDocument.CreateEmpty();
            foreach (var c in Categories)
            {
                var table = new TomlTable();
                foreach (var e in c.Entries) table.PutValue(e.Identifier, TomletMain.ValueFrom(e.BoxedValue.GetType(), e.BoxedValue));
                doc.PutValue(c.Identifier, table);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            System.IO.File.WriteAllText(FilePath, doc.SerializedValue);
        }
    }

    public class MelonPreferences_Category
    {
        internal readonly List<MelonPreferences_Entry> Entries = new List<MelonPreferences_Entry>();
        internal MelonPreferences_Category(string identifier) => Identifier = identifier;
        public string Identifier { get; }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null)
        {
            // The display name and description are ignored here, while MelonLoader keeps them on
            // the entry.
            var e = new MelonPreferences_Entry<T> { Identifier = identifier, Value = default_value };
            if (MelonPreferences.File.TryGetValue(Identifier, out var t) && t is TomlTable table && table.TryGetValue(identifier, out var v))
                e.Value = TomletMain.To<T>(v);
            Entries.Add(e);
            return e;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        public abstract object BoxedValue { get; }
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        public override object BoxedValue => Value;
    }
}
