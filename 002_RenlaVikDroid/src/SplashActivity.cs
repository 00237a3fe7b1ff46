/*
 * Launcher activity that shows the splash theme and immediately starts MainActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Widget;

namespace RenlaVik.Droid
{
    /// <summary>
    /// NoHistory removes the splash screen from the back stack, so pressing Back in MainActivity
    /// does not return to it.
    /// </summary>
    [Activity(Theme = "@style/Theme.Splash",
        MainLauncher = true,
        NoHistory = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        Icon = "@mipmap/icon")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public class SplashActivity : Activity
    {

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var intent = new Intent(this, typeof(MainActivity));
            // NoAnimation skips the transition, so the splash theme leads straight into the main
            // screen.
            intent.AddFlags(ActivityFlags.NoAnimation);
            StartActivity(intent);

        }
    }
}
