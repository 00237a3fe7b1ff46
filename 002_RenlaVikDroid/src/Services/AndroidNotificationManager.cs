/*
 * Schedules local notifications as exact wall-clock alarms that broadcast to
 * ScheduledAlarmHandler, carrying the notification serialized as XML in the intent. Each call to
 * ScheduleNotification picks a random six-digit request code and keeps it in _randomNumber. Cancel
 * rebuilds an identical intent with that stored code, so it targets the alarm scheduled by the
 * latest call. InitializePermission publishes this object as Instance and asks for notification
 * permission through MainActivity.
 */
using Android.App;
using Android.Content;
using Android.Icu.Util;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using System;
using System.IO;
using Xamarin.Essentials;
using RenlaVik.Droid;
using static Android.Gms.Common.Apis.Api;
using static Android.Telephony.CarrierConfigManager;
using Android.Media;
using static AndroidX.Core.App.NotificationCompat;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Services;
using RenlaVik.Settings;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.AndroidNotificationManager))]
namespace RenlaVik.Droid.Services
{
    public class AndroidNotificationManager : INotificationManager
    {
        /// <summary>
        /// Unix epoch in UTC, subtracted from a time to get the epoch milliseconds that
        /// AlarmManager and CurrentTimeMillis use.
        /// </summary>
        private readonly DateTime _jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Holds only the request code from the latest ScheduleNotification call, because each call
        /// overwrites it.
        /// </summary>
        internal string _randomNumber;
        private Action<bool> _completionHandler;

        private int _notificationIconId { get; set; }

        /// <summary>
        /// The accessors are empty, so added handlers are not stored and this class never raises
        /// the event.
        /// </summary>
        event EventHandler INotificationManager.NotificationReceived
        {
            add
            {
            }

            remove
            {
            }
        }

        public static AndroidNotificationManager Instance { get; private set; }

        /// <summary>
        /// Returns 0 when the time has already passed and 1 otherwise; exceptions are sent to App
        /// Center Crashes instead of being thrown to the caller.
        /// </summary>
        public int ScheduleNotification(string title, string body, DateTime notifyTime)
        {
            try
            {
                long notifyTimeInMilliseconds;
                // The time is converted to UTC first, so a local time and its UTC equivalent give
                // the same value; for example, 1970-01-01 00:00:01 UTC gives 1000 ms.
                TimeSpan elapsedTime = notifyTime.ToUniversalTime() - _jan1st1970;

                notifyTimeInMilliseconds = (long)elapsedTime.TotalMilliseconds;

                // If notification time is before now, ignore it
                if (notifyTimeInMilliseconds < Java.Lang.JavaSystem.CurrentTimeMillis())
                    return 0;

                var intent = CreateIntent();
                var localNotificationObj = new RenlaVik.Models.LocalNotification();

                localNotificationObj.Title = title;
                localNotificationObj.Message = body;
                localNotificationObj.NotifyTime = notifyTime;

                string localNotificationSerialized = SerializeNotification(localNotificationObj);

                intent.PutExtra(ScheduledAlarmHandler.LocalNotificationKey, localNotificationSerialized);

                var idNumberSequence = new Random();
                // Next excludes its upper bound, so codes run from 100000 to 999998 and always
                // have six digits; the string is parsed back to an int for use as the request
                // code.
                _randomNumber = idNumberSequence.Next(100000, 999999).ToString("D6");

                // Pending intents with the same component and action are told apart by request
                // code, so a new code leaves earlier alarms in place.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context,
                                                                         Convert.ToInt32(_randomNumber),
                                                                         intent,
                    PendingIntentFlags.Immutable 
                    );

                AlarmManager alarmManager = GetAlarmManager();

                // RtcWakeup reads the trigger as wall-clock epoch time and wakes the device when
                // it fires.
                alarmManager.Set(AlarmType.RtcWakeup, notifyTimeInMilliseconds, pendingIntent);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return 1;
        }

        public void Cancel()
        {
            Intent intent = CreateIntent();

            // To match the scheduled alarm, the intent's component and action and the request code
            // must all equal those used when it was scheduled.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context,
                                                                     Convert.ToInt32(_randomNumber),
                                                                     intent,
                PendingIntentFlags.Immutable
                );

            AlarmManager alarmManager = GetAlarmManager();

            alarmManager.Cancel(pendingIntent);
            var notificationManager = NotificationManagerCompat.From(Android.App.Application.Context);
            // Removes every notification this app is currently showing, not only the one tied to
            // this alarm.
            notificationManager.CancelAll();
        }

        public static Intent GetLauncherActivity()
        {
            var packageName = Android.App.Application.Context.PackageName;
            // GetLaunchIntentForPackage returns null when the package has no launcher activity.
            return Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(packageName);
        }

        public void UpdateNotificationBadgeCount(int count)
        {
        }

        private Intent CreateIntent()
        {
            return new Intent(Android.App.Application.Context, typeof(ScheduledAlarmHandler))
                .SetAction("LocalNotifierIntent");
        }

        private AlarmManager GetAlarmManager()
        {
            var alarmManager = Android.App.Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
            return alarmManager;
        }

        private string SerializeNotification(RenlaVik.Models.LocalNotification notification)
        {
            // The serializer is built from the object's runtime type, so a subclass of
            // LocalNotification is written with its own members.
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(notification.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, notification);
                return textWriter.ToString();
            }
        }

        void INotificationManager.Initialize()
        {
        }

        void INotificationManager.ReceiveNotification(string title, string message)
        {
        }

        public void ClearNotifications()
        {
            // The work runs later on the main thread, outside any caller's try block, so errors
            // are caught and logged inside the lambda.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var notificationManager = NotificationManagerCompat.From(global::Android.App.Application.Context);
                    notificationManager.CancelAll();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });
        }

        public void InitializePermission(Action<bool> completionHandler)
        {
            _completionHandler = completionHandler;
            // Instance stays null until this method runs.
            Instance = this;

            // On major OS version 13 or later, the permission request's result is passed on; on
            // earlier versions, true is reported at once without asking.
            if (DeviceInfo.Version.Major >= 13)
                MainActivity.Instance.RequestNotificationsPermission(result => {
                    completionHandler.Invoke(result);
                });
            else
                completionHandler.Invoke(true);
        }

    }
}
