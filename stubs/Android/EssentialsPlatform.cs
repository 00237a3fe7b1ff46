// Stand-in for Xamarin.Essentials' Android part (Xamarin.Essentials.Platform): Init hands the
// activity's main loop to the Essentials stand-in.
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Called on the main loop: MainThread posts to it from then on.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => StandInHost.MainContext = SynchronizationContext.Current;

        /// <summary>
        /// Every permission is granted here, so no Essentials request waits for a result.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
