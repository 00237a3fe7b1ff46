/*
 * Opens the system app-details settings screen for the package name written in the code, where the
 * user can change that app's permissions.
 */
using Android.App;
using Android.Content;
using RenlaVik.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.AppSettingsInterface))]
namespace RenlaVik.Droid.Services
{
    public class AppSettingsInterface : IAppSettingsHelper
    {
        public void OpenAppSettings()
        {
            Intent intent = new Intent(global::Android.Provider.Settings.ActionApplicationDetailsSettings);
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            string PackageName = "com.obravoapps.workmatters";
            global::Android.Net.Uri uri = global::Android.Net.Uri.FromParts("package", PackageName, null);
            intent.SetData(uri);
            global::Android.App.Application.Context.StartActivity(intent);
        }
    }
}
