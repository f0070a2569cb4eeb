// Stand-in for MelonLoader, the host that loads this mod into the game: the mod base class, the
// logger and the preferences file UserData/MelonPreferences.cfg (TOML, through Tomlet). No
// registry serves MelonLoader, so only what the mod calls is here.
using System;
using System.Collections.Generic;
using System.IO;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; }
        /// <summary>
        /// The logger takes the assembly's name here, while MelonLoader names it from the mod's
        /// MelonInfo attribute.
        /// </summary>
        protected MelonMod() { LoggerInstance = new MelonLogger.Instance(GetType().Assembly.GetName().Name); }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        public sealed class Instance
        {
            readonly string _name;
            public Instance(string name) { _name = name; }
            /// <summary>
            /// Lines go only to the console, with no timestamp and no log file, unlike
            /// MelonLoader's logger.
            /// </summary>
            public void Msg(string s) => Console.WriteLine("[" + _name + "] " + s);
            public void Warning(string s) => Console.WriteLine("[" + _name + "] WARNING: " + s);
            public void Error(string s) => Console.WriteLine("[" + _name + "] ERROR: " + s);
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; protected set; }
        public string Description { get; protected set; }
        internal abstract TomlValue Toml();
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        T _value;
        internal MelonPreferences_Entry(string id, T value, string description)
        { Identifier = id; _value = value; Description = description; }
        /// <summary>Setting a value writes the file, so it holds on the next start.</summary>
        public T Value { get => _value; set { _value = value; MelonPreferences.Save(); } }
        internal override TomlValue Toml() => TomletMain.ValueFrom(typeof(T), _value);
    }

    public sealed class MelonPreferences_Category
    {
        internal readonly List<MelonPreferences_Entry> Entries = new List<MelonPreferences_Entry>();
        public string Identifier { get; }
        internal MelonPreferences_Category(string id) { Identifier = id; }

        /// <summary>Takes the value stored in the file when there is one, else the default.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName = null, string description = null)
        {
            T value = defaultValue;
            var stored = MelonPreferences.Stored(Identifier, identifier);
            if (stored != null)
                try { value = (T)TomletMain.To(typeof(T), stored); } catch (Exception) { }
            var e = new MelonPreferences_Entry<T>(identifier, value, description);
            Entries.Add(e);
            MelonPreferences.Save();
            return e;
        }
    }

    public static class MelonPreferences
    {
        static readonly List<MelonPreferences_Category> _cats = new List<MelonPreferences_Category>();
        static TomlDocument _file;
        static string Path => System.IO.Path.Combine("UserData", "MelonPreferences.cfg");

        public static MelonPreferences_Category GetCategory(string id) => _cats.Find(c => c.Identifier == id);

        /// <summary>
        /// This stub ignores displayName and adds a new category even when one with the same id
        /// exists, unlike MelonLoader, which returns the existing category.
        /// </summary>
        public static MelonPreferences_Category CreateCategory(string id, string displayName = null)
        {
            var c = new MelonPreferences_Category(id);
            _cats.Add(c);
            return c;
        }

        internal static TomlValue Stored(string cat, string key)
        {
            _file ??= File.Exists(Path) ? new TomlParser().Parse(File.ReadAllText(Path)) : TomlDocument.CreateEmpty();
            return _file.ContainsKey(cat) && _file.GetSubTable(cat).ContainsKey(key) ? _file.GetSubTable(cat).GetValue(key) : null;
        }

        public static void Save()
        {
            var doc = TomlDocument.CreateEmpty();
            foreach (var c in _cats)
            {
                var t = new TomlTable();
                foreach (var e in c.Entries)
                {
                    var v = e.Toml();
                    v.Comments.PrecedingComment = e.Description;
                    t.PutValue(e.Identifier, v);
                }
                doc.PutValue(c.Identifier, t);
            }
            Directory.CreateDirectory("UserData");
            File.WriteAllText(Path, doc.SerializedValue);
        }
    }
}
