// Stand-in for Android starting the app: runs the main loop, starts the app's launcher activity
// (SplashActivity) and hands each typed line to the text screen (stubs/Android, StandInScreen).
using System;
using System.Reflection;
using System.Threading;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace RenlaVik.AndroidHost
{
    public static class Program
    {
        public static void Main()
        {
            var loop = new MainLoop();
            loop.Post(_ => Launch(), null);
            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                        StandInScreen.Command(line);
                }
                loop.Quit();
            });
            input.IsBackground = true;
            input.Start();
            loop.Run();
        }

        /// <summary>
        /// What Android does when the user opens the app: the package's launcher intent starts its
        /// MainLauncher activity.
        /// </summary>
        public static void Launch()
        {
            Assembly.Load("RenlaVik.Droid");
            // The installed package's version is this program's <Version>, also under a test host.
            Xamarin.Essentials.StandInHost.AppVersion = typeof(Program).Assembly.GetName().Version;
            var context = Application.Context;
            var launch = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
            if (launch == null)
            {
                Console.WriteLine("The app has no launcher activity to start.");
                MainLoop.Instance.Quit();
                return;
            }
            context.StartActivity(launch);
            MainLoop.Instance.Post(_ => Firebase.Messaging.FirebaseMessagingService.Start(), null);
        }
    }
}
