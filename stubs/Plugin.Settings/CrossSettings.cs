// Stand-in for Xam.Plugins.Settings: key/value storage kept in settings.json in the app's data folder
// (LocalApplicationData, which Xamarin.Android maps to the app's own files folder). Every read goes to the file,
// so values outlast a restart of the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);

        bool AddOrUpdateValue<T>(string key, T value);

        void Remove(string key);

        bool Contains(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current => current.Value;
    }

    class FileSettings : ISettings
    {
        readonly object gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "settings.json");

        Dictionary<string, JsonElement> Load()
        {
            // Read once: a test starting the next run points the data folder elsewhere meanwhile.
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, JsonElement>();
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>();
        }

        void Save(Dictionary<string, JsonElement> values) => File.WriteAllText(FilePath, JsonSerializer.Serialize(values));

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = JsonSerializer.SerializeToElement(value);
                Save(values);
                return true;
            }
        }

        public void Remove(string key)
        {
            lock (gate)
            {
                var values = Load();
                if (values.Remove(key))
                    Save(values);
            }
        }

        public bool Contains(string key)
        {
            lock (gate)
                return Load().ContainsKey(key);
        }
    }
}
