using Microsoft.AppCenter.Crashes;
using System;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.ViewModels.Registration;
using RenlaVik.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// A forgotten password: the user answers one of the security questions chosen at
    /// registration, then sets a new password and goes back to the login page.
    /// </summary>
    public class ForgotPasswordViewModel : BaseViewModel
    {
        #region Members
        private readonly UserModel _user;
        /// <summary>
        /// This is null until the question loads, and verify does nothing while it is.
        /// </summary>
        private QuestionAnswerModel _question;
        private string _securityQuestion;
        private string _answer;
        private string _newPassword;
        private bool _isAnswerVisible;
        private bool _isPasswordVisible;
        private bool _isPageBusy;

        public string SecurityQuestion
        {
            get { return _securityQuestion; }
            set
            {
                _securityQuestion = value;
                NotifyPropertyChanged("SecurityQuestion");
            }
        }

        public string Answer
        {
            get { return _answer; }
            set
            {
                _answer = value;
                NotifyPropertyChanged("Answer");
            }
        }

        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                _newPassword = value;
                NotifyPropertyChanged("NewPassword");
            }
        }

        /// <summary>
        /// The question step; the password step shows once the answer is verified.
        /// </summary>
        public bool IsAnswerVisible
        {
            get { return _isAnswerVisible; }
            set
            {
                _isAnswerVisible = value;
                NotifyPropertyChanged("IsAnswerVisible");
            }
        }

        public bool IsPasswordVisible
        {
            get { return _isPasswordVisible; }
            set
            {
                _isPasswordVisible = value;
                NotifyPropertyChanged("IsPasswordVisible");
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

        public string UserName
        {
            get { return _user?.UserName; }
        }

        public ICommand OnVerifyAnswerClicked { get; private set; }
        public ICommand OnResetPasswordClicked { get; private set; }
        public ICommand OnCancelClicked { get; private set; }
        #endregion

        #region Constructor
        public ForgotPasswordViewModel(UserModel user)
        {
            _user = user;
            // The question step shows first; the password step replaces it after a verified
            // answer.
            IsAnswerVisible = true;
            IsPasswordVisible = false;
            OnVerifyAnswerClicked = new Command(ExecuteVerifyAnswerCommand);
            OnResetPasswordClicked = new Command(ExecuteResetPasswordCommand);
            OnCancelClicked = new Command(ExecuteCancelCommand);
            // This is async void: the constructor returns at the first await, and the question
            // reaches the page later through SecurityQuestion's change notice.
            LoadSecurityQuestion();
        }
        #endregion

        #region Command Methods
        /// <summary>
        /// Fetches the user's question; without one the user goes back to the login page.
        /// </summary>
        private async void LoadSecurityQuestion()
        {
            bool isValid = true;
            try
            {
                IsPageBusy = true;
                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    _question = await new APIConnector().GetUserSecurityQuestion(_user?.UserName);
                    if (_question != null && !string.IsNullOrEmpty(_question.Question))
                    {
                        SecurityQuestion = _question.Question;
                        // Only the success path clears busy here; the failure paths leave it to
                        // AlertOnMainThread.
                        IsPageBusy = false;
                    }
                    else
                    {
                        // Without a question there is nothing to answer, so after the alert the
                        // login page replaces this one.
                        AlertOnMainThread(AppResources.Unable_to_fetch_questions_Please_try_again, true);
                    }
                }
                else
                {
                    // When offline, the page stays with no question and _question null, so Verify
                    // does nothing until the page is opened again.
                    IsPageBusy = false;
                    ConnectivityCheck.DisplayNoConnectivityAlert(serverCheckPass);
                }
            }
            catch (Exception ex)
            {
                AlertOnMainThread(AppResources.Unable_to_fetch_questions_Please_try_again, true);
                Crashes.TrackError(ex);
            }
        }

        private async void ExecuteVerifyAnswerCommand()
        {
            bool isValid = true;
            try
            {
                if (_question == null)
                {
                    return;
                }
                // Whitespace-only counts as no answer. The answer is sent trimmed here and at
                // reset, so both calls see the same text.
                if (string.IsNullOrWhiteSpace(Answer))
                {
                    AlertOnMainThread(AppResources.Please_Answer_all_Questions, false);
                    return;
                }
                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    IsPageBusy = true;
                    bool isAnswerRight = await new APIConnector().VerifyUserSecurityQuestion(_user.UserName, _question.QuestionId, Answer.Trim());
                    if (isAnswerRight)
                    {
                        // This swaps the steps: it hides the question and shows the new password
                        // entry.
                        IsPageBusy = false;
                        IsAnswerVisible = false;
                        IsPasswordVisible = true;
                    }
                    else
                    {
                        // A wrong answer keeps the question step; the alert clears busy.
                        AlertOnMainThread(AppResources.Account_details_doesn_t_match, false);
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

        /// <summary>
        /// The server checks the answer again with the new password; the account is unlocked with
        /// it.
        /// </summary>
        private async void ExecuteResetPasswordCommand()
        {
            bool isValid = true;
            try
            {
                // The new password is typed once here, with no confirmation. Whitespace-only is
                // turned back before the rule check.
                if (string.IsNullOrWhiteSpace(NewPassword))
                {
                    AlertOnMainThread(AppResources.Please_enter_a_valid_password, false);
                    return;
                }
                // The rules a password gets at registration.
                if (!RegistrationPasswordViewModel.CheckPasswordRules(NewPassword).Successful)
                {
                    AlertOnMainThread(AppResources.Password_Rules, false);
                    return;
                }
                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    IsPageBusy = true;
                    // _question is set here, because the password step shows only after a verified
                    // answer. The password goes as typed, not trimmed.
                    bool isReset = await new APIConnector().ResetPasswordWithSecurityQuestion(_user.UserName, NewPassword, _question.QuestionId, Answer.Trim());
                    if (isReset)
                    {
                        // After the alert the login page replaces this one, and the user signs in
                        // there with the new password.
                        AlertOnMainThread(AppResources.Password_has_been_reset_successfully, true);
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
            // This replaces the main page instead of popping, which drops the whole navigation
            // stack.
            Application.Current.MainPage = new LoginPage();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Busy clears once the alert is dismissed; backToLogin then shows the login page.
        /// </summary>
        private void AlertOnMainThread(string message, bool backToLogin)
        {
            // The work is queued on the main thread, so the page is touched only there whichever
            // thread calls it. The method returns at once, so a caller's return does not wait for
            // the alert.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                IsPageBusy = false;
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                if (backToLogin)
                {
                    // A new main page leaves no way back to this one.
                    Application.Current.MainPage = new LoginPage();
                }
            });
        }
        #endregion
    }
}
