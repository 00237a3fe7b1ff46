// Stand-in for Xamarin.Essentials: the JSON files in the app's data folder that keep Preferences,
// SecureStorage and VersionTracking (the phone keeps them in its own stores).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Reads and writes one JSON object of key/value pairs per file, under one lock, on each call.
    /// </summary>
    internal static class JsonFileStore
    {
        private static readonly object Sync = new object();

        /// <summary>
        /// Runs read on the values the file holds now.
        /// </summary>
        internal static TResult Read<TValue, TResult>(string fileName, Func<Dictionary<string, TValue>, TResult> read)
        {
            lock (Sync)
            {
                return read(Load<TValue>(Path.Combine(StandInHost.AppDataDirectory, fileName)));
            }
        }

        /// <summary>
        /// Runs change on the values the file holds now, then writes them back.
        /// </summary>
        internal static void Change<TValue>(string fileName, Action<Dictionary<string, TValue>> change)
        {
            lock (Sync)
            {
                var folder = StandInHost.AppDataDirectory;
                var path = Path.Combine(folder, fileName);
                var values = Load<TValue>(path);
                change(values);
                Directory.CreateDirectory(folder);
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        private static Dictionary<string, TValue> Load<TValue>(string path)
        {
            if (!File.Exists(path))
                return new Dictionary<string, TValue>();
            return JsonConvert.DeserializeObject<Dictionary<string, TValue>>(File.ReadAllText(path))
                ?? new Dictionary<string, TValue>();
        }
    }
}
