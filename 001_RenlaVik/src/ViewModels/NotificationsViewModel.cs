using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Settings;
using RenlaVik.Views;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// View model for the notification list: new notifications come from the server into the
    /// local database, and the list shows the database's rows a page at a time, newest first.
    /// </summary>
    public class NotificationsViewModel : BaseViewModel
    {
        #region --Interface Properties--

        private ObservableRangeCollection<NotificationModel_V2> _notificationList = new ObservableRangeCollection<NotificationModel_V2>();
        public ObservableRangeCollection<NotificationModel_V2> NotificationList
        {
            get => _notificationList;
            set
            {
                _notificationList = value;
                NotifyPropertyChanged("NotificationList");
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

        private bool _isNoDataVisible;
        /// <summary>
        /// True when the user has no notification to show.
        /// </summary>
        public bool IsNoDataVisible
        {
            get => _isNoDataVisible;
            set
            {
                _isNoDataVisible = value;
                NotifyPropertyChanged("IsNoDataVisible");
            }
        }

        private int _notificationListOffset;
        /// <summary>
        /// How many rows the list holds: the next page starts there.
        /// </summary>
        public int NotificationListOffset
        {
            get => _notificationListOffset;
            set
            {
                _notificationListOffset = value;
                NotifyPropertyChanged("NotificationListOffset");
            }
        }

        public ICommand ItemSelectedCommand { get; private set; }

        #endregion

        /// <summary>
        /// Rows read from the database at a time.
        /// </summary>
        const int NotificationListLimit = 20;

        #region --Constructor--

        public NotificationsViewModel()
        {
            ItemSelectedCommand = new Command<NotificationModel_V2>(ExecuteItemSelectedCommand);
        }

        #endregion

        #region --Methods--

        /// <summary>
        /// Without loadMore: asks the server for new notifications, then shows the first page
        /// again. With loadMore: adds the next page; a page with no rows leaves the offset as it
        /// was.
        /// </summary>
        public async Task LoadNotificationsToViewAsync(bool loadMore)
        {
            try
            {
                if (AdminSettings.User == null || !int.TryParse(AdminSettings.User.UserId, out var userId))
                {
                    return;
                }
                if (!loadMore)
                {
                    IsPageBusy = true;
                    // The menu keeps the device's notifications in step with the server (and its
                    // badge); without a connection the rows kept on the device are shown.
                    if (((App)Application.Current).AppNavPage?.RootPage?.BindingContext is MenuViewModel menuViewModel)
                    {
                        await menuViewModel.FetchNewNotificationsAsync();
                    }
                    var firstPage = await App.Database.GetNotificationsAsync(userId, 0, NotificationListLimit);
                    NotificationList = new ObservableRangeCollection<NotificationModel_V2>(firstPage);
                    NotificationListOffset = firstPage.Count;
                }
                else
                {
                    var nextPage = await App.Database.GetNotificationsAsync(userId, NotificationListOffset, NotificationListLimit);
                    foreach (var notification in nextPage)
                    {
                        NotificationList.Add(notification);
                    }
                    NotificationListOffset += nextPage.Count;
                }
                IsNoDataVisible = NotificationList.Count == 0;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        private async void ExecuteItemSelectedCommand(NotificationModel_V2 notification)
        {
            if (notification == null || IsPageBusy)
            {
                return;
            }
            await PushPageAsync(new NotificationDetailPage(notification));
        }

        #endregion
    }
}
