// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, Forms.Init): the
// platform services a headless Xamarin.Forms 5 needs, on the main loop; pages show on the text
// screen (StandInScreen) instead of native views.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static Context context;

        /// <summary>
        /// The context given to Init.
        /// </summary>
        [Obsolete("Use a local context.")]
        public static Context Context => context;

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Installs the platform services, the device's system resources and the screen.
        /// Called on the main loop.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            context = activity;
            Device.PlatformServices = new StandInPlatformServices();
            Device.Info = new StandInDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, StandInSystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            StandInScreen.Start();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms
{
    /// <summary>
    /// Names the renderer of a view type (Forms.Init registers them).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Makes the application current and starts it; the screen shows its pages from here on.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.Current = application;
            application.SendStart();
        }

        protected override void OnPause() => application?.SendSleep();

        protected override void OnResume() => application?.SendResume();
    }

    /// <summary>
    /// Xamarin.Forms' view of this device: its main loop, timers, sizes and the apps that open links.
    /// </summary>
    class StandInPlatformServices : IPlatformServices
    {
        readonly HashSet<Timer> timers = new HashSet<Timer>();

        public bool IsInvokeRequired => MainLoop.Instance != null && !MainLoop.Instance.IsLoopThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Always queued, as Android's handler does, on the loop Xamarin.Essentials' MainThread uses.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            var context = Xamarin.Essentials.StandInHost.MainContext ?? MainLoop.Instance;
            if (context == null)
            {
                action();
                return;
            }
            context.Post(_ => action(), null);
        }

        public Ticker CreateTicker() => new LoopTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// Android's sizes in device-independent units.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the stand-in device.");

        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri.ToString());

        /// <summary>
        /// Calls back on the main loop after each interval until the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    lock (timers)
                    {
                        timers.Remove(timer);
                    }
                    timer.Dispose();
                }
            }));
            lock (timers)
            {
                // Held here until it stops: an unreferenced timer may be collected before it fires.
                timers.Add(timer);
            }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => MainLoop.Instance?.Quit();

        /// <summary>
        /// Nothing is drawn, so views take no room.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        /// <summary>
        /// Animation frames, about 60 a second, on the main loop.
        /// </summary>
        class LoopTicker : Ticker
        {
            readonly StandInPlatformServices services;
            Timer timer;

            public LoopTicker(StandInPlatformServices services)
            {
                this.services = services;
            }

            protected override void EnableTimer() => timer = new Timer(_ => services.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>
    /// A phone screen of 1080x1920 pixels at 420 dpi.
    /// </summary>
    class StandInDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>
    /// The device's own styles and resources: none beyond Xamarin.Forms' defaults.
    /// </summary>
    class StandInSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// The renderer of a web view the app exports one for ([ExportRenderer]): it holds the native
    /// web view (Control), whose chrome client answers the page's file inputs. The page itself
    /// is the screen's part.
    /// </summary>
    public class WebViewRenderer : IVisualElementRenderer
    {
        public WebViewRenderer(Context context)
        {
        }

        public WebView Element { get; private set; }

        public global::Android.Webkit.WebView Control { get; } = new global::Android.Webkit.WebView();

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => Control;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (WebView)element;
            OnElementChanged(new ElementChangedEventArgs<WebView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
        }
    }

    public static class VisualElementExtensions
    {
        /// <summary>
        /// A renderer whose view has the element's laid-out size (at least 1x1).
        /// </summary>
        public static IVisualElementRenderer GetRenderer(this VisualElement self) => new VisualElementRenderer(self);

        class VisualElementRenderer : IVisualElementRenderer
        {
            public VisualElementRenderer(VisualElement element)
            {
                Element = element;
                View = new global::Android.Views.View { Width = Math.Max(1, (int)element.Width), Height = Math.Max(1, (int)element.Height) };
            }

            public VisualElement Element { get; }

            public global::Android.Views.View View { get; }
        }
    }
}
