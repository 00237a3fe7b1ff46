// Stand-in for Xamarin.Essentials SecureStorage: kept for real in securestorage.json in the app's
// data folder (the phone's keystore is a device this machine does not have).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Secret strings by key; a missing key reads as null.
    /// </summary>
    public static class SecureStorage
    {
        #region Fields
        private const string FileName = "securestorage.json";
        #endregion

        #region Methods
        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(JsonFileStore.Read<string, string>(FileName, values => values.TryGetValue(key, out var value) ? value : null));
        }

        public static Task SetAsync(string key, string value)
        {
            JsonFileStore.Change<string>(FileName, values => values[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var removed = false;
            JsonFileStore.Change<string>(FileName, values => removed = values.Remove(key));
            return removed;
        }
        #endregion
    }
}
