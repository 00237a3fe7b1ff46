using RenlaVik.Resx;

namespace RenlaVik.Helpers
{
    /// <summary>
    /// Looks up texts by a key the server sends (e.g. a security question's langKey).
    /// </summary>
    public static class TranslationManager
    {
        /// <summary>
        /// The text for the key in the app's current language; null when the app has none, so
        /// the caller keeps the server's text.
        /// </summary>
        public static string Translate(string langKey)
        {
            if (string.IsNullOrEmpty(langKey))
            {
                return null;
            }
            return AppResources.ResourceManager.GetString(langKey, AppResources.Culture);
        }
    }
}
