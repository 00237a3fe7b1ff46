/*
 * Shows a privacy document page, giving the name and URL to its view model, and sends telephone,
 * mail and PDF links from the web view to an external launcher instead.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using RenlaVik.ViewModels;
using Xamarin.Essentials;
using RenlaVik.Helpers;

namespace RenlaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyDisplayPage : BaseContentPage
    {
        public PrivacyDisplayPage(string privacyName, string privacyUrl)
        {
            InitializeComponent();
            
            BindingContext = new PrivacyDisplayViewModel(privacyName,privacyUrl);
        }

        void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            string[] externalMarks = { "tel:", "mailto:", ".pdf" };
            string url = e.Url;
            if (url != null && Array.Exists(externalMarks, mark => url.Contains(mark)))
            {
                _ = ExternalLoadingHelper.LaunchAsync(url);
                // Cancelling keeps the web view from also trying to load the link itself.
                e.Cancel = true;
            }
        }

        private void AlertOnMainThread(string title, string message)
        {
            // The alert is queued on the UI thread, so this returns before the alert appears or is
            // dismissed.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await App.Current.MainPage.DisplayAlert(title, message, "OK");
            });
        }
    }
}
