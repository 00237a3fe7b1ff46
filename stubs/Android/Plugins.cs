// Stand-in for Plugin.CurrentActivity and ZXing.Net.Mobile.Forms (Android platform init).
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Activity activity, Bundle bundle);
    }

    /// <summary>
    /// After Init, follows the activity that runs on top.
    /// </summary>
    public class CurrentActivityImplementation : ICurrentActivity
    {
        Activity activity;

        public Activity Activity
        {
            get => activity == null ? null : Application.CurrentActivity ?? activity;
            set => activity = value;
        }

        public Context AppContext => Application.Context;

        public void Init(Activity activity, Bundle bundle) => this.activity = activity;
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
