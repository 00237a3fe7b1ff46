// Stand-in for AndroidX (Xamarin.AndroidX.Core, Xamarin.AndroidX.Browser).
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            /// <summary>
            /// The icon is dropped in this stub, while AndroidX keeps it on the notification it
            /// builds.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentText(string text)
            {
                notification.ContentText = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetShowWhen(bool show) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetSound(Android.Net.Uri sound) => this;

            public Builder SetPriority(int pri) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Notification Build() => notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => NotificationManager.Instance.Notify(id, notification);

        public void CancelAll() => NotificationManager.Instance.CancelAll();

        public bool AreNotificationsEnabled() => NotificationManager.Instance.AreNotificationsEnabled();
    }

    /// <summary>
    /// Every permission is granted here, so a request is answered Granted at once.
    /// </summary>
    public class ActivityCompat : Java.Lang.Object
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Console.WriteLine("Permission granted: " + string.Join(", ", permissions));
            AppHost.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        /// <summary>
        /// This always answers Granted, whatever the permission, while AndroidX reports whether the
        /// app actually holds it.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// The file's full path goes straight after the authority here, while AndroidX maps it
        /// through the provider's configured paths and throws for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }
}

namespace AndroidX.Browser.CustomTabs
{
    public class CustomTabsSession : Java.Lang.Object
    {
    }

    public class CustomTabsActivityManager : Java.Lang.Object
    {
        public CustomTabsActivityManager(Activity activity) { }

        public CustomTabsSession Session { get; } = new CustomTabsSession();
    }

    /// <summary>
    /// A browser tab: it loads the address (a real GET) and follows the web's redirects as a
    /// browser does; when the page sends the browser to an address of another scheme (a sign-in
    /// sending the user back to the app), the activity whose [IntentFilter] takes that scheme
    /// starts with it. A page that shows content instead is printed: nobody can use it here.
    /// </summary>
    public class CustomTabsIntent : Java.Lang.Object
    {
        public Intent Intent { get; } = new Intent(Intent.ActionView);

        public void LaunchUrl(Context context, Android.Net.Uri url)
        {
            Intent.SetData(url);
            Console.WriteLine("CustomTabs: " + url);
            var loop = MainLoop.Instance;
            Task.Run(() => Load(url.ToString())).ContinueWith(load => loop.Post(_ =>
            {
                if (load.IsFaulted)
                    Console.WriteLine("CustomTabs: " + load.Exception.GetBaseException().Message);
                else if (load.Result != null)
                    context.StartActivity(new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(load.Result)).AddCategory(Intent.CategoryBrowsable));
            }, null));
        }

        /// <summary>
        /// The address of another scheme the page redirects to; null when it shows content.
        /// </summary>
        static async Task<string> Load(string address)
        {
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                for (int redirects = 0; redirects < 10; redirects++)
                {
                    var response = await client.GetAsync(address);
                    var location = response.Headers.Location;
                    if ((int)response.StatusCode / 100 != 3 || location == null)
                        break;
                    var next = location.IsAbsoluteUri ? location : new System.Uri(new System.Uri(address), location);
                    if (next.Scheme != System.Uri.UriSchemeHttp && next.Scheme != System.Uri.UriSchemeHttps)
                        return next.OriginalString;
                    address = next.AbsoluteUri;
                }
            }
            Console.WriteLine("CustomTabs shows: " + address);
            return null;
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(CustomTabsSession session) { }

            public Builder SetToolbarColor(int color) => this;

            public Builder SetShowTitle(bool showTitle) => this;

            public Builder EnableUrlBarHiding() => this;

            public CustomTabsIntent Build() => new CustomTabsIntent();
        }
    }
}
