// Stand-in for Xamarin.Essentials VersionTracking: the installed version is the host program's
// (on a phone, the package's), and the versions seen are recorded in versiontracking.json.
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's current version and build, and the history of versions and builds launched.
    /// </summary>
    public static class VersionTracking
    {
        #region Fields
        // Kept apart from preferences.json, so Preferences.Clear does not forget the history.
        private const string FileName = "versiontracking.json";
        private const string VersionsKey = "VersionTracking.Versions";
        private const string BuildsKey = "VersionTracking.Builds";
        #endregion

        #region Properties
        /// <summary>
        /// Major.minor.build of the installed app (StandInHost.AppVersion, else the host program's;
        /// 1.0.0 when there is none).
        /// </summary>
        public static string CurrentVersion => AppVersion.ToString(3);

        /// <summary>
        /// The revision part of that version, as the package's build number.
        /// </summary>
        public static string CurrentBuild => AppVersion.Revision.ToString();

        private static System.Version AppVersion => StandInHost.AppVersion ?? Assembly.GetEntryAssembly()?.GetName().Version ?? new System.Version(1, 0, 0, 0);
        #endregion

        #region Methods
        /// <summary>
        /// Records this launch's version and build when they were not seen before.
        /// </summary>
        public static void Track()
        {
            Record(VersionsKey, CurrentVersion);
            Record(BuildsKey, CurrentBuild);
        }

        private static void Record(string key, string value)
        {
            var seen = Preferences.Get(FileName, key, string.Empty);
            if (!seen.Split('|').Contains(value))
                Preferences.Set(FileName, key, seen.Length == 0 ? value : seen + "|" + value);
        }
        #endregion
    }
}
