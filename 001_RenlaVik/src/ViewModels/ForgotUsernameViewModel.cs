using Microsoft.AppCenter.Crashes;
using System;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// A forgotten user name: the recovery e-mail is looked up on the server, which then mails the
    /// user name to the user.
    /// </summary>
    public class ForgotUsernameViewModel : BaseViewModel
    {
        #region Members
        private string _email;
        private bool _isPageBusy;
        private bool _isUserEntryVisible;

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                NotifyPropertyChanged("Email");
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

        public bool IsUserEntryVisible
        {
            get { return _isUserEntryVisible; }
            set
            {
                _isUserEntryVisible = value;
                NotifyPropertyChanged("IsUserEntryVisible");
            }
        }

        public ICommand OnSubmitClicked { get; private set; }
        public ICommand OnCancelClicked { get; private set; }
        #endregion

        #region Constructor
        public ForgotUsernameViewModel()
        {
            IsUserEntryVisible = true;
            OnSubmitClicked = new Command(ExecuteSubmitCommand);
            OnCancelClicked = new Command(ExecuteCancelCommand);
        }
        #endregion

        #region Command Methods
        private async void ExecuteSubmitCommand()
        {
            bool isValid = true;
            try
            {
                // Whitespace-only counts as no e-mail.
                if (string.IsNullOrWhiteSpace(Email))
                {
                    AlertOnMainThread(AppResources.Email_Id_Required, false);
                    return;
                }
                // The value is trimmed before the format check so surrounding spaces do not fail
                // it. Writing it back shows the user the value that is sent.
                Email = Email.Trim();
                if (!UtilityHelper.IsValidEmail(Email))
                {
                    AlertOnMainThread(AppResources.Invalid_Email_Id, false);
                    return;
                }

                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    // Busy is set only once the server and connection checks pass; the offline
                    // path below never sets it.
                    IsPageBusy = true;
                    // There are two calls: the account is looked up by e-mail, then the mail is
                    // sent by the user name found. No account or no user name stops here.
                    UserModel userDetails = await new APIConnector().VerifyEmail(Email);
                    if (userDetails == null || string.IsNullOrEmpty(userDetails.UserName))
                    {
                        AlertOnMainThread(AppResources.Unable_to_verify_account_details, false);
                        return;
                    }
                    bool isSent = await new APIConnector().SendUsername(new UserNameOnlyParam { UserName = userDetails.UserName });
                    if (isSent)
                    {
                        // Only a sent user name leads back to the login page; every other alert
                        // keeps this page.
                        AlertOnMainThread(AppResources.Your_user_name_has_been_sent_to_your_email, true);
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Something_went_wrong, false);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(serverCheckPass);
                }
            }
            catch (Exception ex)
            {
                AlertOnMainThread(AppResources.Something_went_wrong, false);
                Crashes.TrackError(ex);
            }
        }

        private void ExecuteCancelCommand()
        {
            // This replaces the main page instead of popping, which drops the navigation stack.
            Application.Current.MainPage = new LoginPage();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Busy clears once the alert is dismissed; after the user name is sent the login page
        /// follows.
        /// </summary>
        private void AlertOnMainThread(string message, bool backToLogin)
        {
            // The work is queued on the main thread. The method returns at once, so a caller's
            // return does not wait for the alert.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                IsPageBusy = false;
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                if (backToLogin)
                {
                    Application.Current.MainPage = new LoginPage();
                }
            });
        }
        #endregion
    }
}
