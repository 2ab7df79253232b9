// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings): app settings kept in a file in the phone's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using AndroidStub;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only string and int values are offered here, and AddOrUpdateValue returns nothing; the
    /// Plugin.Settings interface also has other value types, Remove, Clear and Contains, and its
    /// AddOrUpdateValue returns a bool.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        void AddOrUpdateValue(string key, string value);
        void AddOrUpdateValue(string key, int value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>key=value lines (values URI-escaped) in DataDir/settings.txt, read and written on each access.</summary>
    class FileSettings : ISettings
    {
        static readonly object gate = new object();
        static string FilePath => Path.Combine(Phone.DataDir, "settings.txt");

        public string GetValueOrDefault(string key, string defaultValue) =>
            Read().TryGetValue(key, out var value) ? value : defaultValue;

        public int GetValueOrDefault(string key, int defaultValue) =>
            int.TryParse(GetValueOrDefault(key, (string)null), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : defaultValue;

        public void AddOrUpdateValue(string key, int value) => AddOrUpdateValue(key, value.ToString(CultureInfo.InvariantCulture));

        public void AddOrUpdateValue(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("key is empty", nameof(key));
            lock (gate)
            {
                var values = Read();
                if (value == null) values.Remove(key); else values[key] = value;
                Directory.CreateDirectory(Phone.DataDir);
                var lines = new List<string>();
                foreach (var pair in values) lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
                File.WriteAllLines(FilePath, lines);
            }
        }

        static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            lock (gate)
            {
                if (!File.Exists(FilePath)) return values;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
                }
            }
            return values;
        }
    }
}
