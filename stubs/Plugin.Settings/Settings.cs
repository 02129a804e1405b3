// Stand-in for the Plugin.Settings package (Xam.Plugins.Settings, not served here): app
// preferences kept in a file in the app's storage, <FileSystem.AppDataDirectory>/settings.txt
// (or <fileName>.txt when a file name is given), one "key=value" a line (\\, \n, \r and = escaped).
// The file is read on first use, again whenever it changed on disk or the storage root moved,
// and written on each change. Setting a null string removes the key.
using System.Collections.Generic;
using System.IO;
using System.Text;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; set; } = new SettingsImplementation();
    }

    public class SettingsImplementation : ISettings
    {
        class Store
        {
            public long Stamp = -1;
            public Dictionary<string, string> Values = new Dictionary<string, string>();
        }

        readonly Dictionary<string, Store> stores = new Dictionary<string, Store>();

        static string PathOf(string fileName)
        {
            // Settings live in a text file under the app data directory here, whereas the Android
            // plugin keeps them in shared preferences.
            return Path.Combine(FileSystem.AppDataDirectory, (string.IsNullOrEmpty(fileName) ? "settings" : fileName) + ".txt");
        }

        static long StampOf(string path)
        {
            var info = new FileInfo(path);
            return info.Exists ? info.LastWriteTimeUtc.Ticks ^ info.Length : 0;
        }

        // Call inside lock (stores).
        Dictionary<string, string> Load(string fileName, out string path)
        {
            path = PathOf(fileName);
            if (!stores.TryGetValue(path, out var store))
                stores[path] = store = new Store();
            var stamp = StampOf(path);
            if (stamp != store.Stamp)
            {
                store.Values.Clear();
                if (stamp != 0)
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var i = line.IndexOf('=');
                        if (i > 0)
                            store.Values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
                    }
                store.Stamp = stamp;
            }
            return store.Values;
        }

        void Save(string path, Dictionary<string, string> values)
        {
            var text = new StringBuilder();
            foreach (var pair in values)
                text.Append(Escape(pair.Key)).Append('=').Append(Escape(pair.Value)).Append('\n');
            File.WriteAllText(path, text.ToString());
            stores[path].Stamp = StampOf(path);
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");
        }

        static string Unescape(string s)
        {
            var b = new StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                var c = s[++i];
                b.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'e' ? '=' : c);
            }
            return b.ToString();
        }

        string Get(string key, string fileName)
        {
            lock (stores)
                return Load(fileName, out _).TryGetValue(key, out var v) ? v : null;
        }

        bool Set(string key, string value, string fileName)
        {
            lock (stores)
            {
                var values = Load(fileName, out var path);
                if (value == null)
                {
                    if (values.Remove(key))
                        Save(path, values);
                }
                else if (!values.TryGetValue(key, out var old) || old != value)
                {
                    values[key] = value;
                    Save(path, values);
                }
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Get(key, fileName) ?? defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            return bool.TryParse(Get(key, fileName), out var v) ? v : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null) { return Set(key, value, fileName); }
        /// <summary>
        /// A bool is stored as the text True or False, so it shares its key with string values and
        /// reads back through bool.TryParse.
        /// </summary>
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) { return Set(key, value.ToString(), fileName); }
    }
}
