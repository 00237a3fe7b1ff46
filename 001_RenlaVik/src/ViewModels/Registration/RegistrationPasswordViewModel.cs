using System;
using System.Linq;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Resx;
using RenlaVik.Settings;
using RenlaVik.Views;
using RenlaVik.Views.Registration;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Registration
{
    /// <summary>
    /// Registration password step: the new password must keep the password rules and be typed
    /// twice; it then goes with the registration data to the security questions.
    /// </summary>
    public class RegistrationPasswordViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Length limits of a password.
        /// </summary>
        public const int PasswordMinLength = 8;
        public const int PasswordMaxLength = 20;

        private string _password;
        private string _confirmPassword;
        private RegistrationDataModel _registrationDataModel;
        #endregion

        #region Properties
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyPropertyChanged("Password");
            }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                _confirmPassword = value;
                NotifyPropertyChanged("ConfirmPassword");
            }
        }

        public ICommand PasswordSubmitClicked { get; private set; }
        public ICommand PasswordCancelClicked { get; private set; }
        #endregion

        #region Constructor
        public RegistrationPasswordViewModel(RegistrationDataModel registrationData)
        {
            _registrationDataModel = registrationData;
            PasswordSubmitClicked = new Command(ExecutePasswordSubmitClicked);
            PasswordCancelClicked = new Command(ExecutePasswordCancelClicked);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Checks a new password against the rules: its length, then an upper case letter, a
        /// lower case letter, a number and a special character. ResponseFrom names the rule that
        /// failed (PasswordCheckRespFrom).
        /// </summary>
        public static PasswordValidRespError CheckPasswordRules(string password)
        {
            var check = new PasswordValidRespError { Successful = false };
            // The password must not be null, because its length is read first. The length limits
            // are inclusive: 8 to 20 characters pass.
            if (password.Length < PasswordMinLength)
            {
                check.ResponseFrom = PasswordCheckRespFrom.PasswordMinLength.ToString();
            }
            else if (password.Length > PasswordMaxLength)
            {
                check.ResponseFrom = PasswordCheckRespFrom.PasswordMaxLength.ToString();
            }
            else if (!password.Any(char.IsUpper) || !password.Any(char.IsLower) || !password.Any(char.IsDigit) || password.All(char.IsLetterOrDigit))
            {
                check.ResponseFrom = PasswordCheckRespFrom.PasswordMismatchRequirement.ToString();
            }
            else
            {
                check.Successful = true;
            }
            return check;
        }

        private async void ExecutePasswordSubmitClicked()
        {
            try
            {
                // Empty is checked first, because CheckPasswordRules reads Length and would throw
                // on null.
                if (string.IsNullOrEmpty(Password))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Password_required, "OK");
                    return;
                }
                var check = CheckPasswordRules(Password);
                if (!check.Successful)
                {
                    // Any failure other than length gets the general requirement message.
                    string message = AppResources.Password_Requirement;
                    if (check.ResponseFrom == PasswordCheckRespFrom.PasswordMinLength.ToString())
                    {
                        message = AppResources.Password_Min_Length;
                    }
                    else if (check.ResponseFrom == PasswordCheckRespFrom.PasswordMaxLength.ToString())
                    {
                        message = AppResources.Password_Max_Length;
                    }
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                    return;
                }
                // The confirmation is compared only after the rules pass, so a weak password is
                // reported before a mismatch. The comparison is exact and case-sensitive.
                if (Password != ConfirmPassword)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Passwords_do_not_match, "OK");
                    return;
                }
                _registrationDataModel.RegisterUser.Password = Password;
                // MainPage is replaced rather than pushed, so there is no way back to this step.
                Application.Current.MainPage = new RegistrationQuestionsPage(_registrationDataModel);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void ExecutePasswordCancelClicked()
        {
            // Clears the saved user name so the login page does not prefill the abandoned sign-up.
            PreferencesHelper.UserNameSaved = null;
            // The registration data is dropped with this page, and sign-up starts over from the
            // login page.
            Application.Current.MainPage = new LoginPage();
        }
        #endregion
    }
}
