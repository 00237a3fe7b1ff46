/*
 * Shows one notification's details. The constructor builds a NotificationDetailViewModel from the
 * given model and hands it this page's navigation, the page itself and an optional list-reload
 * command. Button handlers pass wallet actions to that view model. A web view navigation handler
 * catches links to another notification, cancels them and opens that notification through the view
 * model.
 */
using System;
using System.Windows.Input;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailPage : BaseContentPage
    {
        public NotificationDetailPage(NotificationModel notificationModel, bool shouldPop = false, ICommand reloadNotificationListCommand = null)
        {
            InitializeComponent();
            actIndicator.Color = Color.Gray;
            notificationDetailPage.On<iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            // Every handler below casts BindingContext back to NotificationDetailViewModel, so it
            // must remain that type.
            BindingContext = new NotificationDetailViewModel(notificationModel);
            ((NotificationDetailViewModel)BindingContext).Navigation = Navigation;
            ((NotificationDetailViewModel)BindingContext).NotificationDetailView = this;
            ((NotificationDetailViewModel)BindingContext).ReloadNotificationListCommand = reloadNotificationListCommand;

            activityStack.BindingContext = BindingContext;
            activityContent.BindingContext = BindingContext;
            addWallet.BindingContext = BindingContext;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Re-applied on every context change so the wallet view follows any later replacement
            // of the view model.
            addWallet.BindingContext = BindingContext;
        }

        public void OnAddToWallet(object sender, EventArgs args)
        {
            ((NotificationDetailViewModel)this.BindingContext).OnAddToWallet();
        }

        public void OnAppleWalletButtonPressed(object sender, EventArgs e)
        {
            ((NotificationDetailViewModel)this.BindingContext).OnAppleWalletButtonPressed();
        }

        private async void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if(e.Url.Contains("notificationDetail://int.portal.example/"))
            {
                e.Cancel = true;
                var strendUuid = e.Url + "&";
                // Appending "&" ensures an end marker. For example, "...?abc" becomes "...?abc&",
                // and the text between "?" and the first "&" gives "abc".
                var valueUuid = strendUuid.Substring(strendUuid.IndexOf("?") + 1, strendUuid.IndexOf("&") - strendUuid.IndexOf("?") - 1);

                await ((NotificationDetailViewModel)this.BindingContext).OpenNotificationDetail(valueUuid);
            }
        }
    }
}
