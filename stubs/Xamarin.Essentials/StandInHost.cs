// Stand-in for Xamarin.Essentials: the host hooks. NOT part of the real Xamarin.Essentials API;
// the Android stand-in (stubs/Android) and the tests set these to play the phone's part.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the phone would give Xamarin.Essentials: its main loop, the app's data folder, the apps
    /// that open a link or a file, and the screen where the user picks a file.
    /// </summary>
    public static class StandInHost
    {
        #region Properties
        private static string _appDataDirectory;

        /// <summary>
        /// The main loop; MainThread posts here. Set by Platform.Init from the Android stand-in.
        /// </summary>
        public static SynchronizationContext MainContext { get; set; }

        /// <summary>
        /// The app's data folder: RENLAVIK_DATA_DIR when set, else LocalApplicationData/RenlaVik.
        /// Read on each use, so setting it moves Preferences, SecureStorage and FileSystem at once.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                if (!string.IsNullOrEmpty(_appDataDirectory))
                    return _appDataDirectory;
                var fromEnvironment = Environment.GetEnvironmentVariable("RENLAVIK_DATA_DIR");
                if (!string.IsNullOrEmpty(fromEnvironment))
                    return fromEnvironment;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenlaVik");
            }
            set => _appDataDirectory = value;
        }

        /// <summary>
        /// The installed app's version (on a phone, the package's); when null, the host program's
        /// (the entry assembly's). The host sets it, so the app started under a test host reports
        /// its own version too.
        /// </summary>
        public static Version AppVersion { get; set; }

        /// <summary>
        /// Receives a one-line description of what Browser, Launcher and Share were asked to open;
        /// when null the line is written to the console.
        /// </summary>
        public static Func<string, Task> OpenRequest { get; set; }

        /// <summary>
        /// Asks the user for a file's path with a short prompt ("Pick a file", "Pick a photo");
        /// FilePicker and MediaPicker return null when it is null or gives no existing file.
        /// </summary>
        public static Func<string, Task<string>> AskForFile { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Hands a request to OpenRequest, or prints it when no handler is set.
        /// </summary>
        internal static Task HandOpenRequest(string description)
        {
            var handler = OpenRequest;
            if (handler == null)
            {
                Console.WriteLine(description);
                return Task.CompletedTask;
            }
            return handler(description);
        }

        /// <summary>
        /// Asks the host for a file; null when nothing is asked, answered or found.
        /// </summary>
        internal static async Task<FileResult> PickFileAsync(string prompt)
        {
            var ask = AskForFile;
            if (ask == null)
                return null;
            var path = await ask(prompt);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            return new FileResult(path);
        }
        #endregion
    }
}
