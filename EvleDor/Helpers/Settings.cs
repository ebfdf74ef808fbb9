using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace EvleDor.Helpers
{
    /// <summary>
    /// The app's persisted settings, on top of Plugin.Settings key/value storage. Each setter
    /// writes at once; objects are stored as JSON. IsConnected mirrors the network state and is
    /// not stored.
    /// </summary>
    public class Settings
    {
        static Settings _current;

        /// <summary>
        /// Created on first use; every caller shares this instance and therefore one object cache.
        /// </summary>
        public static Settings Current => _current ?? (_current = new Settings());

        static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Holds deserialized objects per key, including null for keys read while absent.
        /// </summary>
        readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        /// <summary>
        /// The stored object, read once; later reads give the same instance, so a change made to it
        /// is saved by assigning it again.
        /// </summary>
        T GetObject<T>(string key) where T : class
        {
            lock (objects)
            {
                if (!objects.TryGetValue(key, out var value))
                {
                    var json = AppSettings.GetValueOrDefault(key, string.Empty);
                    // A missing or empty entry caches null. Later reads return null without
                    // reading storage again, until the key is set.
                    objects[key] = value = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);
                }
                // The value was deserialized as the T of the first read, so reading the same key
                // with another type throws InvalidCastException. Each key here is used with one
                // type only.
                return (T)value;
            }
        }

        void SetObject<T>(string key, T value) where T : class
        {
            lock (objects)
            {
                // The cache holds the assigned instance itself, so the next read returns that
                // object without a JSON round trip.
                objects[key] = value;
                // Null removes the key rather than storing a JSON "null", so after a restart the
                // read finds no value and still returns null.
                if (value == null)
                    AppSettings.Remove(key);
                else
                    AppSettings.AddOrUpdateValue(key, JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// A plain property with no storage, so it starts false on every run.
        /// </summary>
        public bool IsConnected { get; set; }

        public TorratecUser User
        {
            get => GetObject<TorratecUser>(nameof(User));
            set => SetObject(nameof(User), value);
        }

        public TorratecDevice Device
        {
            get => GetObject<TorratecDevice>(nameof(Device));
            set => SetObject(nameof(Device), value);
        }

        public DBRecipe Recipe
        {
            get => GetObject<DBRecipe>(nameof(Recipe));
            set => SetObject(nameof(Recipe), value);
        }

        /// <summary>
        /// -1 when no step was saved.
        /// </summary>
        public int RecipeCurrentStep
        {
            get => AppSettings.GetValueOrDefault(nameof(RecipeCurrentStep), -1);
            set => AppSettings.AddOrUpdateValue(nameof(RecipeCurrentStep), value);
        }

        public bool IsStepRunning
        {
            get => AppSettings.GetValueOrDefault(nameof(IsStepRunning), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsStepRunning), value);
        }

        public bool DebugMode
        {
            get => AppSettings.GetValueOrDefault(nameof(DebugMode), false);
            set => AppSettings.AddOrUpdateValue(nameof(DebugMode), value);
        }

        public bool EnableNotifications
        {
            get => AppSettings.GetValueOrDefault(nameof(EnableNotifications), true);
            set => AppSettings.AddOrUpdateValue(nameof(EnableNotifications), value);
        }

        public bool EnableSoundNotifications
        {
            get => AppSettings.GetValueOrDefault(nameof(EnableSoundNotifications), true);
            set => AppSettings.AddOrUpdateValue(nameof(EnableSoundNotifications), value);
        }

        public bool IsBondRequiered
        {
            get => AppSettings.GetValueOrDefault(nameof(IsBondRequiered), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsBondRequiered), value);
        }
    }
}
