// A plain stand-in of the Android platform for running the app on .NET: SharedPreferences.
// Each named store lives in memory and is written as JSON to
// {data folder}/shared_prefs/{name}.json on Commit/Apply, and read from there on first use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Android.Content
{
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Stores = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> _values;
        private readonly string _path;

        private SharedPreferences(string path)
        {
            _path = path;
            _values = Load(path);
        }

        public static SharedPreferences Get(string name)
        {
            var path = Path.Combine(Android.App.StandInHost.DataFolderPath, "shared_prefs", name + ".json");
            lock (Stores)
            {
                if (!Stores.TryGetValue(path, out var store))
                {
                    store = new SharedPreferences(path);
                    Stores[path] = store;
                }
                return store;
            }
        }

        /// <summary>Forgets the stores held in memory (after the data folder changes).</summary>
        internal static void Reset()
        {
            lock (Stores) Stores.Clear();
        }

        public IDictionary<string, object> All
        {
            get { lock (_values) return new Dictionary<string, object>(_values); }
        }

        public bool Contains(string key)
        {
            lock (_values) return _values.ContainsKey(key);
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
        {
            var set = Read<HashSet<string>>(key, null);
            return set != null ? new HashSet<string>(set) : defValues;
        }

        /// <summary>A value stored under another type throws, as the platform's ClassCastException does.</summary>
        private T Read<T>(string key, T defValue)
        {
            lock (_values)
            {
                if (key == null || !_values.TryGetValue(key, out var v)) return defValue;
                if (v is T t) return t;
                if (v == null) return defValue;
                throw new InvalidCastException($"preference '{key}' holds a {v.GetType().Name}, not a {typeof(T).Name}");
            }
        }

        private void Write(Dictionary<string, object> changes, HashSet<string> removals, bool clear)
        {
            lock (_values)
            {
                if (clear) _values.Clear();
                foreach (var key in removals) _values.Remove(key);
                foreach (var pair in changes) _values[pair.Key] = pair.Value;
                Save();
            }
        }

        private void Save()
        {
            var entries = _values.ToDictionary(p => p.Key, p => new Entry
            {
                Type = p.Value switch { bool => "bool", int => "int", long => "long", float => "float", HashSet<string> => "set", _ => "string" },
                Value = JsonSerializer.SerializeToElement(p.Value),
            });
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var temp = _path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, _path, true);
        }

        private static Dictionary<string, object> Load(string path)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(path)) return values;
            var entries = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path));
            foreach (var pair in entries)
            {
                var e = pair.Value.Value;
                values[pair.Key] = pair.Value.Type switch
                {
                    "bool" => e.GetBoolean(),
                    "int" => e.GetInt32(),
                    "long" => e.GetInt64(),
                    "float" => e.GetSingle(),
                    "set" => new HashSet<string>(e.EnumerateArray().Select(x => x.GetString())),
                    _ => e.ValueKind == JsonValueKind.Null ? null : e.GetString(),
                };
            }
            return values;
        }

        private sealed class Entry
        {
            public string Type { get; set; }
            public JsonElement Value { get; set; }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private readonly HashSet<string> _removals = new HashSet<string>();
            private bool _clear;

            public Editor(SharedPreferences owner) { _owner = owner; }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                if (value == null)
                {
                    _changes.Remove(key);
                    _removals.Add(key);
                }
                else
                {
                    _changes[key] = value;
                }
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) =>
                Put(key, values == null ? null : new HashSet<string>(values));

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Remove(key);
                _removals.Add(key);
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public bool Commit()
            {
                _owner.Write(_changes, _removals, _clear);
                _changes.Clear();
                _removals.Clear();
                _clear = false;
                // This always returns true. Android's commit returns false when the write to
                // storage fails, but in this stub a failing write throws out of Save instead.
                return true;
            }

            /// <summary>
            /// Android's apply updates memory at once and writes to disk in the background. This
            /// stub writes the file synchronously, just as Commit does.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}
