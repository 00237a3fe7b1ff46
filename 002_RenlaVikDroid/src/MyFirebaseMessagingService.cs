/*
 * Receives Firebase push messages and device-token changes for the app. Each incoming message's
 * data map is copied into an intent for MainActivity and built into a notification. The
 * notification is then either shown at once or, when flagged as scheduled for a future time,
 * handed to AndroidNotificationManager. After it is shown, the root page of the app's navigation
 * stack is asked to fetch new notifications if that page is bound to a MenuViewModel. A new token
 * is stored in PreferencesHelper, with the old one kept as the previous token, before the user's
 * push token is updated.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Util;
using Firebase.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using RenlaVik.Helpers;
using AndroidX.Core.App;
using RenlaVik.Models;
using RenlaVik.Settings;
using RenlaVik.Services;
using RenlaVik.Droid.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using System.Timers;
using Xamarin.Essentials;
using RenlaVik.ViewModels;

namespace RenlaVik.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        Context mContext = Android.App.Application.Context;
        // Holds the model built from the latest received message. It is replaced on every
        // SendNotification call and stays null until the first message arrives.
        NotificationModel_V2 notificationDataTile;
        public NotificationModel_V2 GetNotificationDatas()
        {
            return notificationDataTile;
        }
        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug("MainActivity", "****@@@@@@@");
            Log.Debug(TAG, "From: " + message.From);
            // Only the data payload is used; the message's notification block, if any, is not
            // read.
            SendNotification(message.Data);
        }


        public override void OnNewToken(string pushToken)
        {
            base.OnNewToken(pushToken);
            Console.WriteLine("MyFirebaseMessagingService - OnNewToken - ", pushToken);
            // The prior token is copied to PreviousDeviceToken before being overwritten; on the
            // very first token there is nothing to copy.
            if (PreferencesHelper.DeviceToken != null)
            {
                PreferencesHelper.PreviousDeviceToken = PreferencesHelper.DeviceToken;
            }
            PreferencesHelper.DeviceToken = pushToken;
            UpdateDeviceTokenForUserAsync();
        }


        private async Task UpdateDeviceTokenForUserAsync()
        {
            // The flag is set before the update call, recording that a new token has been
            // received.
            PreferencesHelper.IsNewDeviceTokenFound = true;
            await PushNotificationHandler.UpdatePushTokenForUser();
        }

        void SendNotification(IDictionary<string, string> data)
        {
            try
            {
                var intent = new Intent(mContext, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                // Every data entry becomes an extra under the same key, so MainActivity gets the
                // whole payload when the notification is tapped. The fields below are read back
                // from these extras.
                foreach (var key in data.Keys)
                {
                    intent.PutExtra(key, data[key]);
                }
                notificationDataTile = new NotificationModel_V2();
                notificationDataTile.Body = intent.GetStringExtra("body");
                // OneShot with a random request code: each notification gets its own
                // PendingIntent slot, and each intent can fire only once.
                var pendingIntent = PendingIntent.GetActivity(mContext, (new Random()).Next(), intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

                var notification = new global::AndroidX.Core.App.NotificationCompat.Builder(mContext, MainActivity.CHANNEL_MAIN_ID)
                            .SetSmallIcon(Resource.Drawable.notification_icon)
                            .SetContentText(notificationDataTile.Body)
                            .SetAutoCancel(true)
                            .SetShowWhen(false)
                            .SetColor(Resource.Color.colorPrimary)
                            .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                            .SetPriority(2)
                            .SetContentIntent(pendingIntent)
                            .Build();

                var isScheduled = intent.GetStringExtra(AdminSettings.IsScheduledKey);
                if (isScheduled != null)
                {
                    // bool.Parse accepts only true or false, in any letter case. Any other text
                    // throws and ends in the catch, so no notification is shown.
                    var isScheduledBoolean = bool.Parse(isScheduled); 
                    if (isScheduledBoolean) {
                        var scheduledTime = intent.GetStringExtra(AdminSettings.ScheduledTimeKey);
                        if (scheduledTime != null) {
                            // A value without an offset is taken as UTC. If it parses to ten
                            // minutes after UtcNow, it is scheduled; if it is already past, the
                            // notification is shown now.
                            var scheduledDateTime = DateTime.Parse(scheduledTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                            var currentDateTime = DateTime.UtcNow;
                            if (scheduledDateTime > currentDateTime)
                            {
                                var androidNotificationManager = new AndroidNotificationManager();
                                // The scheduled copy gets an empty title and the body only. The
                                // other data keys are not passed on, and the notification built
                                // above is not used.
                                androidNotificationManager.ScheduleNotification("", notificationDataTile.Body, scheduledDateTime);
                                return;
                            }
                        }
                    }
                }
                // Reached when the scheduled flag is missing or false, the time is missing, or the
                // time has already passed.
                PushNotification(mContext, notification);

                // When App.Current is not the app's App instance, the in-app refresh is skipped
                // and only the system notification is shown.
                if (App.Current is App app)
                {
                    var navPage = app.AppNavPage;
                    if (navPage is null)
                        return;
                    // Only the root page of the stack is checked, and the fetch is started without
                    // being awaited.
                    var page = navPage.Navigation.NavigationStack[0];
                    if (page.BindingContext is MenuViewModel model)
                        model.FetchNewNotificationsAsync();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error, is reported to App Center and the message
                // is dropped.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void PushNotification(Android.Content.Context mContext, Android.App.Notification notification)
        {
            var notificationManager = Android.App.NotificationManager.FromContext(mContext);

            // A random ID gives each notification its own slot, so earlier ones stay visible. A
            // repeated random value would replace the earlier notification with that ID.
            notificationManager.Notify((new Random()).Next(), notification);
        }
    }
}
