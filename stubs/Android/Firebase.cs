// Stand-in for Google Play services (Xamarin.GooglePlayServices.Base) and Xamarin.Firebase.Messaging.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Runtime;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    /// <summary>
    /// Play services are present on this device.
    /// </summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object
    {
    }
}

namespace Firebase.Messaging
{
    /// <summary>
    /// A data message as Firebase delivers it.
    /// </summary>
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = data;
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }

        /// <summary>
        /// Delivers a message as Firebase does: to a new instance of the app's service whose
        /// [IntentFilter] takes "com.google.firebase.MESSAGING_EVENT".
        /// </summary>
        public static void Deliver(RemoteMessage message)
        {
            AppService().OnMessageReceived(message);
        }

        /// <summary>
        /// What Firebase does when the app's process starts: the first time (no token kept in the
        /// app's data folder yet) it makes the device's registration token and hands it to the
        /// app's service.
        /// </summary>
        public static void Start()
        {
            var path = Path.Combine(Xamarin.Essentials.StandInHost.AppDataDirectory, "firebase-token");
            if (File.Exists(path))
                return;
            var token = Guid.NewGuid().ToString("N");
            File.WriteAllText(path, token);
            AppService().OnNewToken(token);
        }

        private static FirebaseMessagingService AppService()
        {
            var type = AppHost.Types(typeof(FirebaseMessagingService))
                .First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            return (FirebaseMessagingService)Activator.CreateInstance(type, true);
        }
    }
}
