/*
 * Broadcast receiver that shows a local notification when a scheduled alarm fires. The intent
 * carries a LocalNotification serialized as XML under LocalNotificationKey. The receiver
 * deserializes it and shows its message on the local channel. Tapping the notification opens
 * MainActivity.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Widget;
using AndroidX.Core.App;
using System;
using System.Net.NetworkInformation;
using RenlaVik.Models;
using Android.Runtime;
using RenlaVik.Droid;
using System.Xml.Serialization;
using System.IO;

namespace RenlaVik.Droid.Services
{
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver", Exported = false)]
    public class ScheduledAlarmHandler : BroadcastReceiver
    {
        public const string LocalNotificationKey = "LocalNotification";
        public override void OnReceive(Context context, Intent intent)
        {
           
            var serializedNotification = intent.GetStringExtra(LocalNotificationKey);

            var notification = DeserializeNotification(serializedNotification);

            // One random number serves as both the PendingIntent request code and the notification
            // ID, so each alarm gets its own notification and tap intent.
            var notificationId = (new Random()).Next();
            // The tap intent carries no extras, so MainActivity is only brought forward, without
            // the notification's data.
            var resultIntent = new Intent(context, typeof(MainActivity));
            resultIntent.AddFlags(ActivityFlags.ClearTop);
            var resultPendingIntent = PendingIntent.GetActivity(context, notificationId, resultIntent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            var resultNotificationBuilder = new NotificationCompat.Builder(global::Android.App.Application.Context, MainActivity.CHANNEL_LOCAL_ID)
            .SetContentText(notification.Message)
            .SetSmallIcon(Resource.Drawable.notification_icon)
            .SetContentIntent(resultPendingIntent)
            .SetAutoCancel(true)
            .SetPriority((int)NotificationPriority.High)
            .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));

            var resultNotificationManager = NotificationManagerCompat.From(global::Android.App.Application.Context);
            resultNotificationManager.Notify(notificationId, resultNotificationBuilder.Build());
        }


        private LocalNotification DeserializeNotification(string notificationString)
        {
            // The XML must match the LocalNotification layout that XmlSerializer expects. A
            // missing extra gives a null string, which StringReader rejects with an exception that
            // nothing here catches.
            XmlSerializer serializer = new XmlSerializer(typeof(LocalNotification));
            using (StringReader reader = new StringReader(notificationString))
            {
                var localNotification = (LocalNotification)serializer.Deserialize(reader);
                return localNotification;
            }
        }

    }
}
