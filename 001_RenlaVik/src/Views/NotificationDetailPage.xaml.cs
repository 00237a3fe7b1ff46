/*
 * Shows one notification through a view model built from the given model, and filters the web
 * view's navigation: notification links open through the view model, and phone, mail and PDF links
 * are handed to an external launcher.
 */
using System;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    public partial class NotificationDetailPage : BaseContentPage
    {
        public NotificationDetailPage(NotificationModel_V2 notification)
        {
            InitializeComponent();

            BindingContext = new NotificationDetailViewModel(notification);
        }

        private async void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            string url = e.Url;

            // A link to another notification ("notificationDetail://<host>/?<id>") opens it here.
            if (url != null && url.StartsWith("notificationDetail://", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                // Everything after the first '?' becomes the id; with no '?', IndexOf gives -1, so
                // the whole URL is passed.
                await ((NotificationDetailViewModel)BindingContext).OpenNotificationDetail(url.Substring(url.IndexOf('?') + 1));
                return;
            }

            // Contains matches anywhere in the URL, so a query holding ".pdf" also goes external.
            if (url != null && (url.Contains("tel:") || url.Contains("mailto:") || url.Contains(".pdf")))
            {
                ExternalLoadingHelper.LaunchAsync(url);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Queues the alert on the main thread and returns without waiting for it to close.
        /// </summary>
        void AlertOnMainThread(string title, string message)
        {
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
            });
        }
    }
}
