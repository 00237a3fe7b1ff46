// Stand-in for Xamarin.Essentials Preferences: kept for real in preferences.json in the app's data
// folder, each value with its type.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Plain values by key. A value is read back only as the type it was stored with; another type,
    /// or a missing key, gives the default.
    /// </summary>
    public static class Preferences
    {
        #region Fields
        internal const string FileName = "preferences.json";
        #endregion

        #region Methods
        public static bool ContainsKey(string key) => JsonFileStore.Read<StoredValue, bool>(FileName, values => values.ContainsKey(key));

        public static void Remove(string key) => JsonFileStore.Change<StoredValue>(FileName, values => values.Remove(key));

        public static void Clear() => JsonFileStore.Change<StoredValue>(FileName, values => values.Clear());

        public static string Get(string key, string defaultValue) => Get(FileName, key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Get(FileName, key, defaultValue);

        public static int Get(string key, int defaultValue) => Get(FileName, key, defaultValue);

        public static long Get(string key, long defaultValue) => Get(FileName, key, defaultValue);

        public static double Get(string key, double defaultValue) => Get(FileName, key, defaultValue);

        public static DateTime Get(string key, DateTime defaultValue) => Get(FileName, key, defaultValue);

        /// <summary>
        /// A null string removes the key, so it reads back as the caller's default.
        /// </summary>
        public static void Set(string key, string value) => Set(FileName, key, value);

        public static void Set(string key, bool value) => Set(FileName, key, value);

        public static void Set(string key, int value) => Set(FileName, key, value);

        public static void Set(string key, long value) => Set(FileName, key, value);

        public static void Set(string key, double value) => Set(FileName, key, value);

        public static void Set(string key, DateTime value) => Set(FileName, key, value);

        internal static T Get<T>(string fileName, string key, T defaultValue)
        {
            return JsonFileStore.Read<StoredValue, T>(fileName, values =>
            {
                if (!values.TryGetValue(key, out var stored) || stored.Type != typeof(T).Name)
                    return defaultValue;
                if (typeof(T) == typeof(DateTime))
                    return (T)(object)DateTime.Parse(stored.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return (T)Convert.ChangeType(stored.Value, typeof(T), CultureInfo.InvariantCulture);
            });
        }

        internal static void Set<T>(string fileName, string key, T value)
        {
            JsonFileStore.Change<StoredValue>(fileName, values =>
            {
                if (value == null)
                    values.Remove(key);
                else if (value is DateTime date)
                    values[key] = new StoredValue { Type = typeof(T).Name, Value = date.ToString("o", CultureInfo.InvariantCulture) };
                else
                    values[key] = new StoredValue { Type = typeof(T).Name, Value = Convert.ToString(value, CultureInfo.InvariantCulture) };
            });
        }
        #endregion

        /// <summary>
        /// One stored value: its type's name and its invariant text.
        /// </summary>
        internal class StoredValue
        {
            public string Type { get; set; }

            public string Value { get; set; }
        }
    }
}
