using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// View model for one notification: its subject, time and HTML body. An unread notification is
    /// marked read on the server when it is opened, then on the device.
    /// </summary>
    public class NotificationDetailViewModel : BaseViewModel
    {
        #region --Interface Properties--

        private HtmlWebViewSource _htmlSource;
        public HtmlWebViewSource HTMLSource
        {
            get => _htmlSource;
            set
            {
                _htmlSource = value;
                NotifyPropertyChanged("HTMLSource");
            }
        }

        private string _notificationTitle;
        public string NotificationTitle
        {
            get => _notificationTitle;
            set
            {
                _notificationTitle = value;
                NotifyPropertyChanged("NotificationTitle");
            }
        }

        private string _notificationTime;
        public string NotificationTime
        {
            get => _notificationTime;
            set
            {
                _notificationTime = value;
                NotifyPropertyChanged("NotificationTime");
            }
        }

        private bool _isPageBusy;
        public bool IsPageBusy
        {
            get => _isPageBusy;
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        private bool _isAddToWalletVisible;
        /// <summary>
        /// The wallet button: only where the wallet exists (iOS), for a screening result that
        /// lets the user go to work.
        /// </summary>
        public bool IsAddToWalletVisible
        {
            get => _isAddToWalletVisible;
            set
            {
                _isAddToWalletVisible = value;
                NotifyPropertyChanged("IsAddToWalletVisible");
            }
        }

        private bool _addWalletIsVisible;
        public bool AddWalletIsVisible
        {
            get => _addWalletIsVisible;
            set
            {
                _addWalletIsVisible = value;
                NotifyPropertyChanged("AddWalletIsVisible");
            }
        }

        private int _shouldReloadWalletView;
        public int ShouldReloadWalletView
        {
            get => _shouldReloadWalletView;
            set
            {
                _shouldReloadWalletView = value;
                NotifyPropertyChanged("ShouldReloadWalletView");
            }
        }

        public double NotificationTimeFont { get { return 12; } }
        public double NotificationMsgTitleFont { get { return 16; } }

        public ICommand AddToWalletCommand { get; private set; }
        public ICommand OnDeleteNotificationCommand { get; private set; }

        #endregion

        readonly NotificationModel_V2 _notification;

        #region --Constructor--

        public NotificationDetailViewModel(NotificationModel_V2 notification)
        {
            _notification = notification;
            NotificationTitle = notification.Subject;
            // The time uses the invariant culture, so the AM/PM designator stays the same in every
            // device language, e.g. "03:05 PM".
            NotificationTime = UtilityHelper.DateTimeToStringFormatConvert(notification.SendDateTime) + " " + notification.SendDateTime.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
            HTMLSource = new HtmlWebViewSource { Html = notification.Body };
            IsAddToWalletVisible = Device.RuntimePlatform == Device.iOS && !string.IsNullOrEmpty(notification.SurveyType) && notification.SurveyResponseValue;
            AddToWalletCommand = new Command(ExecuteAddToWalletCommand);
            OnDeleteNotificationCommand = new Command(ExecuteDeleteNotificationCommand);
            if (!notification.IsRead)
            {
                // Not awaited: the page shows while the server is told.
                MarkAsReadAsync();
            }
        }

        #endregion

        #region --Methods--

        /// <summary>
        /// Tells the server the notification is read; once it agrees, the device's copy is marked
        /// too and the unread marks follow.
        /// </summary>
        private async Task MarkAsReadAsync()
        {
            try
            {
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var readParams = new ReadStatuUpdateParams
                    {
                        UserId = AdminSettings.User.UserId,
                        EmailLogId = _notification.EmailLogId
                    };
                    var readStatus = await new APIConnector().UpdateNotificationReadStatusAsync(readParams);
                    // The device's copy is marked read only after the server confirms. With no
                    // connection or a failed call, the notification stays unread and is sent again
                    // on the next opening.
                    if (readStatus != null && readStatus.IsRead)
                    {
                        _notification.IsRead = true;
                        await App.Database.UpdateNotificationReadStatusAsync(_notification.EmailLogId);
                        // The badge takes the unread count from the server's reply, not from the
                        // local rows.
                        PreferencesHelper.IsNotiBadgeVisible = readStatus.UnreadCount > 0;
                        DependencyService.Get<INotificationManager>()?.UpdateNotificationBadgeCount(readStatus.UnreadCount);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the notification a link in the body names by its id; the menu asks the server for
        /// new ones when the device does not hold it yet.
        /// </summary>
        public async Task OpenNotificationDetail(string emailLogId)
        {
            try
            {
                NotificationModel_V2 notification = null;
                // An id that is not a number finds nothing and ends in the no-data alert.
                if (int.TryParse(emailLogId, out var id))
                {
                    notification = await App.Database.GetNotificationAsync(id);
                    // The server is asked only when the menu is the root page, and the database is
                    // then looked up one more time.
                    if (notification == null && ((App)Application.Current).AppNavPage?.RootPage?.BindingContext is MenuViewModel menuViewModel)
                    {
                        await menuViewModel.FetchNewNotificationsAsync();
                        notification = await App.Database.GetNotificationAsync(id);
                    }
                }
                if (notification != null)
                {
                    await PushPageAsync(new NotificationDetailPage(notification));
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.No_data_found, "OK");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void ExecuteAddToWalletCommand()
        {
            // The counter changes on every tap, so the wallet view is told to reload even when it
            // is already visible.
            ShouldReloadWalletView++;
            AddWalletIsVisible = true;
        }

        /// <summary>
        /// After the user confirms, the notification leaves the device and the page closes.
        /// </summary>
        private async void ExecuteDeleteNotificationCommand()
        {
            try
            {
                // This returns true only for the Delete button.
                if (await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Are_you_sure_you_want_to_permanently_delete_the_Item, AppResources.Delete, AppResources.cancel))
                {
                    // The page closes only after the delete succeeds. A failure is logged, and the
                    // page stays open.
                    await App.Database.DeleteNotificationAsync(_notification.EmailLogId);
                    await PopPageAsync();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion
    }
}
