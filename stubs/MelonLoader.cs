// Stand-in for MelonLoader, the mod loader that hosts the mod in the game: the load call, loggers,
// preferences kept in TOML files (read and written with Tomlet) and coroutines stepped once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MelonLoader.Preferences;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public readonly Type Type;
        public readonly string Name;

        /// <summary>
        /// The version and author arguments are dropped here; MelonLoader's attribute keeps them as
        /// Version and Author.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            Type = type;
            Name = name;
        }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; private set; }
        public HarmonyLib.Harmony HarmonyInstance { get; private set; }

        public virtual void OnInitializeMelon() { }

        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }

        /// <summary>
        /// The loader's part at game start: finds the assembly's mod by its MelonInfo, creates it,
        /// patches the assembly and initializes the mod.
        /// </summary>
        public static MelonMod Load(Assembly assembly)
        {
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            var mod = (MelonMod)Activator.CreateInstance(info.Type);
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            mod.HarmonyInstance = new HarmonyLib.Harmony(info.Name);
            typeof(Melon<>).MakeGenericType(info.Type)
                .GetProperty(nameof(Melon<MelonMod>.Instance), BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, mod);
            mod.HarmonyInstance.PatchAll(assembly);
            mod.OnInitializeMelon();
            return mod;
        }
    }

    public static class Melon<T> where T : MelonMod
    {
        /// <summary>
        /// Set by Load through reflection; in MelonLoader this getter is public.
        /// </summary>
        internal static T Instance { get; set; }

        public static MelonLogger.Instance Logger => Instance.LoggerInstance;
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;

            public Instance(string name) => _name = name;

            /// <summary>
            /// Writes only to the console with the mod's name; MelonLoader also timestamps the line
            /// and writes it to its log file.
            /// </summary>
            public void Msg(string txt) => Console.WriteLine($"[{_name}] {txt}");

            public void Warning(string txt) => Console.WriteLine($"[{_name}] [WARNING] {txt}");

            public void Error(string txt) => Console.WriteLine($"[{_name}] [ERROR] {txt}");
        }
    }

    public static class MelonDebug
    {
        /// <summary>The loader's debug mode, set by the host.</summary>
        public static bool IsEnabled;

        public static void Msg(string txt)
        {
            if (IsEnabled) Console.WriteLine($"[DEBUG] {txt}");
        }
    }

    public class MelonEvent<T1, T2>
    {
        private readonly List<Action<T1, T2>> _subscribers = new();

        public void Subscribe(Action<T1, T2> action) => _subscribers.Add(action);

        internal void Invoke(T1 first, T2 second)
        {
            foreach (var subscriber in _subscribers.ToArray())
                subscriber(first, second);
        }
    }

    public static class MelonCoroutines
    {
        private static readonly List<IEnumerator> Running = new();

        /// <summary>Runs the routine to its first yield; Step runs it on, a yield a frame.</summary>
        public static object Start(IEnumerator routine)
        {
            if (routine.MoveNext()) Running.Add(routine);
            return routine;
        }

        /// <summary>The host's call, once a frame.</summary>
        public static void Step()
        {
            foreach (var routine in Running.ToArray())
                if (!routine.MoveNext()) Running.Remove(routine);
        }
    }

    public static class MelonPreferences
    {
        private static readonly List<MelonPreferences_Category> Categories = new();

        /// <summary>
        /// display_name is ignored here, while MelonLoader stores it as the category's DisplayName.
        /// </summary>
        public static MelonPreferences_Category CreateCategory(string identifier, string display_name)
        {
            var category = new MelonPreferences_Category(identifier);
            Categories.Add(category);
            return category;
        }

        /// <summary>Writes every category into its file; categories that share a file share one document.</summary>
        public static void Save()
        {
            foreach (var file in Categories.GroupBy(category => category.FilePath))
            {
                var document = TomlDocument.CreateEmpty();
                foreach (var category in file)
                    document.PutValue(category.Identifier, category.ToTable());
                Directory.CreateDirectory(Path.GetDirectoryName(file.Key)!);
                File.WriteAllText(file.Key, document.SerializedValue);
            }
        }

        /// <summary>Reads every category's file again, as after the user edited it.</summary>
        public static void Load()
        {
            foreach (var category in Categories)
                category.LoadFromFile(false);
        }
    }

    public class MelonPreferences_Category
    {
        private readonly List<MelonPreferences_Entry> _entries = new();
        private TomlTable _read = new();

        internal MelonPreferences_Category(string identifier) => Identifier = identifier;

        internal string Identifier { get; }
        internal string FilePath { get; private set; }

        public void SetFilePath(string filePath)
        {
            FilePath = filePath;
            LoadFromFile(false);
        }

        /// <summary>
        /// display_name is ignored here, while MelonLoader keeps it as the entry's DisplayName.
        /// </summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null,
            string description = null, ValueRange<T> validator = null)
        {
            var entry = new MelonPreferences_Entry<T>(identifier, default_value, description, validator);
            if (_read.TryGetValue(identifier, out var value)) entry.Read(value);
            _entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Reads the category's table from its file: entries take its values, and values of entries
        /// not yet created wait for CreateEntry.
        /// </summary>
        public void LoadFromFile(bool printmsg = true)
        {
            // printmsg is ignored, so nothing is logged on load, unlike MelonLoader, which logs a
            // message when it is true.
            if (!File.Exists(FilePath)) return;
            var document = TomlParser.ParseFile(FilePath);
            _read = document.ContainsKey(Identifier) ? document.GetSubTable(Identifier) : new TomlTable();
            foreach (var entry in _entries)
                if (_read.TryGetValue(entry.Identifier, out var value)) entry.Read(value);
        }

        internal TomlTable ToTable()
        {
            var table = new TomlTable { ForceNoInline = true };
            foreach (var entry in _entries)
                table.PutValue(entry.Identifier, entry.Write());
            return table;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        internal string Identifier { get; init; }
        public string Description { get; set; }

        internal abstract void Read(TomlValue value);

        internal abstract TomlValue Write();
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        private readonly ValueRange<T> _validator;
        private T _value;

        public readonly MelonEvent<T, T> OnEntryValueChanged = new();

        internal MelonPreferences_Entry(string identifier, T value, string description, ValueRange<T> validator)
        {
            Identifier = identifier;
            Description = description;
            _validator = validator;
            _value = value;
        }

        public T Value
        {
            get => _value;
            set
            {
                var old = _value;
                _value = _validator == null ? value : _validator.EnsureValid(value);
                if (!EqualityComparer<T>.Default.Equals(old, _value))
                    OnEntryValueChanged.Invoke(old, _value);
            }
        }

        internal override void Read(TomlValue value) => Value = TomletMain.To<T>(value);

        internal override TomlValue Write()
        {
            var value = TomletMain.ValueFrom(_value);
            value.Comments.PrecedingComment = Description;
            return value;
        }
    }
}

namespace MelonLoader.Preferences
{
    public class ValueRange<T>
    {
        private readonly T _min;
        private readonly T _max;

        public ValueRange(T min, T max)
        {
            _min = min;
            _max = max;
        }

        /// <summary>Clamps the value into the range.</summary>
        public T EnsureValid(T value)
        {
            var comparer = Comparer<T>.Default;
            return comparer.Compare(value, _min) < 0 ? _min : comparer.Compare(value, _max) > 0 ? _max : value;
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        /// <summary>UserData under the current directory; a test may point it elsewhere.</summary>
        public static string UserDataDirectory { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "UserData");
    }
}
