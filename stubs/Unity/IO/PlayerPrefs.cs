// Stand-in for the Unity engine (PlayerPrefs): written for this project, not Unity's code.
// The keys live in one file, <Application.persistentDataPath>/PlayerPrefs.json, read the first time a key is
// used. Every change writes the file at once (Save() writes it too), so a run that stops without Save keeps its
// keys. Each key holds one kind of value (int, float or string); Get of another kind gives the default, as in
// Unity. A file that cannot be read is logged and the keys start empty.
// Host entry point: PlayerPrefs.Reload() forgets the keys in memory and reads the file again (for tests that
// change UNITY_PERSISTENT_DATA); a change of Application.persistentDataPath is also noticed on the next call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        enum Kind { Int, Float, String }

        struct Entry
        {
            public Kind kind;
            public int i;
            public float f;
            public string s;
        }

        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, Entry> keys;
        static List<string> order;
        static string loadedFrom;

        public static void SetInt(string key, int value) => Set(key, new Entry { kind = Kind.Int, i = value });
        public static void SetFloat(string key, float value) => Set(key, new Entry { kind = Kind.Float, f = value });
        public static void SetString(string key, string value) => Set(key, new Entry { kind = Kind.String, s = value ?? "" });

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Find(key, Kind.Int, out Entry e) ? e.i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Find(key, Kind.Float, out Entry e) ? e.f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Find(key, Kind.String, out Entry e) ? e.s : defaultValue;

        public static bool HasKey(string key) { Load(); return key != null && keys.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            Load();
            if (key == null || !keys.Remove(key)) return;
            order.Remove(key);
            Write();
        }

        public static void Save() { Load(); Write(); }

        /// <summary>Host entry point: forgets the keys in memory; the next call reads the file again.</summary>
        public static void Reload() { keys = null; order = null; loadedFrom = null; }

        static bool Find(string key, Kind kind, out Entry e)
        {
            Load();
            e = default;
            return key != null && keys.TryGetValue(key, out e) && e.kind == kind;
        }

        static void Set(string key, Entry e)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            Load();
            if (!keys.ContainsKey(key)) order.Add(key);
            keys[key] = e;
            Write();
        }

        static string FilePath() => Path.Combine(Application.persistentDataPath, FileName);

        static void Load()
        {
            string path = FilePath();
            if (keys != null && loadedFrom == path) return;
            keys = new Dictionary<string, Entry>();
            order = new List<string>();
            loadedFrom = path;
            if (!File.Exists(path)) return;
            try
            {
                if (!(Json.Parse(File.ReadAllText(path)) is JsonObject root)) throw new ArgumentException("the root is not an object");
                foreach (var pair in root)
                {
                    if (!(pair.Value is JsonObject item) || !item.TryGet("type", out object type) || !item.TryGet("value", out object value)) continue;
                    var e = new Entry();
                    switch (type as string)
                    {
                        case "int": e.kind = Kind.Int; if (!Json.TryLong(value, out long n)) continue; e.i = (int)n; break;
                        case "float": e.kind = Kind.Float; if (!Json.TryFloat(value, out e.f)) continue; break;
                        case "string": e.kind = Kind.String; if (!(value is string s)) continue; e.s = s; break;
                        default: continue;
                    }
                    if (!keys.ContainsKey(pair.Key)) order.Add(pair.Key);
                    keys[pair.Key] = e;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                Debug.LogWarning($"PlayerPrefs: could not read {path}: {ex.Message}");
            }
        }

        static void Write()
        {
            var sb = new StringBuilder("{");
            bool first = true;
            foreach (string key in order)
            {
                Entry e = keys[key];
                sb.Append(first ? "" : ",");
                first = false;
                Json.NewLine(sb, 1);
                Json.String(sb, key);
                switch (e.kind)
                {
                    case Kind.Int: sb.Append(": {\"type\": \"int\", \"value\": ").Append(e.i.ToString(System.Globalization.CultureInfo.InvariantCulture)); break;
                    case Kind.Float: sb.Append(": {\"type\": \"float\", \"value\": ").Append(Json.Float(e.f)); break;
                    default: sb.Append(": {\"type\": \"string\", \"value\": "); Json.String(sb, e.s); break;
                }
                sb.Append('}');
            }
            sb.Append(first ? "}\n" : "\n}\n");
            string path = loadedFrom ?? FilePath();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string temp = path + ".tmp";
                File.WriteAllText(temp, sb.ToString());
                File.Move(temp, path, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Debug.LogWarning($"PlayerPrefs: could not write {path}: {ex.Message}");
            }
        }
    }
}
