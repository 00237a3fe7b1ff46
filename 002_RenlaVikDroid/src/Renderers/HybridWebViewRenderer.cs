using Android.Content;
using RenlaVik.Droid.Renderers;
using RenlaVik.Layout;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace RenlaVik.Droid.Renderers
{
    /// <summary>
    /// The survey's web view: a file input in its page opens FileChooserWebChromeClient's chooser.
    /// </summary>
    public class HybridWebViewRenderer : WebViewRenderer
    {
        public HybridWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                FileChooserWebChromeClient chromeClient = null;
                // Older web views ask through openFileChooser, which gets the same chooser.
                chromeClient = new FileChooserWebChromeClient((filePathCallback, acceptType, capture) => chromeClient.OnShowFileChooser(Control, filePathCallback, null), MainActivity.Instance);
                Control.SetWebChromeClient(chromeClient);
            }
        }
    }
}
