// Stand-in for Mono.Android (Android.Content, Android.Content.PM, Android.Content.Res).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// The app's context on this machine: its package, its files folder and its system services.
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";

        public string PackageName => "com.obravoapps.workmatters";

        public PackageManager PackageManager { get; } = new PackageManager();

        public Resources Resources { get; } = new Resources();

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return NotificationManager.Instance;
                case AlarmService:
                    return AlarmManager.Instance;
                default:
                    // Only the notification and alarm services exist here; others, such as the
                    // input method service, give null, unlike Android.
                    return null;
            }
        }

        /// <summary>
        /// A folder under the app's data folder: RENLAVIK_DATA_DIR, else LocalApplicationData/RenlaVik.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            string dataDir = Environment.GetEnvironmentVariable("RENLAVIK_DATA_DIR");
            if (string.IsNullOrEmpty(dataDir))
            {
                dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenlaVik");
            }
            string path = Path.Combine(dataDir, "external-files", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// An intent nothing takes never throws ActivityNotFoundException here, unlike Android;
        /// Launch hands it to the screen or prints it.
        /// </summary>
        public void StartActivity(Intent intent) => Activity.Launch(intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    /// <summary>
    /// Keeps its action, flags, data, type, component, categories and extras.
    /// </summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";

        readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, System.Type type)
        {
            Component = new ComponentName(packageContext.PackageName, type);
        }

        public string Action { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        public string Type { get; private set; }

        public ComponentName Component { get; private set; }

        public ICollection<string> Categories => categories;

        /// <summary>
        /// Null until an extra is put, as on Android.
        /// </summary>
        public Bundle Extras { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            (Extras ??= new Bundle()).PutParcelable(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable[] value)
        {
            (Extras ??= new Bundle()).PutParcelableArray(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras?.GetString(name);

        /// <summary>
        /// Setting the data clears the type, as on Android.
        /// </summary>
        public Intent SetData(Android.Net.Uri data) => SetDataAndType(data, null);

        /// <summary>
        /// Setting the type clears the data, as on Android.
        /// </summary>
        public Intent SetType(string type) => SetDataAndType(null, type);

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            Component = new ComponentName(packageName, className);
            return this;
        }

        public Intent AddCategory(string category)
        {
            // Unlike Android, where categories are a set, a repeated category is kept here, and
            // FilterEquals compares categories in order.
            categories.Add(category);
            return this;
        }

        /// <summary>
        /// The app's activity that would handle this intent, or null when none of its activities does.
        /// </summary>
        public ComponentName ResolveActivity(PackageManager pm)
        {
            var type = Activity.Resolve(this);
            return type == null ? null : new ComponentName(Application.Context.PackageName, type);
        }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>
        /// Android's intent equality: action, data, type, component and categories; not the extras.
        /// </summary>
        internal bool FilterEquals(Intent other) =>
            Action == other.Action && DataString == other.DataString && Type == other.Type
            && Component?.ClassName == other.Component?.ClassName && categories.SequenceEqual(other.categories);

        public override string ToString() =>
            "Intent { act=" + Action + " dat=" + DataString + " typ=" + Type + " cmp=" + Component?.ClassName
            + " flg=" + Flags + " extras=" + string.Join(",", Extras?.KeySet() ?? new string[0]) + " }";
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NoAnimation = 0x10000,
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        internal ComponentName(string packageName, System.Type type) : this(packageName, type.FullName)
        {
            Class = type;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        /// <summary>
        /// The app's class it names, when it names one.
        /// </summary>
        internal System.Type Class { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
        public bool Exported { get; set; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public int Which { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        /// <summary>
        /// This app's launcher activity; no other app is installed here.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != Application.Context.PackageName)
            {
                return null;
            }
            var launcher = Runtime.AppHost.Types(typeof(Activity)).FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return launcher == null ? null : new Intent(Application.Context, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
        }
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; } = new Configuration();
    }

    /// <summary>
    /// The device is in day (not night) mode.
    /// </summary>
    public class Configuration : Java.Lang.Object
    {
        public UiMode UiMode { get; set; } = UiMode.NightNo;
    }

    [Flags]
    public enum UiMode
    {
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30,
    }
}
