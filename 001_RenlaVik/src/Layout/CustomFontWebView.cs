using Xamarin.Forms;

namespace RenlaVik.Layout
{
    /// <summary>
    /// The web view for HTML written with the app's fonts; the HTML carries its own styles, so
    /// with no platform renderer it is a plain WebView.
    /// </summary>
    public class CustomFontWebView : WebView
    {
    }
}
