/*
 * Opens a pkpass URL in one specific wallet app, or sends the user to that app's store listing
 * when it is not installed. AddPassAsync checks for the app through the package manager's launch
 * intent, then either starts an explicit view intent carrying the pass MIME type or opens the
 * store page with the pass URL attached as a referrer. It reports YES only when the wallet app was
 * launched; every other path, the store redirect included, returns ErrorPermissionDenied. The
 * availability and removal methods always return false.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Java.IO;
using Java.Net;
using RenlaVik.Services;
using RenlaVik.Settings;
using Debug = System.Diagnostics.Debug;
using Uri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.WalletPassHandler))]
namespace RenlaVik.Droid.Services
{
    public class WalletPassHandler: IWalletPassHandler
    {
        public bool IsPassLibraryAvailable()
        {
            return false;
        }
        /// <summary>
        /// Contains no await, so it runs synchronously and hands back an already completed task.
        /// </summary>
        public async Task<WalletStatus> AddPassAsync(string pkPassUrl)
        {
            // Constant true, so the store branch is taken whenever the wallet app is missing.
            bool goToPlayStore = true;
            var context = Application.Context;
            var myUrl = Uri.Parse(pkPassUrl);
            if (context != null)
            {
                var packageManager = Application.Context.PackageManager;
                if (packageManager != null)
                {
                    string packageName = "com.attidomobile.passwallet";
                    var passbookIntent = new Intent();
                    // NewTask is needed because the activity is started from the application
                    // context rather than from an activity.
                    passbookIntent.SetFlags(ActivityFlags.NewTask);
                    passbookIntent.SetAction(Intent.ActionView);
                    // A null launch intent means the package is not installed or has no launcher
                    // activity; this intent serves only as that check.
                    Intent intent = packageManager.GetLaunchIntentForPackage(packageName);

                    if (intent == null)
                    {
                        if (goToPlayStore)
                        {
                            string referrer = "";
                            try
                            {
                                var encodedReferrer = URLEncoder.Encode(myUrl.ToString(), "UTF-8");
                                referrer = "&referrer=" + encodedReferrer;
                            }
                            catch (UnsupportedEncodingException e)
                            {
                                e.PrintStackTrace();
                                referrer = "";
                            }
                            try
                            {
                                // Try with the market:// syntax.
                                passbookIntent.SetData(Uri.Parse("market://details?id=" + packageName + referrer));
                                context.StartActivity(passbookIntent);
                            }
                            catch (ActivityNotFoundException anfe1)
                            {
                                // Try with the http:// syntax.
                                passbookIntent.SetData(Uri.Parse("http://play.google.com/store/apps/details?id=" + packageName + referrer));
                                // Fallback web URL for devices with no handler for market links;
                                // an ActivityNotFoundException here is not caught and faults the
                                // returned task.
                                context.StartActivity(passbookIntent);
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(anfe1);
                            }
                        }
                    }
                    else
                    {
                        // Explicit component inside the wallet package, so the view intent goes
                        // straight to that activity.
                        var className = "com.attidomobile.passwallet.ui.main.MainActivity";
                        passbookIntent.SetClassName(packageName, className);
                        passbookIntent.AddCategory(Intent.CategoryBrowsable);
                        // Data and type are set together because SetData or SetType alone would
                        // clear the other.
                        passbookIntent.SetDataAndType(myUrl, "application/vnd.apple.pkpass");
                        context.StartActivity(passbookIntent);
                        return WalletStatus.YES;
                    }
                }
            }
            return WalletStatus.ErrorPermissionDenied;

        }

        public bool RemovePassAsync(string pkPassUrl)
        {
            return false;
        }
    }
}
