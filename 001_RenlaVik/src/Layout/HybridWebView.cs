using RenlaVik.ViewModels;
using Xamarin.Forms;

namespace RenlaVik.Layout
{
    /// <summary>
    /// The web view of a survey tile. It loads the address set in Uri; any other address the page
    /// asks for (a link, a data:image or data:print payload, an Inference: request) is handed to
    /// the page's SubMenuViewModel instead of loading here, and a finished load is reported to it.
    /// </summary>
    public class HybridWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(HybridWebView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((HybridWebView)bindable).Source = (string)newValue);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public HybridWebView()
        {
            Navigating += OnNavigating;
            Navigated += OnNavigated;
        }

        void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url != Uri && BindingContext is SubMenuViewModel viewModel)
            {
                e.Cancel = true;
                viewModel.HandleCustomUrl(e.Url);
            }
        }

        void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (BindingContext is SubMenuViewModel viewModel)
            {
                viewModel.SetWebViewOnPageLoadFinished(e.Url);
            }
        }
    }
}
