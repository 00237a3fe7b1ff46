using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

// The app keeps its state in statics (Application.Current, the stand-in device), so one test runs at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RenlaVik.Tests
{
    /// <summary>
    /// Starts the app as stubs/AndroidHost does (its main loop on a thread of its own, the launcher
    /// activity, SplashActivity → MainActivity → Forms.Init → new App()), runs screen commands on it
    /// and reads the screen. Each command waits until the main loop is idle.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        #region Fields
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly StringWriter _output = new StringWriter();
        private readonly MainLoop _loop = new MainLoop();
        private readonly Thread _thread;
        #endregion

        public AppHost()
        {
            StandInScreen.Out = TextWriter.Synchronized(_output);
            _thread = new Thread(_loop.Run) { IsBackground = true, Name = "main" };
            _thread.Start();
            _loop.Post(_ => AndroidHost.Program.Launch(), null);
            WaitIdle();
        }

        /// <summary>
        /// Starts the app as on a phone it was just installed on: an empty data folder, and none
        /// of the last run's session left in memory.
        /// </summary>
        public static AppHost Installed()
        {
            var dataFolder = Path.Combine(Path.GetTempPath(), "RenlaVik.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            Xamarin.Essentials.StandInHost.AppDataDirectory = dataFolder;
            // The app's database lives in LocalApplicationData (on Linux under XDG_DATA_HOME), on
            // a phone a folder of the app's own that goes with it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            return Started();
        }

        /// <summary>
        /// Starts the app again on the same data folder, as a new process: none of the last run's
        /// session left in memory.
        /// </summary>
        public static AppHost Started()
        {
            RenlaVik.Settings.AdminSettings.ClearAllSettings();
            foreach (var field in typeof(App).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                field.SetValue(null, null);
            }
            return new AppHost();
        }

        #region Properties
        /// <summary>
        /// The screen as last printed (page, notifications, question).
        /// </summary>
        public string Screen => StandInScreen.Text;

        /// <summary>
        /// The page on top.
        /// </summary>
        public Page Page => StandInScreen.ShownPage;

        /// <summary>
        /// The alert, action sheet, prompt, sensor or file request waiting for an answer, or null.
        /// </summary>
        public string Question => StandInScreen.Question;

        /// <summary>
        /// The last alert, action sheet, prompt, sensor or file request asked.
        /// </summary>
        public string LastQuestion => StandInScreen.LastQuestion;

        /// <summary>
        /// Everything the screen printed since the start.
        /// </summary>
        public string Output => _output.ToString();
        #endregion

        #region Methods
        /// <summary>
        /// The number of the element on the first screen line holding text, or of the last
        /// numbered line above it (a tile's or a row's texts are printed under its number).
        /// </summary>
        public static int Number(string screen, string text)
        {
            var lines = screen.Split('\n');
            var index = Array.FindIndex(lines, line => line.Contains(text));
            for (var i = index; i >= 0; i--)
            {
                var match = Regex.Match(lines[i], @"^\s*\[(\d+)\]");
                if (match.Success)
                {
                    return int.Parse(match.Groups[1].Value);
                }
            }
            throw new InvalidOperationException("No \"" + text + "\" on the screen:\n" + screen);
        }

        /// <summary>
        /// Runs a screen command ("tap 3", "type 1 alice", "answer OK", ...) and returns the screen.
        /// </summary>
        public string Run(string command)
        {
            StandInScreen.Command(command);
            WaitIdle();
            return Screen;
        }

        /// <summary>
        /// Waits until the main loop has nothing left to do (or only waits on an answer).
        /// </summary>
        public void WaitIdle()
        {
            if (!_loop.WaitIdle(Timeout))
                throw new TimeoutException("The app was still busy after " + Timeout.TotalSeconds + " s.\n" + Output);
        }

        /// <summary>
        /// Waits until the condition holds on an idle main loop (work the loop does not see, such
        /// as a request under way in a task nobody awaits, ends in time).
        /// </summary>
        public void WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Timeout;
            WaitIdle();
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The screen did not reach the expected state.\n" + Output);
                Thread.Sleep(50);
                WaitIdle();
            }
        }

        /// <summary>
        /// Closes the app's activities, clears its notifications and alarms and ends the main loop,
        /// so the next host starts afresh.
        /// </summary>
        public void Dispose()
        {
            _loop.Post(_ => Android.App.Application.CurrentActivity?.FinishAffinity(), null);
            Android.App.NotificationManager.Posted.Clear();
            Android.App.AlarmManager.Scheduled.Clear();
            _loop.Quit();
            _thread.Join(Timeout);
            StandInScreen.Out = Console.Out;
        }
        #endregion
    }
}
