// Stands in for Plugin.Settings: the values persist to settings.json in the app's data folder
// (Environment.SpecialFolder.Personal, which the host points at its data folder), so they last across runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        class FileSettings : ISettings
        {
            static readonly object _lock = new object();

            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "settings.json");

            public bool GetValueOrDefault(string key, bool defaultValue) =>
                Read().TryGetValue(key, out var value) && bool.TryParse(value, out var flag) ? flag : defaultValue;

            public string GetValueOrDefault(string key, string defaultValue) =>
                Read().TryGetValue(key, out var value) ? value : defaultValue;

            public bool AddOrUpdateValue(string key, bool value) => Write(key, value.ToString());

            public bool AddOrUpdateValue(string key, string value) => Write(key, value);

            static Dictionary<string, string> Read()
            {
                lock (_lock)
                {
                    return File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
            }

            static bool Write(string key, string value)
            {
                lock (_lock)
                {
                    var values = Read();
                    values[key] = value;
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                    return true;
                }
            }
        }
    }
}
