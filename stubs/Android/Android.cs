// Stand-in for Mono.Android (Android, .OS, .Runtime, .Util, .Views, .Graphics, .Media, .Net, .Provider, .Webkit, .Widget).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// A key/value bag of strings and parcelables.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => values.Keys;

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        public string GetString(string key) => Get(key) as string;

        public void PutString(string key, string value) => values[key] = value;

        public void PutParcelable(string key, IParcelable value) => values[key] = value;

        public void PutParcelableArray(string key, IParcelable[] value) => values[key] = value;
    }

    public interface IParcelable
    {
    }

    public enum BuildVersionCodes
    {
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    /// <summary>
    /// An official (release-keys) build of a recent Android.
    /// </summary>
    public class Build
    {
        public static string Tags => "release-keys";

        public class VERSION
        {
            /// <summary>
            /// Fixed at 34 here, unlike Android, so code branching on older versions only ever
            /// takes the newer path.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name, string signature, string connector) { }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing here, unlike Xamarin.Android, where it updates resource id fields at
        /// runtime.
        /// </summary>
        public static void UpdateIdValues() { }
    }

    /// <summary>
    /// A Java array handed where a Java.Lang.Object is expected.
    /// </summary>
    public class JavaArray<T> : Java.Lang.Object
    {
        public JavaArray(T[] items)
        {
            Items = items;
        }

        public T[] Items { get; }
    }

    /// <summary>
    /// What the device does for the app: runs posted work and knows the app's classes.
    /// </summary>
    static class AppHost
    {
        /// <summary>
        /// Runs an action on the caller's main loop when it has one, else at once.
        /// </summary>
        internal static void Post(Action action)
        {
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// The app's classes of a kind (what Android reads from its manifest).
        /// </summary>
        internal static IEnumerable<Type> Types(Type baseType)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types.Where(t => !t.IsAbstract && baseType.IsAssignableFrom(t)))
                {
                    yield return type;
                }
            }
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.WriteLine("D/" + tag + ": " + msg);
            // Returns 0 here; Android returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Views
{
    public enum WindowFeatures
    {
        ActionBar = 8,
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Always true here; Android throws when a feature is requested after content is added.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;

        public void SetStatusBarColor(Android.Graphics.Color color) { }
    }

    public class View : Java.Lang.Object
    {
        public int Width { get; internal set; }

        public int Height { get; internal set; }

        public void Draw(Android.Graphics.Canvas canvas) { }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public int ToArgb() => argb;

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha & 0xFF) << 24 | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF));

        public static implicit operator int(Color color) => color.argb;
    }

    /// <summary>
    /// A blank image of the given size.
    /// </summary>
    public class Bitmap : Java.Lang.Object
    {
        static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGP4DwQACfsD/fteaysAAAAASUVORK5CYII=");

        public int Width { get; private set; }

        public int Height { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            return new Bitmap { Width = width, Height = height };
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Writes the same fixed image whatever the size, format or quality, unlike Android,
            // which encodes the bitmap's own pixels.
            stream.Write(BlankPng, 0, BlankPng.Length);
            return true;
        }

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static CompressFormat Png { get; } = new CompressFormat();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
    }

    public enum AudioUsageKind
    {
        Notification = 5,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioUsageKind Usage { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AudioAttributes attributes = new AudioAttributes();

            public Builder SetUsage(AudioUsageKind usage)
            {
                attributes.Usage = usage;
                return this;
            }

            public AudioAttributes Build() => attributes;
        }
    }

    /// <summary>
    /// Reads the length of a WAV file from its header; other files have no known length (0).
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string path;

        public int Duration { get; private set; }

        public void SetDataSource(string path) => this.path = path;

        public void Release() => path = null;

        public void Prepare()
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                Duration = 0;
                if (reader.BaseStream.Length < 12 || new string(reader.ReadChars(4)) != "RIFF")
                {
                    return;
                }
                reader.ReadInt32();
                if (new string(reader.ReadChars(4)) != "WAVE")
                {
                    return;
                }
                long byteRate = 0;
                while (reader.BaseStream.Length - reader.BaseStream.Position >= 8)
                {
                    string id = new string(reader.ReadChars(4));
                    long size = reader.ReadUInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        reader.ReadInt64();
                        byteRate = reader.ReadUInt32();
                    }
                    else if (id == "data" && byteRate > 0)
                    {
                        size = Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
                        Duration = (int)(size * 1000 / byteRate);
                        return;
                    }
                    reader.BaseStream.Position = next;
                }
            }
        }
    }
}

namespace Android.Net
{
    /// <summary>
    /// A URI kept as its string.
    /// </summary>
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string value;

        Uri(string value)
        {
            this.value = value;
        }

        public string Scheme => value.Contains(':') ? value.Substring(0, value.IndexOf(':')) : null;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));

        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public override string ToString() => value;
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";
    }

    public sealed class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebView : Android.Views.View
    {
        /// <summary>
        /// The client that answers the page's requests (such as a file input); null until set.
        /// </summary>
        public WebChromeClient WebChromeClient { get; private set; }

        public virtual void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public abstract class FileChooserParams : Java.Lang.Object
        {
            /// <summary>
            /// The picked file of an OK result, else null.
            /// </summary>
            public static Android.Net.Uri[] ParseResult(int resultCode, Android.Content.Intent data) =>
                resultCode == (int)Android.App.Result.Ok && data?.Data != null ? new[] { data.Data } : null;
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["pdf"] = "application/pdf", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png",
            ["gif"] = "image/gif", ["txt"] = "text/plain", ["htm"] = "text/html", ["html"] = "text/html",
            ["wav"] = "audio/x-wav", ["mp3"] = "audio/mpeg", ["mp4"] = "video/mp4", ["json"] = "application/json",
            ["xml"] = "text/xml", ["zip"] = "application/zip", ["pkpass"] = "application/vnd.apple.pkpass",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public static string GetFileExtensionFromUrl(string url)
        {
            string name = (url ?? "").Split('#')[0].Split('?')[0];
            name = name.Substring(name.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            return dot < 0 ? "" : name.Substring(dot + 1);
        }

        /// <summary>
        /// Only these extensions map here; Android knows many more, so other types give null only
        /// in this stub.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) => extension != null && Types.TryGetValue(extension, out var type) ? type : null;
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Console.WriteLine("Toast: " + text);
    }
}

namespace Android.Icu.Util
{
    public class ULocale : Java.Lang.Object
    {
    }
}

namespace Android.Telephony
{
    public class CarrierConfigManager : Java.Lang.Object
    {
    }
}
