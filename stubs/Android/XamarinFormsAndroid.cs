// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, Forms.Init).
using System;
using Android.Content;
using Android.OS;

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

        public static void Init(Context activity, Bundle bundle)
        {
            context = activity;
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application) => Application.Current = application;
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }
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
