using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenlaVik.API;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.Generic;
using RenlaVik.Models.WorkMatters;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using RenlaVik.Views.Testing;
using RenlaVik.Views.WorkMatters.OrderTests;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// The home menu: its tiles (the employer's screening tiles from the server, then the optional
    /// ones the server allows, then Notification, Settings and About), the page each tile opens,
    /// the notification badge and the maintenance banner.
    /// </summary>
    public class MenuViewModel : BaseViewModel
    {
        #region Members
        private List<TileItem> _tileItems;
        private int _selectedTileIndex = -1;
        private bool _isViewAppeared;
        private bool _isPageBusy;
        private bool _addWalletIsVisible;
        private bool _employeeAttestIsVisible;
        private string _maintainanceWarningString;
        private bool _isMaintainanceVisible;

        public List<TileItem> TileItems
        {
            get { return _tileItems; }
            set
            {
                _tileItems = value;
                NotifyPropertyChanged("TileItems");
            }
        }

        /// <summary>
        /// The tapped tile (the wrap layout sets it); -1 when none. A tap opens the tile only while
        /// the menu is shown, so a second tap before its page appears opens nothing.
        /// </summary>
        public int SelectedTileIndex
        {
            get { return _selectedTileIndex; }
            set
            {
                _selectedTileIndex = value;
                NotifyPropertyChanged("SelectedTileIndex");
                if (value >= 0 && IsViewAppeared && TileItems != null && value < TileItems.Count)
                {
                    OpenTile(TileItems[value]);
                }
            }
        }

        public bool IsViewAppeared
        {
            get { return _isViewAppeared; }
            set
            {
                _isViewAppeared = value;
                NotifyPropertyChanged("IsViewAppeared");
            }
        }

        public bool IsPageBusy
        {
            get { return _isPageBusy; }
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        public bool AddWalletIsVisible
        {
            get { return _addWalletIsVisible; }
            set
            {
                _addWalletIsVisible = value;
                NotifyPropertyChanged("AddWalletIsVisible");
            }
        }

        public bool EmployeeAttestIsVisible
        {
            get { return _employeeAttestIsVisible; }
            set
            {
                _employeeAttestIsVisible = value;
                NotifyPropertyChanged("EmployeeAttestIsVisible");
            }
        }

        public string MaintainanceWarningString
        {
            get { return _maintainanceWarningString; }
            set
            {
                _maintainanceWarningString = value;
                NotifyPropertyChanged("MaintainanceWarningString");
            }
        }

        public bool IsMaintainanceVisible
        {
            get { return _isMaintainanceVisible; }
            set
            {
                _isMaintainanceVisible = value;
                NotifyPropertyChanged("IsMaintainanceVisible");
            }
        }
        #endregion

        #region Constructor
        public MenuViewModel()
        {
            AddWalletIsVisible = false;
            EmployeeAttestIsVisible = false;
        }
        #endregion

        #region Menu Methods
        /// <summary>
        /// Builds the tiles: the employer's menu items and the flags of the optional tiles come
        /// from the server. A start from a tapped notification then goes on to what it points to.
        /// </summary>
        public async void ExecuteSetMenuItems()
        {
            bool isValid = true;
            try
            {
                IsPageBusy = true;
                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    APIConnector apiConnector = new APIConnector();
                    List<TileItem> menuItems = await apiConnector.GetMenuItemsAsync();
                    if (menuItems != null)
                    {
                        AdminSettings.MenuItems = menuItems;
                    }
                    TestingStatusModel testingStatus = await apiConnector.EmployeesTestingPackageBearerAuthAsync();
                    bool showTesting = testingStatus != null && testingStatus.HasTestingPackage;
                    bool showMedicalHistory = await apiConnector.CheckMedicalHistoryVisibilityAync();
                    EmployeeAttestationModel attestation = await apiConnector.GetEmployeeAttestationAsync();
                    bool showAttestation = attestation != null && attestation.EmployeeGroupId > 0;
                    bool showOrder = await apiConnector.CheckSelfOrderingVisibilityAsync();
                    TileItems = MenuTileHandler.TileItems(showTesting, showMedicalHistory, showAttestation, showOrder);
                    IsPageBusy = false;

                    // The signed-in user is asked to allow notifications (Android 13 and later).
                    NotificationHelper.CheckNotificationPermission();
                    await FetchNewNotificationsAsync();
                    if (AdminSettings.IsNotification)
                    {
                        HandleCustomNotificationsIfAny();
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(serverCheckPass);
                }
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

        /// <summary>
        /// After the attestation overlay closes, the tiles are built again from the server.
        /// </summary>
        public void DisplayAttestationMenu()
        {
            ExecuteSetMenuItems();
        }

        /// <summary>
        /// Reads the signed-in user again from the server (details changed elsewhere show on the
        /// menu); the session's tokens are kept, as App.ShowMenuPage keeps them.
        /// </summary>
        public async void UpdateFetchUserData()
        {
            try
            {
                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (serverCheckPass && ConnectivityCheck.DoIHaveInternet() && !string.IsNullOrEmpty(AdminSettings.UserName))
                {
                    UserModel userDetails = await new APIConnector().FetchUserInfoAsync(AdminSettings.UserName);
                    if (userDetails != null && !string.IsNullOrEmpty(userDetails.UserId) && AdminSettings.User != null)
                    {
                        userDetails.Token = AdminSettings.User.Token;
                        userDetails.RT = AdminSettings.User.RT;
                        AdminSettings.User = userDetails;
                        new PreferencesHelper().SetUserDetails(userDetails);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The maintenance banner; maintenance mode itself opens the maintenance screen.
        /// </summary>
        public async void FetchMaintenanceDetails()
        {
            MaintenanceDetailsModel maintenanceDetailsModel = await MaintenanceModeHelper.BannerDisplayDetails();
            if (maintenanceDetailsModel != null)
            {
                if (maintenanceDetailsModel.MobAppMaintenanceModeOn)
                {
                    ((App)Application.Current).ServerErrorShowMaintenance(false, maintenanceDetailsModel);
                }
                MaintainanceWarningString = maintenanceDetailsModel.MaintainanceWarningString;
                IsMaintainanceVisible = maintenanceDetailsModel.ShouldShowBanner;
            }
        }

        /// <summary>
        /// The offer of biometric unlock after a sign-in (AdminSettings.BiometricInfoAlertIsLogin);
        /// it shows nothing yet.
        /// </summary>
        public void BiometricInfoAlert()
        {
        }

        /// <summary>
        /// Asks the user to rate the app, where the server allows it. The first time the menu
        /// shows, the first ask is set the server's interval ahead; "Remind me later" (or leaving
        /// the prompt unanswered) asks again after the interval; "No thanks" and rating end it.
        /// </summary>
        public async void ShowAlertForRateReview(bool isFromMenu)
        {
            try
            {
                string status = PreferencesHelper.RateReviewShowingStatus;
                if (status == RateReviewShowValues.NoThanks.ToString() || status == RateReviewShowValues.RatedApp.ToString())
                {
                    return;
                }
                if (status != null && DateTime.Now < PreferencesHelper.CalculatedAlertDisplayDate)
                {
                    return;
                }
                AppRatingModel appRating = await new APIConnector().MobileAppRatingStatusAsync();
                if (appRating == null || !appRating.AppReviewAllowed)
                {
                    return;
                }
                PreferencesHelper.CalculatedAlertDisplayDate = DateTime.Now.AddDays(appRating.RemindLaterIntervalDays);
                if (status == null)
                {
                    PreferencesHelper.RateReviewShowingStatus = RateReviewShowValues.NotDisplayed.ToString();
                    return;
                }
                string answer = await Application.Current.MainPage.DisplayActionSheet(AppResources.Rate_the_app_message, null, null, AppResources.Rate_now, AppResources.Remind_me_later, AppResources.No_thanks);
                if (answer == AppResources.Rate_now)
                {
                    PreferencesHelper.RateReviewShowingStatus = RateReviewShowValues.RatedApp.ToString();
                    InitialLandingViewModel.OpenStorePage();
                }
                else if (answer == AppResources.No_thanks)
                {
                    PreferencesHelper.RateReviewShowingStatus = RateReviewShowValues.NoThanks.ToString();
                }
                else
                {
                    PreferencesHelper.RateReviewShowingStatus = RateReviewShowValues.RemindMeLater.ToString();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion

        #region Notification Methods
        /// <summary>
        /// The app opened from a special alert push message shows its text; opened from any other
        /// notification it goes to the notification list.
        /// </summary>
        public void HandleCustomNotificationsIfAny()
        {
            string specialAlert = AdminSettings.SpecialAlertNotification;
            if (!string.IsNullOrEmpty(specialAlert))
            {
                AdminSettings.SpecialAlertNotification = null;
                AdminSettings.IsNotification = false;
                AlertOnMainThread(specialAlert);
            }
            else if (AdminSettings.IsNotification)
            {
                LoadNotificationPage();
            }
        }

        /// <summary>
        /// Opens the notification list over the menu.
        /// </summary>
        public void LoadNotificationPage()
        {
            AdminSettings.IsNotification = false;
            PushPageAsync(new NotificationsPage());
        }

        /// <summary>
        /// Keeps the notifications the server sent since the last fetch in the local database and
        /// sets the badge from the user's unread ones there.
        /// </summary>
        public async Task FetchNewNotificationsAsync()
        {
            try
            {
                if (AdminSettings.User == null || !int.TryParse(AdminSettings.User.UserId, out int userId))
                {
                    return;
                }
                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    GetNotificationsParams apiparams = new GetNotificationsParams()
                    {
                        UserId = AdminSettings.User.UserId,
                        SendDateTime = PreferencesHelper.NotiFetchDateTime
                    };
                    List<NotificationModel_V2> notifications = await new APIConnector().GetNotificationsAsync(apiparams);
                    if (notifications != null && notifications.Count > 0)
                    {
                        await App.Database.SaveNotificationsAsync(notifications);
                        // The next fetch asks for what was sent after the newest one kept.
                        PreferencesHelper.NotiFetchDateTime = notifications.Max(n => n.SendDateTime).ToString(AdminSettings.SendDateFormat);
                    }
                }
                int unreadCount = await App.Database.GetUnreadNotificationCountAsync(userId);
                PreferencesHelper.IsNotiBadgeVisible = unreadCount > 0;
                DependencyService.Get<INotificationManager>()?.UpdateNotificationBadgeCount(unreadCount);
                UpdateMenuNotificationIcon();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows the badge state on the notification tile of the menu.
        /// </summary>
        public void UpdateMenuNotificationIcon()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (((App)Application.Current).AppNavPage?.RootPage is MenuPage menuPage)
                {
                    foreach (MenuTileView tileView in menuPage.DisplayedTileItesms())
                    {
                        if (tileView.BindingContext is MenuTileViewModel tileViewModel)
                        {
                            tileViewModel.NewVisible = PreferencesHelper.IsNotiBadgeVisible;
                        }
                    }
                }
            });
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Opens the page of a tile by its type. A tile that opens no page leaves the menu ready for
        /// the next tap.
        /// </summary>
        private void OpenTile(TileItem tileItem)
        {
            try
            {
                IsViewAppeared = false;
                switch (tileItem.Type)
                {
                    case TileType.DailyScreening:
                    case TileType.Risk:
                    case TileType.RTW:
                    case TileType.DailySymptomsTracker:
                        PushPageAsync(new SubMenuPage(tileItem));
                        break;
                    case TileType.Testing:
                        PushPageAsync(new TestingPage());
                        break;
                    case TileType.MedicalHistory:
                        _ = PushPageAsync(new Views.MedicalHistory.MedicalHistoryPage());
                        break;
                    case TileType.Attestation:
                        EmployeeAttestIsVisible = true;
                        break;
                    case TileType.Order:
                        PushPageAsync(new PlaceOrderPage());
                        break;
                    case TileType.Notifications:
                        LoadNotificationPage();
                        break;
                    case TileType.Settings:
                        PushPageAsync(new SettingsPage());
                        break;
                    case TileType.About:
                        PushPageAsync(new AboutPage());
                        break;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            IsViewAppeared = true;
            SelectedTileIndex = -1;
        }

        private void AlertOnMainThread(string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
            });
        }
        #endregion
    }
}
