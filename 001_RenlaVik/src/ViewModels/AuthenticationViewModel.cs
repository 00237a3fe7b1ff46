/*
 * Runs the re-authentication screen for a user who is already signed in. It picks a fingerprint or
 * face label and image from the device's biometric type. SSO users get a biometric-only layout;
 * other users also get a password field. It verifies either the typed password or, through
 * InvokeVerifyPassword, the user's stored credentials. Each path first checks internet and server
 * reachability and shows a spinner through UpdateActivity while VerifyPasswordHelper runs. On
 * success it asks App to show the menu page. Failures raise alerts on the main thread, and a
 * locked account or a confirmed logout ends in App.Logout. FetchMaintenanceDetails separately
 * fills the maintenance banner.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using RenlaVik.Models;
using RenlaVik.Models.Generic;
using RenlaVik.Helpers;
using RenlaVik.Settings;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Services;
using RenlaVik.Resx;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;

namespace RenlaVik.ViewModels
{
    public class AuthenticationViewModel : BaseViewModel
    {
        #region --  Properties  --

        bool _isActivityVisible;
        public bool IsActivityVisible
        {
            get => _isActivityVisible;
            set
            {
                _isActivityVisible = value;
                NotifyPropertyChanged(nameof(IsActivityVisible));
            }
        }
        string _activityMessage;
        public string ActivityMessage
        {
            get => _activityMessage;
            set
            {
                _activityMessage = value;
                NotifyPropertyChanged(nameof(ActivityMessage));
            }
        }

        string _entryPassword;
        public string EntryPassword
        {
            get => _entryPassword;
            set
            {
                _entryPassword = value;
                NotifyPropertyChanged(nameof(EntryPassword));
            }
        }
        private bool _isAuthenticationVisible;
        public bool IsAuthenticationVisible
        {
            get => _isAuthenticationVisible;
            set
            {
                _isAuthenticationVisible = value;
                NotifyPropertyChanged(nameof(IsAuthenticationVisible));
            }
        }
        private bool _isPasswordVisible;
        public bool IsPasswordVisible
        {
            get => _isPasswordVisible;
            set
            {
                _isPasswordVisible = value;
                NotifyPropertyChanged(nameof(IsPasswordVisible));
            }
        }

        private string _passwordLabelString;
        public string PasswordLabelString
        {
            get => _passwordLabelString;
            set
            {
                _passwordLabelString = value;
                NotifyPropertyChanged(nameof(PasswordLabelString));
            }
        }
        private string _logoutLabelString;
        public string LogoutLabelString
        {
            get => _logoutLabelString;
            set
            {
                _logoutLabelString = value;
                NotifyPropertyChanged(nameof(LogoutLabelString));
            }
        }
        private string _authenticateLabelString;
        public string AuthenticateLabelString
        {
            get => _authenticateLabelString;
            set
            {
                _authenticateLabelString = value;
                NotifyPropertyChanged(nameof(AuthenticateLabelString));
            }
        }

        private string _userName;
        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                NotifyPropertyChanged(nameof(UserName));
            }
        }
        private string _fullName;
        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                NotifyPropertyChanged(nameof(FullName));
            }
        }
        private string _biometricImage;
        public string BiometricImage
        {
            get => _biometricImage;
            set
            {
                _biometricImage = value;
                NotifyPropertyChanged(nameof(BiometricImage));
            }
        }

        private string _maintainanceWarningString;
        public string MaintainanceWarningString
        {
            get => _maintainanceWarningString;
            set
            {
                _maintainanceWarningString = value;
                NotifyPropertyChanged(nameof(MaintainanceWarningString));
            }
        }

        private bool _isMaintainanceVisible;
        public bool IsMaintainanceVisible
        {
            get => _isMaintainanceVisible;
            set
            {
                _isMaintainanceVisible = value;
                NotifyPropertyChanged(nameof(IsMaintainanceVisible));
            }
        }

        private bool _isMenuVisible;
        public bool IsMenuVisible
        {
            get => _isMenuVisible;
            set
            {
                _isMenuVisible = value;
                NotifyPropertyChanged(nameof(IsMenuVisible));
            }
        }

        #endregion

        #region --  Commands  --

        public ICommand OnVerifyPasswordClicked { get; private set; }
        public ICommand LogoutClicked { get; private set; }

        #endregion

        #region --  Constructor  --

        /// <summary>
        /// IsAuthenticationVisible is set here and again by the SSO branch.
        /// UpdateBiometricTextAsync is not awaited, so if it finds no biometric type it can switch
        /// the biometric option off after these assignments. With no stored user, the names stay
        /// null and neither layout is applied.
        /// </summary>
        public AuthenticationViewModel()
        {
            IsAuthenticationVisible = true;
            UpdateActivity(false, false);
            PasswordLabelString = AppResources.or_use_password_instead;
            UpdateBiometricTextAsync();
            OnVerifyPasswordClicked = new Command(ExecuteVerifyPasswordCommand);
            LogoutClicked = new Command(ExecuteLogoutClickedCommand);
            if (AdminSettings.User != null)
            {
                UserName = AdminSettings.User.UserName;
                FullName = AdminSettings.User.FullName;
                if (AdminSettings.User.SSOFlag)
                {
                    UpdateViewForSSO();
                }
                else
                {
                    UpdateViewNonSSO();
                }
            }
        }
        #endregion
        #region -- Interface methods  --
        private async void ExecuteVerifyPasswordCommand()
        {
            // Reachability is awaited even when there is no internet, and failing either check
            // only shows the connectivity alert.
            bool isHaveInternet = ConnectivityCheck.DoIHaveInternet();
            bool isServerReachable = await new APIConnector().IsServerReachable();
            if (isHaveInternet && isServerReachable)
            {
                // A blank or whitespace-only entry gets the invalid-password alert without any
                // server call.
                if (!string.IsNullOrEmpty(EntryPassword) && !string.IsNullOrWhiteSpace(EntryPassword))
                {
                    string UserName = AdminSettings.User.UserName;
                    string errorMessage = "";
                    if (UserName != null)
                    {
                        UpdateActivity(true, true);
                        // The first argument is false and the second is the typed password. On
                        // success the password is stored in PreferencesHelper.AuthenticationData,
                        // which InvokeVerifyPassword later requires to be non-null for a non-SSO
                        // user.
                        StatusModel statusModel =  await VerifyPasswordHelper.InvokeVerifyPassword(false, EntryPassword);
                        if (statusModel.Completed)
                        {
                            PreferencesHelper.AuthenticationData = EntryPassword;
                            UpdateActivity(false, false);
                            ((App)Application.Current).ShowMenuPage(true);
                            return;
                        }
                        else
                        {
                            UpdateActivity(false, false);
                            errorMessage = statusModel.ErrorMessage;
                        }
                    }
                    //show error if UserName == null or response.Status = fail
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, errorMessage, "OK");
                        ///if account is locked, logout
                        if(errorMessage.Equals(AppResources.Your_Account_Is_Locked, StringComparison.InvariantCultureIgnoreCase))
                        {
                            ((App)Application.Current).Logout(false);
                        }
                    });
                }
                else
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.Please_enter_a_valid_password);
                }
            }
            else
            {
                UpdateActivity(false, false);
                ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
            }
        }
        /// <summary>
        /// The spinner appears without the authenticating text while the confirm dialog is open.
        /// Cancel or an exception clears it; confirming leaves it to App.Logout.
        /// </summary>
        private async void ExecuteLogoutClickedCommand()
        {
            try
            {
                UpdateActivity(true, false);
                bool choice = await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.LogoutAlert, AppResources.Logout, AppResources.cancel);
                if (choice)
                {
                    ((App)Application.Current).Logout(false);
                }
                else
                {
                    UpdateActivity(false, false);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UpdateActivity(false, false);
            }
        }
        #endregion
        #region -- Interface methods  --
        /// <summary>
        /// Verifies without a typed password by passing null to VerifyPasswordHelper. It proceeds
        /// only for a non-null UserName with either a saved AuthenticationData value or an SSO
        /// user. Any other case, or a failed verification, switches the screen to password entry
        /// through HideBiometricOptions and alerts with errorMessage, which stays empty when no
        /// call was made. An exception is reported and only clears the spinner.
        /// </summary>
        public async Task InvokeVerifyPassword()
        {
            bool isHaveInternet = ConnectivityCheck.DoIHaveInternet();
            bool isServerReachable = false;
            try
            {
                isServerReachable = await new APIConnector().IsServerReachable();
                if (isHaveInternet && isServerReachable)
                {
                    string UserName = AdminSettings.User.UserName;
                    string savedPassword = PreferencesHelper.AuthenticationData;
                    string errorMessage = "";
                    if (UserName != null && (savedPassword != null || AdminSettings.User.SSOFlag))
                    {
                        UpdateActivity(true, true);
                        StatusModel statusModel = await VerifyPasswordHelper.InvokeVerifyPassword(false, null);
                        if (statusModel.Completed)
                        {
                            UpdateActivity(false, false);
                            ((App)Application.Current).ShowMenuPage(true);
                            return;
                        }
                        else
                        {
                            errorMessage = statusModel.ErrorMessage;
                        }
                    }
                    UpdateActivity(false, false);
                    HideBiometricOptions();
                    AlertOnMainThread(AppResources.Alert, errorMessage);
                    return;
                }
                else
                {
                    UpdateActivity(false, false);
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
                UpdateActivity(false, false);
            }
        }
        /// <summary>
        /// isAuth only changes the message: UpdateActivity(true, true) shows the localized
        /// "Authenticating" text followed by "...", and any call with isAuth false clears the
        /// message.
        /// </summary>
        public void UpdateActivity(bool show, bool isAuth = false)
        {
            IsActivityVisible = show ;
            if (isAuth)
            {
                ActivityMessage = AppResources.Authenticating  + "...";
            }
            else
            {
                ActivityMessage = null;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. When maintenance mode is on,
        /// App.ServerErrorShowMaintenance is called first, and the banner text and visibility are
        /// still copied afterwards. A null model changes nothing.
        /// </summary>
        public async void FetchMaintenanceDetails()
        {
            MaintenanceDetailsModel maintenanceModel = await MaintenanceModeHelper.BannerDisplayDetails();
            if (maintenanceModel != null)
            {
                if (maintenanceModel.MobAppMaintenanceModeOn)
                {
                    ((App)Application.Current).ServerErrorShowMaintenance(false, maintenanceModel);
                }
                MaintainanceWarningString = maintenanceModel.MaintainanceWarningString;
                IsMaintainanceVisible = maintenanceModel.ShouldShowBanner;
            }
        }

        #endregion
        #region -- Private helpers  --
        /// <summary>
        /// Used after stored-credential verification fails: it hides the biometric prompt, shows
        /// the password field, relabels it and clears the spinner.
        /// </summary>
        void HideBiometricOptions()
        {
            UpdateViewForPasswordFail();
            PasswordLabelString = AppResources.Enter_password;
            UpdateActivity(false, false);
        }
        /// <summary>
        /// Posts the alert to the UI thread whatever thread the caller is on; it returns at once,
        /// before the user dismisses the alert.
        /// </summary>
        private void AlertOnMainThread(string title, string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
            });
        }
        /// <summary>
        /// SSO users get no password field, so this screen offers them only biometrics and logout.
        /// </summary>
        private void UpdateViewForSSO()
        {
            IsAuthenticationVisible = true;
            IsPasswordVisible = false;
        }
        private void UpdateViewNonSSO()
        {
            IsAuthenticationVisible = true;
            IsPasswordVisible = true;
        }
        private void UpdateViewForPasswordFail()
        {
            IsAuthenticationVisible = false;
            IsPasswordVisible = true;
        }
        /// <summary>
        /// Maps the plugin's AuthenticationType to a label and image. Fingerprint uses Touch ID
        /// wording on iOS and fingerprint wording elsewhere. Face uses Face ID wording on iOS and
        /// generic biometric wording elsewhere. Any other result hides the biometric option.
        /// </summary>
        private async Task UpdateBiometricTextAsync()
        {
            AuthenticationType authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
            if (authenticationType == AuthenticationType.Fingerprint)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    AuthenticateLabelString = AppResources.Use_TouchID_to_login;
                }
                else
                {
                    AuthenticateLabelString = AppResources.Use_Fingerprint_to_login;
                }
                BiometricImage = AuthenticationFingerPrintImage;
            }
            else if (authenticationType == AuthenticationType.Face)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    AuthenticateLabelString = AppResources.Use_FaceID_to_login;
                }
                else
                {
                    AuthenticateLabelString = AppResources.Use_Biometric_to_login;
                }
                BiometricImage = AuthenticationFaceIdImage;
            }
            else
            {
                IsAuthenticationVisible = false;
            }
        }
        #endregion
    }
}
