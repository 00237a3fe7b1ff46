using System;
using RenlaVik.ViewModels;
using RenlaVik.Resx;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace RenlaVik.Views
{
    public partial class AboutPage : BaseContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            BindingContext = new AboutViewModel();
        }

        /// <summary>
        /// Handles WebView navigation: only tel: and mailto: links are handed to the device's phone
        /// or mail app; other URLs load normally.
        /// </summary>
        private async void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            var link = e.Url;
            if (link != null && (e.Url.Contains("tel:") || e.Url.Contains("mailto:")))
            {
                // Cancel before the first await, while the WebView still reads it, and even when
                // the launch fails, so the WebView never tries to load a tel: or mailto: link itself.
                e.Cancel = true;
                if (await Launcher.CanOpenAsync(link))
                {
                    await Launcher.OpenAsync(link);
                }
                else
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Unable_to_open_the_URL);
                }
            }
        }

        /// <summary>
        /// Shows the alert on the main thread.
        /// </summary>
        private void AlertOnMainThread(string title, string message)
        {
            // Async handler may resume off the UI thread; alerts must run on main.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await App.Current.MainPage.DisplayAlert(title, message, "OK");
            });
        }

    }
}
