/*
 * Drives a two-step login page: a username step looks the account up and decides between the
 * password step, registration, the password-reset page or single sign-on, and a password step
 * authenticates and starts the session. State passes between the steps through AdminSettings.User,
 * which the username step sets and the password step reads for the ADUser and SSOFlag values. Both
 * steps need server reachability and an internet connection, and they accept only accounts whose
 * role is "Employee". Alerts are shown on the main thread through AlertOnMainThread, which also
 * clears the busy flag after the user dismisses them.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenlaVik.API;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.Generic;
using RenlaVik.Models.WorkMatters;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using RenlaVik.Views.Registration;
using RenlaVik.Views.WorkMatters.ConsentsV2;
using RenlaVik.Views.WorkMatters.OfflineSurey;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace RenlaVik.ViewModels
{

    public class LoginViewModel : BaseViewModel
    {
        #region Members
        private string _username;
        private string _email;
        private string _password;
        private string _siteKey;
        /// <summary>
        /// The two entry flags are kept opposite by the IsUserEntryVisible setter, so only one step
        /// of the form is visible at a time.
        /// </summary>
        private bool _isUserEntryVisible;
        private bool _isPasswordEntryVisible;
        private bool _isPageBusy;
        private bool _isCheckedSaveUserName;
        private bool _isCheckedSavePassword;
        /// <summary>
        /// Counts failed password attempts since the last username verification; it picks which
        /// failure message the password step shows.
        /// </summary>
        private int _passwordRetryCount;
        private string _maintainanceWarningString;
        private bool _isMaintainanceVisible;
        private bool _isMenuVisible;
        private string _appVersion;

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                NotifyPropertyChanged("Username");
            }
        }
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                NotifyPropertyChanged("Email");
            }
        }
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyPropertyChanged("Password");
            }
        }
        public string SiteKey
        {
            get { return _siteKey; }
            set
            {
                _siteKey = value;
                NotifyPropertyChanged("SiteKey");
            }
        }
        /// <summary>
        /// Setting this also sets IsPasswordEntryVisible to the opposite value, so callers switch
        /// steps by setting this property alone.
        /// </summary>
        public bool IsUserEntryVisible
        {
            get { return _isUserEntryVisible; }
            set
            {
                _isUserEntryVisible = value;
                IsPasswordEntryVisible = !value;
                NotifyPropertyChanged("IsUserEntryVisible");
            }
        }
        public bool IsPasswordEntryVisible
        {
            get { return _isPasswordEntryVisible; }
            set
            {
                _isPasswordEntryVisible = value;
                NotifyPropertyChanged("IsPasswordEntryVisible");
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
        public bool IsCheckedSaveUserName
        {
            get { return _isCheckedSaveUserName; }
            set
            {
                _isCheckedSaveUserName = value;
                NotifyPropertyChanged("IsCheckedSaveUserName");
            }
        }
        public bool IsCheckedSavePassword
        {
            get { return _isCheckedSavePassword; }
            set
            {
                _isCheckedSavePassword = value;
                NotifyPropertyChanged("IsCheckedSavePassword");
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
            get
            {
                return _isMaintainanceVisible;
            }
            set
            {
                _isMaintainanceVisible = value;
                NotifyPropertyChanged("IsMaintainanceVisible");
            }
        }
        public bool IsMenuVisible
        {
            get { return _isMenuVisible; }
            set
            {
                _isMenuVisible = value;
                NotifyPropertyChanged("IsMenuVisible");
            }
        }
        public ICommand OnVerifyUsernameClicked { get; private set; }
        public ICommand OnVerifyPasswordClicked { get; private set; }
        
        public ICommand OnForgotUsernameClicked { get; private set; }
        public ICommand OnForgotPasswordClicked { get; private set; }

        public ICommand OnGoBackToVerifyUserNameClicked { get; private set; }
        public ICommand GuestSurveyClickCommand { get; private set; }
        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                _appVersion = value;
                NotifyPropertyChanged("AppVersion");
            }
        }

        #endregion

        #region CodeBehind Methods
        /// <summary>
        /// Must run before the saved-username check: the commands have to exist and the username
        /// step has to be visible before ExecuteVerifyUsernameCommand may switch to the password
        /// step.
        /// </summary>
        public LoginViewModel()
        {
            AdminSettings.BiometricInfoAlertIsLogin = true;
            IsUserEntryVisible = true;
            AppVersion = VersionTracking.CurrentVersion;
            OnVerifyUsernameClicked = new Command(ExecuteVerifyUsernameCommand);
            OnVerifyPasswordClicked = new Command(ExecuteVerifyPasswordCommand);
            OnForgotUsernameClicked = new Command(ExecuteOnForgotUsernameCommand);
            OnForgotPasswordClicked = new Command(ExecuteOnForgotPasswordCommand);
            OnGoBackToVerifyUserNameClicked = new Command(ExecuteOnGobacktoVerifyUsernameCommand);
            GuestSurveyClickCommand = new Command(ExecuteGuestSurveyClickCommand);

            // A remembered username skips typing and immediately starts the username lookup,
            // fire-and-forget, from inside the constructor.
            if (!string.IsNullOrEmpty(PreferencesHelper.UserNameSaved))
            {
                Username = PreferencesHelper.UserNameSaved;
                IsCheckedSaveUserName = true;
                ExecuteVerifyUsernameCommand();
            }
            DebugLogHelper.Log("LoginViewModel", "LoginViewModel", "Constructor");
        }

        private void ExecuteGuestSurveyClickCommand(object obj)
        {
            Application.Current.MainPage = new NavigationPage(new GuestVisitorSurveyPage());
        }

        /// <summary>
        /// Copies the banner text and visibility from the helper's result. When maintenance mode is
        /// on, the maintenance screen is requested and the banner properties are still set; a null
        /// result leaves the banner unchanged.
        /// </summary>
        public async void FetchMaintenanceDetails()
        {
            DebugLogHelper.Log("LoginViewModel", "FetchMaintenanceDetails", " -- Start");
            MaintenanceDetailsModel maintenanceDetailsModel =
                    await MaintenanceModeHelper.BannerDisplayDetails();

            if (maintenanceDetailsModel != null)
            {
                if (maintenanceDetailsModel.MobAppMaintenanceModeOn)
                {
                    ((App)Application.Current).ServerErrorShowMaintenance(false,
                        maintenanceDetailsModel);
                }
                MaintainanceWarningString = maintenanceDetailsModel.MaintainanceWarningString;
                IsMaintainanceVisible = maintenanceDetailsModel.ShouldShowBanner;
            }
        }

        /// <summary>
        /// Username step: validates input and connectivity, stores or clears the remembered
        /// username, then looks the user up. A non-null Employee account is routed by
        /// PerformUsersDetailsCheckAsync; other roles are rejected and the form is reset to the
        /// username step. IsPageBusy is cleared in finally, even if an alert is still pending.
        /// </summary>
        private async void ExecuteVerifyUsernameCommand()
        {
            bool isValid = true;
            try
            {
                // Verifying a username starts a fresh attempt, so the retry counter and the
                // save-password choice reset each time.
                _passwordRetryCount = 0;
                IsCheckedSavePassword = false;
                if (string.IsNullOrEmpty(Username))
                {
                    AlertOnMainThread(AppResources.Invalid_UserName);
                    return;
                }
                bool serverCheckPass = await new APIConnector().IsServerReachable();
                
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    IsPageBusy = true;
                    if (IsCheckedSaveUserName)
                    {
                        // The remembered username is saved or cleared before the lookup, so it is
                        // updated even when the lookup then fails.
                        PreferencesHelper.UserNameSaved = Username;
                    }
                    else
                    {
                        PreferencesHelper.UserNameSaved = null;
                    }
                    UserModel userDetails = await new APIConnector().LoginDetails(Username);
                    if (userDetails != null)
                    {
                        // The login start time is recorded for any successful lookup, before the
                        // role check.
                        PreferencesHelper.LoginStartDateTime = DateTime.Now;
                        // The role comparison ignores case: "employee" and "EMPLOYEE" both pass.
                        if (userDetails.RoleName != null && userDetails.RoleName.Equals("Employee", StringComparison.CurrentCultureIgnoreCase))
                        {
                            await PerformUsersDetailsCheckAsync(userDetails);
                        }
                        else
                        {
                            AlertOnMainThread(AppResources.signin_with_an_employee_account);
                            IsUserEntryVisible = true;
                            Password = null;
                            Username = null;
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Unable_to_validate_login);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(serverCheckPass);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or the routing, such as a page constructor
                // failing, ends as the generic login-validation alert.
                AlertOnMainThread(AppResources.Unable_to_validate_login);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Password step: reads AdminSettings.User, set by the username step, for the ADUser and
        /// SSOFlag values. A response is handled in this order: a locked account, an empty UserId
        /// meaning wrong credentials, a non-Employee role, and a missing token. Only a response
        /// that passes all four becomes the session. On success IsPageBusy is not reset here; the
        /// page is replaced by the menu page.
        /// </summary>
        private async void ExecuteVerifyPasswordCommand()
        {
            bool isValid = true;
            try
            {
                if (string.IsNullOrEmpty(Username))
                {
                    AlertOnMainThread(AppResources.Username_required);
                    return;
                }

                if (string.IsNullOrEmpty(Password))
                {
                    AlertOnMainThread(AppResources.Password_required);
                    return;
                }

                bool serverCheckPass = await new APIConnector().IsServerReachable();
                
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    IsPageBusy = true;
                    // The response replaces AdminSettings.User only after the lock, UserId and
                    // role checks pass.
                    UserModel userDetails = await new APIConnector().VerifyPassword(Username, Password, AdminSettings.User.ADUser, AdminSettings.User.SSOFlag);
                    if (userDetails != null)
                    {
                        if (!userDetails.AccountLocked)
                        {
                            if (!string.IsNullOrEmpty(userDetails.UserId))
                            {
                                if (userDetails.RoleName != null && userDetails.RoleName.Equals("Employee", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    AdminSettings.User = userDetails;
                                    if (!string.IsNullOrEmpty(userDetails.Token))
                                    {
                                        AdminSettings.UserEmail = Email;
                                        // The chained assignments keep the AdminSettings fields
                                        // and the matching properties of AdminSettings.User equal,
                                        // and the persisted copy is written from that object.
                                        AdminSettings.User.UserName = AdminSettings.UserName = Username;
                                        AdminSettings.User.UserId = AdminSettings.UserId = userDetails.UserId;
                                        AdminSettings.User.RoleName = AdminSettings.RoleName = userDetails.RoleName;
                                        AdminSettings.User.UserSession = AdminSettings.UserSession = userDetails.UserSession;
                                        AdminSettings.User.Token = userDetails.Token;
                                        AdminSettings.User.RT = userDetails.RT;
                                        PreferencesHelper preferencesHelper = new PreferencesHelper();
                                        preferencesHelper.SetUserDetails(AdminSettings.User);
                                        // The entered password is stored whether or not
                                        // save-password is checked; IsUserPasswordSaved records
                                        // the user's choice separately.
                                        PreferencesHelper.AuthenticationData = Password;
                                        if (IsCheckedSavePassword)
                                        {
                                            PreferencesHelper.IsUserPasswordSaved = true;
                                        }
                                        else
                                        {
                                            PreferencesHelper.IsUserPasswordSaved = false;
                                        }

                                        // notifications
                                        await LoginSessionHandler.HandleSavedNotificationsFor(userDetails.UserId);
                                        // Device registration is started without awaiting, so the
                                        // menu page is shown while it runs.
                                        PushNotificationHandler.AddDeviceApiAsync();
                                        ((App)Application.Current).ShowMenuPage(true);
                                    }
                                    else
                                    {
                                        AlertOnMainThread(AppResources.Login_failed);
                                    }
                                }
                                else
                                {
                                    AlertOnMainThread(AppResources.signin_with_an_employee_account);
                                    IsUserEntryVisible = true;
                                    Password = null;
                                    Username = null;
                                }
                            }
                            else
                            {
                                // For example, the first wrong password shows the
                                // invalid-credentials message and raises the counter to 1; each
                                // later failure shows the lockout warning until the username is
                                // verified again, which resets the counter to 0.
                                if (_passwordRetryCount == 0)
                                {
                                    AlertOnMainThread(AppResources.Invalid_Username_Password);
                                    _passwordRetryCount++;
                                }
                                else
                                {
                                    AlertOnMainThread(AppResources.Multiple_failed_attempts_will_lock_your_account);
                                }
                            }
                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Your_Account_Is_Locked);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Invalid_Username_Password);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(serverCheckPass);
                    // This path sets the flag directly because no AlertOnMainThread call clears
                    // it.
                    IsPageBusy = false;
                }
            }
            catch (Exception ex)
            {
                AlertOnMainThread(AppResources.Unable_to_verify_password_Please_try_again);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Replaces the whole main page instead of pushing onto a navigation stack, so there is no
        /// back navigation to this login page.
        /// </summary>
        private void ExecuteOnForgotUsernameCommand()
        {
            Application.Current.MainPage = new ForgotUsernamePage();
        }

        /// <summary>
        /// Does nothing until a username has been verified, because the reset page needs the
        /// looked-up user.
        /// </summary>
        private void ExecuteOnForgotPasswordCommand()
        {
            if (AdminSettings.User != null)
            {
                Application.Current.MainPage = new ForgotPasswordPage(AdminSettings.User);
            }
        }

        /// <summary>
        /// Returns to the username step and forgets the remembered username and the looked-up user,
        /// so the next lookup starts from nothing.
        /// </summary>
        private void ExecuteOnGobacktoVerifyUsernameCommand()
        {
            AdminSettings.User = null;
            Username = null;
            Email = null;
            Password = null;
            SiteKey = null;
            // The next line sets this flag to false again through the IsUserEntryVisible setter.
            IsPasswordEntryVisible = false;
            IsUserEntryVisible = true;
            IsCheckedSaveUserName = false;
            PreferencesHelper.UserNameSaved = null;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Keeps the text after the last "/" and removes hyphens, for example "images/ab-cd.png"
        /// becomes "abcd.png". If no "/" is present, LastIndexOf returns -1 and the whole string is
        /// kept.
        /// </summary>
        private string SiteKeyImageFormation(string siteKey)
        {
            return siteKey.Substring(siteKey.LastIndexOf("/") + 1).Replace("-", string.Empty);
        }

        /// <summary>
        /// Routes a non-SSO user by two fields. A SiteKey with PasswordSaltBool false goes to the
        /// password-reset page. No SiteKey with PasswordSaltBool false goes to registration. Any
        /// other combination moves the form to the password step. SSO users go to
        /// InitializeSSOLoginAsync instead.
        /// </summary>
        private async Task PerformUsersDetailsCheckAsync(UserModel userDetails)
        {
            if (!userDetails.SSOFlag)
            {
                // check if user unsuccessfully registered
                if (userDetails.SiteKey != null && !userDetails.PasswordSaltBool)
                {
                    Application.Current.MainPage = new ForgotPasswordPage(userDetails);
                }
                else if (userDetails.SiteKey == null && !userDetails.PasswordSaltBool) //Check if user needs to login through website before first login in App.
                {
                    // Copies the looked-up account into the registration model, so the
                    // registration pages start with the user's existing details.
                    RegisterUser registerUser = new RegisterUser()
                    {
                        AdUser = userDetails.ADUser,
                        Password = userDetails.Password,
                        SiteKey = userDetails.SiteKey,
                        UserId = userDetails.UserId,
                        UserName = userDetails.UserName,
                        Email = userDetails.Email,
                        EmployerName = userDetails.Employer,
                        FullName = userDetails.FullName,
                        SSOFlag = userDetails.SSOFlag,
                        ValidationKey = userDetails.ValidationKey,
                        PreferedLanguage = userDetails.PreferedLanguage,
                        Legal_agreement = userDetails.Legal_agreement,
                        CountryCode = userDetails.CountryCode,
                        Continent = userDetails.Continent,
                        IsMFA = userDetails.IsMFA
                    };

                    UserConsentSettingsModel userConsentSettingsModel = await new APIConnector().GetConsentClientSettingsAsync(userDetails.UserName);

                    RegistrationDataModel registrationDataModel = new RegistrationDataModel()
                    {
                        RegisterUser = registerUser,
                        UserConsentSettings = userConsentSettingsModel,
                        IsRegistration = true
                    };

                    // The consent settings choose the registration flow: the V2 validation-key
                    // page only when the settings exist and NewConsentFormat is set, otherwise the
                    // original page, including when the settings call returns null.
                    if (userConsentSettingsModel != null && userConsentSettingsModel.NewConsentFormat)
                    {
                        Application.Current.MainPage = new NavigationPage(new RegistrationV2ValidationKeyPage(registrationDataModel));
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new RegistrationValidationKeyPage(registrationDataModel));
                    }
                }
                else
                {
                    SiteKey = SiteKeyImageFormation(userDetails.SiteKey);
                    Email = userDetails.Email;
                    // Stored here because the password step and the forgot-password command both
                    // read AdminSettings.User.
                    AdminSettings.User = userDetails;
                    IsUserEntryVisible = false;
                    // Focus is moved only when the login page is the current main page.
                    if (Application.Current.MainPage is LoginPage loginPage)
                    {
                        await loginPage.FocusPassword();
                    }
                }
            }
            else
            {
                await InitializeSSOLoginAsync(userDetails);
            }
        }

        /// <summary>
        /// Clears any stored password first, since SSO logins do not use one. It needs the login
        /// URL, client id and redirect URI; a missing value ends in the login-failed alert. The
        /// login URL picks Azure authentication or a generic OIDC flow. Both then call
        /// VerifyPasswordHelper; if that fails, the provider session is logged out and all settings
        /// and preferences are cleared.
        /// </summary>
        private async Task InitializeSSOLoginAsync(UserModel userDetails)
        {
            PreferencesHelper.AuthenticationData = null;
            if (userDetails.SSOMobile_LoginUrl != null && userDetails.SSOMobile_ClientId != null && userDetails.SSOMobile_RedirectLoginUri != null)
            {
                AdminSettings.User = userDetails;
                if (AdminSettings.SSOInfoModel == null)
                {
                    AdminSettings.SSOInfoModel = new SSOInfoModel();
                }

                // Microsoft Azure Authentication
                if (userDetails.SSOMobile_LoginUrl.ToLower().Contains("login.microsoftonline.com") || userDetails.SSOMobile_LoginUrl.ToLower().Contains("adfs"))
                {
                    PreferencesHelper.AzureFlag = true;
                    AdminSettings.IsAzure = true;
                    var azureAuthentication = new AzureAuthentication(userDetails, null);
                    if (await azureAuthentication.OnSignInAuthentication())
                    {
                        // Provider sign-in alone does not log the user in; the server check
                        // through VerifyPasswordHelper must also complete.
                        StatusModel statusModel = await VerifyPasswordHelper.InvokeVerifyPassword(false, null);
                        if (statusModel.Completed)
                        {
                            ((App)Application.Current).OnSuccessfulLogin(AdminSettings.User, false, false);
                            PushNotificationHandler.AddDeviceApiAsync();
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Alert, statusModel.ErrorMessage, "OK");
                            // The logout is queued on the main thread, while the clearing below
                            // runs right away, so the stored settings may be gone before the
                            // logout starts.
                            MainThread.BeginInvokeOnMainThread(() => { new AzureAuthentication(userDetails, null).LogoutAzureAsync(); });
                            AdminSettings.ClearAllSettings();
                            PreferencesHelper.ClearAll();
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Unable_to_validate_login);
                    }
                }

                else
                {
                    #region OIDC Login

                    // The OIDC path also needs a logout redirect URI, so that a failed
                    // verification can sign the user out of the provider.
                    if (userDetails.SSOMobile_RedirectLogoutUri != null)
                    {
                        PreferencesHelper.AzureFlag = false;
                        AdminSettings.IsAzure = false;
                        var ssoAuthentication = App.SSOAuthentication;
                        ssoAuthentication.InitializeOIDCClient(userDetails);
                        var result = await ssoAuthentication.LoginAsync();
                        // The busy flag is set only after the browser sign-in returns, so no
                        // spinner shows while the provider page is open; the alert helpers clear
                        // it again on failure.
                        IsPageBusy = true;

                        if (result != null)
                        {
                            var ssoLoginResult = ssoAuthentication.ProcessSSOLoginResult(result, userDetails);
                            if (ssoLoginResult.Successful)
                            {
                                StatusModel statusModel = await VerifyPasswordHelper.InvokeVerifyPassword(false, null);
                                if (statusModel.Completed)
                                {
                                    ((App)Application.Current).OnSuccessfulLogin(AdminSettings.User, false, false);
                                    PushNotificationHandler.AddDeviceApiAsync();
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, statusModel.ErrorMessage, "OK");
                                    MainThread.BeginInvokeOnMainThread(() => { ssoAuthentication.LogoutSSO(); });
                                    AdminSettings.ClearAllSettings();
                                    PreferencesHelper.ClearAll();
                                }
                            }
                            else
                            {
                                AlertOnMainThread(ssoLoginResult.ErrorMessage);
                            }
                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Login_failed);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Login_failed);
                    }

                    #endregion
                }
            }
            else
            {
                AlertOnMainThread(AppResources.Login_failed);
            }
        }

        /// <summary>
        /// Safe to call from any thread; IsPageBusy is cleared only after the user dismisses the
        /// alert, so the spinner stays visible until then.
        /// </summary>
        private void AlertOnMainThread(string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                IsPageBusy = false;
            });
        }

        #endregion
    }
}
