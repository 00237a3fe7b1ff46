// Stand-in for Mono.Android (Android.App: activities, application, dialogs, notifications, alarms, attributes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnPause() { }

        protected virtual void OnResume() { }

        public bool IsPaused { get; private set; }

        /// <summary>
        /// The user leaves the app (the host's "sleep"); once only until it comes back.
        /// </summary>
        internal void Pause()
        {
            if (!IsPaused)
            {
                IsPaused = true;
                OnPause();
            }
        }

        /// <summary>
        /// The user comes back to the app (the host's "resume") after leaving it.
        /// </summary>
        internal void Resume()
        {
            if (IsPaused)
            {
                IsPaused = false;
                OnResume();
            }
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public virtual void SetTheme(int resid) { }

        public void Finish()
        {
            IsFinishing = true;
            Application.activities.Remove(this);
        }

        public void FinishAffinity()
        {
            foreach (var activity in Application.activities.ToList())
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// Starts the activity. An intent to pick content (GET_CONTENT, also inside a chooser) is
        /// answered by another app: the user gives a file's path on the screen, which comes back
        /// as the result (OK with the file, else Canceled).
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            var target = intent;
            while (target?.Action == Intent.ActionChooser)
            {
                target = target.Extras?.Get(Intent.ExtraIntent) as Intent;
            }
            if (target?.Action == Intent.ActionGetContent)
            {
                PickContent(intent.Extras?.GetString(Intent.ExtraTitle) ?? "Pick a file", requestCode);
                return;
            }
            StartActivity(intent);
        }

        private async void PickContent(string title, int requestCode)
        {
            var ask = Xamarin.Essentials.StandInHost.AskForFile;
            var path = ask == null ? null : await ask(title);
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
            {
                OnActivityResult(requestCode, Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
            }
            else
            {
                OnActivityResult(requestCode, Result.Canceled, null);
            }
        }

        /// <summary>
        /// The app's activity an intent names, or else the one whose [IntentFilter] takes its
        /// action and data scheme; null when none does.
        /// </summary>
        internal static Type Resolve(Intent intent)
        {
            if (intent.Component != null)
            {
                return typeof(Activity).IsAssignableFrom(intent.Component.Class) ? intent.Component.Class : null;
            }
            return AppHost.Types(typeof(Activity)).FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                f.Actions.Contains(intent.Action) && (f.DataScheme ?? "") == (intent.Data?.Scheme ?? "")));
        }

        /// <summary>
        /// Starts the activity an intent names: a running SingleInstance activity gets the intent
        /// through OnNewIntent, otherwise a new one is made and created. Activities with NoHistory
        /// finish once another starts. An intent no activity of the app takes goes to the screen
        /// as opened by another app (printed when no screen listens).
        /// </summary>
        internal static void Launch(Intent intent)
        {
            var type = Resolve(intent);
            if (type == null)
            {
                var open = Xamarin.Essentials.StandInHost.OpenRequest;
                if (open != null)
                    open(intent.ToString());
                else
                    Console.WriteLine("StartActivity: " + intent);
                return;
            }
            foreach (var left in Application.activities.Where(a => a.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true).ToList())
            {
                left.Finish();
            }
            var running = Application.activities.LastOrDefault(a => a.GetType() == type);
            if (running != null && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleInstance)
            {
                running.OnNewIntent(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            Application.activities.Add(activity);
            activity.OnCreate(null);
        }
    }

    /// <summary>
    /// The application context, and the activities that run (the host's view of the app).
    /// </summary>
    public class Application : Context
    {
        internal static readonly List<Activity> activities = new List<Activity>();

        public static Context Context { get; } = new Application();

        /// <summary>
        /// The activities started and not finished, oldest first.
        /// </summary>
        public static IReadOnlyList<Activity> Activities => activities;

        public static Activity CurrentActivity => activities.LastOrDefault();
    }

    /// <summary>
    /// Printed when shown.
    /// </summary>
    public class AlertDialog : Java.Lang.Object
    {
        EventHandler<DialogClickEventArgs> buttonHandler;

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string ButtonText { get; private set; }

        public void SetTitle(string title) => Title = title;

        public void SetMessage(string message) => Message = message;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            ButtonText = text;
            buttonHandler = handler;
        }

        public void Show() => Console.WriteLine("AlertDialog: " + Title + ": " + Message + " [" + ButtonText + "]");

        /// <summary>
        /// The user presses the dialog's button.
        /// </summary>
        public void ClickButton() => buttonHandler?.Invoke(this, new DialogClickEventArgs { Which = -1 });

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            public AlertDialog Create() => new AlertDialog();
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        bool showBadge = true;

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }

        public NotificationImportance Importance { get; }

        public Android.Net.Uri Sound { get; private set; }

        public bool CanShowBadge() => showBadge;

        public void SetShowBadge(bool showBadge) => this.showBadge = showBadge;

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
    }

    /// <summary>
    /// A posted notification: its channel, text and the intent a tap sends.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }

        public string ChannelId { get; internal set; }

        public string ContentText { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }
    }

    /// <summary>
    /// Keeps the channels and the posted notifications (the host shows them), and prints each.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static NotificationManager Instance { get; } = new NotificationManager();

        public static List<NotificationChannel> Channels { get; } = new List<NotificationChannel>();

        public static List<Notification> Posted { get; } = new List<Notification>();

        public static NotificationManager FromContext(Context context) => Instance;

        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            Posted.RemoveAll(n => n.Id == id);
            Posted.Add(notification);
            Console.WriteLine("Notification " + id + " (" + notification.ChannelId + "): " + notification.ContentText);
        }

        public void CancelAll()
        {
            Posted.Clear();
            Console.WriteLine("Notifications cleared");
        }

        /// <summary>
        /// A channel that exists already stays as it is.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            if (GetNotificationChannel(channel.Id) == null)
            {
                Channels.Add(channel);
                Console.WriteLine("Notification channel: " + channel.Id + " (" + channel.Importance + ")");
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId) => Channels.Find(c => c.Id == channelId);

        public bool AreNotificationsEnabled() => true;
    }

    /// <summary>
    /// An intent to start an activity or deliver a broadcast later, on Send().
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        readonly Context context;

        PendingIntent(Context context, int requestCode, Intent intent, bool isBroadcast)
        {
            this.context = context;
            RequestCode = requestCode;
            Intent = intent;
            IsBroadcast = isBroadcast;
        }

        public int RequestCode { get; }

        public Intent Intent { get; }

        public bool IsBroadcast { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, false);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, true);

        /// <summary>
        /// Starts the activity, or hands the intent to a new instance of the receiver it names.
        /// </summary>
        public void Send()
        {
            if (!IsBroadcast)
            {
                context.StartActivity(Intent);
            }
            else if (typeof(BroadcastReceiver).IsAssignableFrom(Intent.Component?.Class))
            {
                ((BroadcastReceiver)Activator.CreateInstance(Intent.Component.Class, true)).OnReceive(context, Intent);
            }
            else
            {
                Console.WriteLine("Broadcast: " + Intent);
            }
        }

        /// <summary>
        /// Android's match: the same kind, request code and intent (extras aside).
        /// </summary>
        public override bool Equals(object obj) => obj is PendingIntent other && other.IsBroadcast == IsBroadcast && other.RequestCode == RequestCode && other.Intent.FilterEquals(Intent);

        public override int GetHashCode() => RequestCode;
    }

    /// <summary>
    /// Keeps the scheduled alarms and, when an alarm's time comes, sends its pending intent on the
    /// main loop that set it.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        internal static AlarmManager Instance { get; } = new AlarmManager();

        public static List<ScheduledAlarm> Scheduled { get; } = new List<ScheduledAlarm>();

        /// <summary>
        /// Replaces an alarm set with the same pending intent.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            var alarm = new ScheduledAlarm { Type = type, TriggerAtMillis = triggerAtMillis, Operation = operation };
            Scheduled.Add(alarm);
            Console.WriteLine("Alarm set for " + DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).ToLocalTime() + ": " + operation.Intent);
            Arm(alarm, Xamarin.Forms.Platform.Android.MainLoop.Instance);
        }

        public void Cancel(PendingIntent operation) => Scheduled.RemoveAll(a => a.Operation.Equals(operation));

        /// <summary>
        /// Waits for the alarm's time (a long wait in steps a timer takes), then sends its pending
        /// intent on the loop, unless it was cancelled or replaced meanwhile.
        /// </summary>
        private static void Arm(ScheduledAlarm alarm, SynchronizationContext loop)
        {
            var wait = Math.Clamp(alarm.TriggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis(), 0, int.MaxValue);
            alarm.timer = new Timer(_ => loop.Post(__ =>
            {
                if (!Scheduled.Contains(alarm))
                    return;
                if (alarm.TriggerAtMillis > Java.Lang.JavaSystem.CurrentTimeMillis())
                {
                    Arm(alarm, loop);
                    return;
                }
                Scheduled.Remove(alarm);
                alarm.Operation.Send();
            }, null), null, wait, Timeout.Infinite);
        }

        public class ScheduledAlarm
        {
            /// <summary>
            /// Held while the alarm is set: an unreferenced timer may be collected before it fires.
            /// </summary>
            internal Timer timer;

            public AlarmType Type { get; internal set; }

            /// <summary>
            /// Milliseconds since 1970-01-01 UTC.
            /// </summary>
            public long TriggerAtMillis { get; internal set; }

            public PendingIntent Operation { get; internal set; }
        }
    }

    public class Service : Context
    {
    }

    public enum Result
    {
        Ok = -1,
        Canceled = 0,
        FirstUser = 1,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000,
        OneShot = 0x40000000,
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
    }

    public enum NotificationImportance
    {
        None = 0,
        High = 4,
    }

    public enum NotificationPriority
    {
        High = 1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }
}
