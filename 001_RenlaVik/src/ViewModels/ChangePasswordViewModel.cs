using System;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.ViewModels.Registration;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// View model for changing the signed-in user's password: the current one, then a new one that
    /// keeps the password rules, typed twice.
    /// </summary>
    public class ChangePasswordViewModel : BaseViewModel
    {
        #region --Interface Properties--

        private string _currentPassword;
        public string CurrentPassword
        {
            get => _currentPassword;
            set
            {
                _currentPassword = value;
                NotifyPropertyChanged("CurrentPassword");
            }
        }

        private string _newPassword;
        public string NewPassword
        {
            get => _newPassword;
            set
            {
                _newPassword = value;
                NotifyPropertyChanged("NewPassword");
            }
        }

        private string _confirmPassword;
        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                _confirmPassword = value;
                NotifyPropertyChanged("ConfirmPassword");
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

        public ICommand OnSubmitClicked { get; private set; }
        public ICommand OnCancelClicked { get; private set; }

        #endregion

        #region --Constructor--

        public ChangePasswordViewModel()
        {
            OnSubmitClicked = new Command(ExecuteSubmitClicked);
            OnCancelClicked = new Command(ExecuteCancelClicked);
        }

        #endregion

        #region --Methods--

        /// <summary>
        /// Checks the entries in order (current given, new given, rules, typed twice the same),
        /// then asks the server. The password kept for biometric unlock becomes the new one.
        /// </summary>
        private async void ExecuteSubmitClicked()
        {
            // Busy is set only once the local checks pass, so this turns back a repeat tap only
            // while the server is being asked.
            if (IsPageBusy)
            {
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(CurrentPassword) || string.IsNullOrEmpty(NewPassword))
                {
                    await AlertAsync(AppResources.Password_required);
                    return;
                }
                // The rules a password gets at registration.
                if (!RegistrationPasswordViewModel.CheckPasswordRules(NewPassword).Successful)
                {
                    await AlertAsync(AppResources.Password_Rules);
                    return;
                }
                // The comparison is ordinal and case-sensitive, with no trimming. An empty
                // confirmation never matches, since the new password is not empty here.
                if (NewPassword != ConfirmPassword)
                {
                    await AlertAsync(AppResources.Passwords_do_not_match);
                    return;
                }

                IsPageBusy = true;
                // Both the server check and the device's own connection must pass before any
                // request is sent.
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // This needs a signed-in user: with AdminSettings.User null it throws, and the
                    // catch only reports it.
                    var changePasswordModel = new ChangePasswordModel
                    {
                        UserName = AdminSettings.User.UserName,
                        OldPassword = UtilityHelper.EncryptString(AdminSettings.SecretKey, CurrentPassword),
                        NewPassword = UtilityHelper.EncryptString(AdminSettings.SecretKey, NewPassword)
                    };
                    if (await new APIConnector().ChangePasswordAsync(changePasswordModel))
                    {
                        // The password is stored only after the server accepts, so a failed change
                        // keeps the old stored password.
                        PreferencesHelper.AuthenticationData = NewPassword;
                        // Busy is cleared before the alert so the page is not busy while it shows;
                        // finally clears it again.
                        IsPageBusy = false;
                        await AlertAsync(AppResources.Password_changed_successfully);
                        await PopPageAsync();
                    }
                    else
                    {
                        IsPageBusy = false;
                        await AlertAsync(AppResources.Unable_to_change_the_password_Please_check_the_current_password);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
            }
            catch (Exception ex)
            {
                // Errors are only reported; the user gets no alert and stays on the page.
                Crashes.TrackError(ex);
            }
            finally
            {
                // This runs on every path, including the early returns before busy was set.
                IsPageBusy = false;
            }
        }

        private async void ExecuteCancelClicked()
        {
            // Cancel leaves without any check, and nothing entered is kept.
            await PopPageAsync();
        }

        private System.Threading.Tasks.Task AlertAsync(string message)
        {
            return Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
        }

        #endregion
    }
}
