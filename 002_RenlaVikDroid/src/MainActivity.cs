/*
 * Hosts the Xamarin.Forms app on Android as a single-instance portrait activity. OnCreate sets the
 * theme, registers platform services and copies notification extras into Settings.AdminSettings.
 * It then loads App, matches the status bar to night mode, checks Play Services, creates two
 * notification channels and runs a root check whose dialog only offers to exit. Later notification
 * taps reach OnNewIntent and are routed to the MenuViewModel at the root of the navigation stack.
 * Permission and activity results are passed on through one-shot callbacks that are stored in
 * fields and cleared after use. A second activity takes browser redirects for the app's URL scheme
 * and forwards the URI to subscribers of a static event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using Plugin.CurrentActivity;
using Plugin.Fingerprint;
using RenlaVik.Droid.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Microsoft.Identity.Client;
using Android.App;
using RenlaVik.Services;
using RenlaVik.ViewModels;
using DependencyService = Xamarin.Forms.DependencyService;
using OSAppTheme = Xamarin.Forms.OSAppTheme;
using RenlaVik.Models;

namespace RenlaVik.Droid
{
    /// <summary>
    /// SingleInstance means a notification intent that reaches a running app arrives in OnNewIntent
    /// instead of creating a new activity. Listing ScreenSize and Orientation keeps those
    /// configuration changes from recreating it.
    /// </summary>
    [Activity(Label = "RenlaVik", Icon = "@mipmap/icon", Theme = "@style/Theme.Splash", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleInstance)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// CreateNotificationChannel also uses each ID as the channel's visible name.
        /// </summary>
        public static readonly string CHANNEL_MAIN_ID = "obravo_notification_channel";
        public static readonly string CHANNEL_LOCAL_ID = "obravo_local_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;
        /// <summary>
        /// One-shot callback set by StartActivity and cleared by OnActivityResult after it runs; a
        /// second StartActivity before a result arrives replaces it.
        /// </summary>
        private Action<int, Result, Intent> _resultCallback;
        /// <summary>
        /// Set by RequestNotificationsPermission and invoked once, for request code 1, in
        /// OnRequestPermissionsResult.
        /// </summary>
        private Action<bool> _notifictionCompletionHandler;
        /// <summary>
        /// Filled in the constructor; CheckForBinary appends a file name directly to each entry.
        /// </summary>
        private List<string> binaryPaths;

        /// <summary>
        /// Set in OnCreate to the most recently created activity and null until then.
        /// </summary>
        internal static MainActivity Instance { get; private set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Android accepts window feature requests only before content is added, so this runs
            // ahead of base.OnCreate and LoadApplication.
            Window.RequestFeature(WindowFeatures.ActionBar);
            // Replaces the splash theme named in the Activity attribute before any view is
            // created.
            SetTheme(Resource.Style.MainTheme);
            DependencyService.Register<ChromeCustomTabsBrowser>();
            Instance = this;
            // The fingerprint plugin calls this lambda each time it needs the current activity.
            CrossFingerprint.SetCurrentActivityResolver(() => this);
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.tabs;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.toolbar;

            base.OnCreate(savedInstanceState);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            var notificationModel = new NotificationModel_V2();
            App.ParentWindow = this;
            // A cold start from a notification carries extras. Any extras at all set
            // IsNotification, while the special alert is stored only when its key holds a
            // non-empty string. Both values are written before LoadApplication creates App.
            if (Intent.Extras != null)
            {
                string specialurl = Intent.GetStringExtra(Settings.AdminSettings.SpecialAlertMsgKey);
                if (!string.IsNullOrEmpty(specialurl))
                {
                    Settings.AdminSettings.SpecialAlertNotification = specialurl;
                }
                Settings.AdminSettings.IsNotification = true;
            }
            LoadApplication(new App());
            //Theme and status bar colour follow the system light/dark mode
            StatusBarStyleChange();

            //Google FCM service availability check
            IsPlayServicesAvailable();
            // Both channels are created on every launch; creating a channel whose ID already
            // exists does not add a duplicate.
            CreateNotificationChannel(CHANNEL_MAIN_ID);
            CreateNotificationChannel(CHANNEL_LOCAL_ID);

            // Runs after the app is loaded, so if a check hits, its dialog appears over the loaded
            // UI.
            RootCheck();
        }

        /// <summary>
        /// Uses only the night-mode bits of the configuration. Only NightNo and NightYes change
        /// anything, so an undefined mode leaves theme and status bar as they are. It reads
        /// Application.Current, so it must run after LoadApplication.
        /// </summary>
        void StatusBarStyleChange()
        {
            var uiModeFlags = Resources.Configuration.UiMode & Android.Content.Res.UiMode.NightMask;
            switch (uiModeFlags)
            {
                case Android.Content.Res.UiMode.NightNo:
                    // SetStatusBarColor exists from API 21; below that, the app theme is left
                    // unchanged as well.
                    if ((int)Build.VERSION.SdkInt >= 21)
                    {
                        Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Light;
                        Window.SetStatusBarColor(Android.Graphics.Color.White);
                    }
                    break;
                case Android.Content.Res.UiMode.NightYes:
                    if ((int)Build.VERSION.SdkInt >= 21)
                    {
                        Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Dark;
                        Window.SetStatusBarColor(Android.Graphics.Color.Black);
                    }
                    break;
            }
        }

        /// <summary>
        /// Taps on notifications while the app runs land here. Only intents with ClearTop are
        /// handled: they set IsNotification, then either store the special alert and let the
        /// MenuViewModel handle it, or open the notification page. Exceptions are logged and
        /// reported to App Center, not rethrown.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            try
            {
                base.OnNewIntent(intent);
                if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
                {
                    Settings.AdminSettings.IsNotification = true;

                    var navPage = ((App)Xamarin.Forms.Application.Current).AppNavPage;
                    if (navPage != null)
                    {
                        // Index 0 is the root page, so the menu view model is taken from there,
                        // not from the page being shown.
                        var page = navPage.Navigation.NavigationStack[0];
                        var menuViewModel = page.BindingContext as MenuViewModel;
                        if (menuViewModel != null)
                        {
                            string specialurl = intent.GetStringExtra(Settings.AdminSettings.SpecialAlertMsgKey);
                            if (!string.IsNullOrEmpty(specialurl))
                            {
                                Settings.AdminSettings.SpecialAlertNotification = specialurl;
                                menuViewModel.HandleCustomNotificationsIfAny();
                            }
                            else
                            {
                                menuViewModel.LoadNotificationPage();
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("MainActivity: OnNewIntent error : " + exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials gets the results first so its own pending permission requests
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // The answer to RequestNotificationsPermission (code 1) goes to the handler it stored.
            if (requestCode == 1 && _notifictionCompletionHandler != null)
            {
                // An empty grantResults counts as denied. The handler is cleared so it fires at
                // most once.
                _notifictionCompletionHandler(grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted);
                _notifictionCompletionHandler = null;
            }
            // If RECORD_AUDIO is among the answered permissions and the top page is bound to a
            // SubMenuViewModel, its reload values are reset; the loop returns after the first such
            // reset.
            foreach (string permission in permissions)
            {
                if (permission.Equals("android.permission.RECORD_AUDIO"))
                {
                    NavigationPage navPage = ((App)Xamarin.Forms.Application.Current).AppNavPage;
                    if (navPage != null)
                    {
                        // Count - 1 is the topmost page.
                        var index = navPage.Navigation.NavigationStack.Count - 1;
                        if (navPage.Navigation.NavigationStack.Count > index)
                        {
                            var page = navPage.Navigation.NavigationStack[index];
                            if (page.BindingContext is SubMenuViewModel subMenuViewModel)
                            {
                                subMenuViewModel.ResetReloadValues();
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks Google Play Services, which FCM needs, for its state on this device. A
        /// user-resolvable error is only logged and the activity stays open; any other failure is
        /// logged and the activity finishes. Returns false in both cases and true on success;
        /// OnCreate ignores the result.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Android.Util.Log.Debug("", GoogleApiAvailability.Instance.GetErrorString(resultCode));

                else
                {
                    Android.Util.Log.Debug("", "This device is not supported");
                    Finish();
                }
                return false;
            }
            else
            {
                Android.Util.Log.Debug("", "Google Play Services is available.");
                return true;
            }
        }

        public void RequestNotificationsPermission(Action<bool> completionHandler)
        {
            // Notifications need a runtime grant only from Android 13; older versions call the
            // handler at once with true.
            if (DeviceInfo.Version.Major >= 13)
            {
                // Stored before the request so OnRequestPermissionsResult can find it. If
                // RequestPermissions throws, the error goes only to the console and the handler
                // stays stored without being called.
                _notifictionCompletionHandler = completionHandler;
                try
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.PostNotifications))
                    {
                        ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.PostNotifications }, 1);
                    }
                    else
                    {
                        ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.PostNotifications }, 1);
                    }
                }
                catch(System.Exception exception)
                {
                    System.Console.WriteLine("RequestNotificationsPermission error: " + exception.ToString());
                }
            }
            else
            {
                _notifictionCompletionHandler = null;
                completionHandler?.Invoke(true);
            }
        }

        /// <summary>
        /// Notification channels exist only from API 26, so earlier versions return at once. Each
        /// channel gets high importance, the default notification sound with notification audio
        /// usage, and an empty description. Only the main channel asks for a badge. Failures are
        /// logged and reported, not thrown.
        /// </summary>
        private void CreateNotificationChannel(string channelID)
        {
            try
            {
                if ((int)Build.VERSION.SdkInt < 26)
                {
                    return;
                }
                var alarmNotiUri = Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification);

                var attributes = new Android.Media.AudioAttributes.Builder()
                    .SetUsage(Android.Media.AudioUsageKind.Notification)
                    .Build();

                var name = channelID;
                var description = string.Empty;
                var channel = new Android.App.NotificationChannel(channelID, name, Android.App.NotificationImportance.High) { Description = description };
                if (channelID == CHANNEL_MAIN_ID && channel.CanShowBadge())
                    channel.SetShowBadge(true);
                channel.SetSound(alarmNotiUri, attributes);

                var notificationManager = (Android.App.NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
            catch(System.Exception ex)
            {
                System.Console.WriteLine("MainActivity: CreateNotificationChannel Exception : "+ ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Keeps one callback field, so only one pending result is tracked at a time.
        /// </summary>
        public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
        {
            _resultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        /// <summary>
        /// A stored callback receives the result and is then cleared. Without one, the result goes
        /// to MSAL so an interactive sign-in can continue.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (_resultCallback != null)
            {
                _resultCallback(requestCode, resultCode, data);
                _resultCallback = null;
            }
            else
            {
                AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
            }
        }

        #region RootCheck
        /// <summary>
        /// Runs before OnCreate, so the list is ready when RootCheck runs.
        /// </summary>
        public MainActivity()
        {
            // Dangerous lists should only ever grow larger!
            binaryPaths = new List<string>()
            {
                "/data/local/", "/data/local/bin/", "/data/local/xbin/", "/sbin/", "/su/bin/", "/system/bin/", "/system/bin/.ext/", "/system/bin/failsafe/",
                "/system/sd/xbin/", "/system/usr/we-need-root/", "/system/xbin/", "/system/app/Superuser.apk", "/cache/", "/data/", "/dev/"
            };
        }

        /// <summary>
        /// Flags the device when its build tags contain test-keys or a su or busybox file exists
        /// under any listed path; the checks stop at the first hit. The dialog's button closes
        /// every activity of this task through FinishAffinity.
        /// </summary>
        void RootCheck()
        {
            if (DetectTestKeys() || CheckForBinary("su") || CheckForBinary("busybox"))
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                var alert = builder.Create();
                alert.SetTitle("Alert");
                alert.SetMessage("This device appears to be rooted.");
                alert.SetButton("OK", (c, ev) =>
                {
                    FinishAffinity();
                });
                alert.Show();
            }
        }

        private bool CheckForBinary(string filename)
        {
            // Quick Check method: if superuser app exists on device
            foreach (string path in binaryPaths)
            {
                // Plain concatenation: "/sbin/" with "su" checks /sbin/su.
                string completePath = path + filename;
                if (File.Exists(completePath))
                {
                    return true;
                }
            }
            return false;
        }

        private bool DetectTestKeys()
        {
            // Second Quick Check method 
            // Check whether device has a build with test-keys - if true its not an official Manufacturer build
            var testKeys = Android.OS.Build.Tags;
            // A null Build.Tags counts as no test keys.
            if (testKeys != null && testKeys.Contains("test-keys"))
            {
                return true;
            }
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Receives the redirect for the scheme in the intent filter when the browser returns from
    /// sign-in; the base BrowserTabActivity is MSAL's redirect activity.
    /// </summary>
    [Activity(Label = "OidcCallbackActivity", Exported = true)]
  [IntentFilter(new[] { Intent.ActionView
  },
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
    DataScheme = "com.obravo.workmatters-968133")]
    public class OidcCallbackActivity : BrowserTabActivity
    {
        public OidcCallbackActivity()
        {
            Android.Util.Log.Debug("OidcCallbackActivity", "constructing OidcCallbackActivity");
        }
        // Static event, so subscribers stay attached until they unsubscribe; it is raised with
        // Intent.DataString.
        public static event Action<string> Callbacks;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When AzureFlag is false, the redirect goes to the Callbacks subscribers, this
            // activity closes and MainActivity is brought back. When it is true, only the base
            // class handling runs.
            if (!Helpers.PreferencesHelper.AzureFlag)
            {
                Callbacks?.Invoke(Intent.DataString);
                Finish();
                // MainActivity is SingleInstance, so the running instance is reused.
                StartActivity(typeof(MainActivity));
            }
        }
    }
}
