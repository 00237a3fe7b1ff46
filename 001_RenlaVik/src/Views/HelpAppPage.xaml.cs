/*
 * Shows a help page backed by a new HelpAppViewModel, and intercepts links in its web view so that
 * phone, mail and PDF links go to an external launcher instead of loading inside the page.
 */
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpAppPage : BaseContentPage
    {
        public HelpAppPage()
        {
            InitializeComponent();
            BindingContext = new HelpAppViewModel();
        }

        private void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            var url = e.Url;
            // The tests match these texts anywhere in the address, not only as its scheme or
            // ending.
            if (url != null && (url.Contains("tel:") || url.Contains("mailto:") || url.Contains(".pdf")))
            {
                ExternalLoadingHelper.LaunchAsync(url);
                // Cancelling stops the web view from navigating to a link already handed off.
                e.Cancel = true;
            }
        }

        private void AlertOnMainThread(string title, string message)
        {
            // The alert is queued on the main thread so callers on any thread can use it.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
            });
        }
    }
}
