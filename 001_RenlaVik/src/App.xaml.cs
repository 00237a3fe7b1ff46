/*
 * Hosts the app's start-up, login routing, logout and lifecycle handling, with most state kept in
 * the static AdminSettings and PreferencesHelper stores. The constructors set up localization and
 * show the initial landing page, which also creates the _preferencesHelper that Logout and
 * OnResume later read. After a login, OnSuccessfulLogin picks fingerprint, remembered-password,
 * session or timeout handling. ShowMenuPage then refetches the user, checks consents and missing
 * details on the main thread, and shows the menu. Logout either signs out of Azure or SSO, or
 * clears data through ClearUserDetails and returns to LoginPage. OnSleep and OnResume use the
 * foreground flag and two public resume flags to decide whether to restart or show fingerprint
 * authentication.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RenlaVik.DataBase;
using RenlaVik.Helpers;
using RenlaVik.Resx;
using RenlaVik.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using RenlaVik.Models;
using RenlaVik.Settings;
using RenlaVik.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using System.Globalization;
using Newtonsoft.Json;
using RenlaVik.Models.Generic;
using RenlaVik.ViewModels;
using RenlaVik.Views.WorkMatters.OfflineSurey;
using Xamarin.CommunityToolkit.Helpers;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Views.WorkMatters.ConsentsV2;
using RenlaVik.Views.Registration;
using RenlaVik.Views.Testing;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace RenlaVik
{
    public partial class App : Application
    {
        #region Variable Declaration
        /// <summary>
        /// Initialize database
        /// </summary>
        static DataBaseHandler _database;

        /// <summary>
        /// The _preferences helper
        /// </summary>
        PreferencesHelper _preferencesHelper;

        /// <summary>
        /// The _SSO authentication

        /// </summary>
        static SSOAuthentication _SSOAuthentication;

        /// <summary>
        /// The _show time out alert
        /// </summary>
        bool _showTimeOutAlert;

        /// <summary>
        /// The application nav page
        /// </summary>
        public NavigationPage AppNavPage;

        /// <summary>
        /// The is application update compulsory server
        /// </summary>
        public bool IsAppUpdateCompulsoryServer;

        /// <summary>
        /// Set application version updates
        /// </summary>
        public float AppUpdateVersionServer;

        /// <summary>
        /// The is session time out
        /// </summary>
        public bool IsSessionTimeOut;

        /// <summary>
        /// When security changes are made then logout user.
        /// </summary>
        public bool IsSecurityChangeUpdate;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>The database.</value>
        public static DataBaseHandler Database
        {
            // The path is rebuilt and logged on every read, from LocalApplicationData and
            // AdminSettings.DatabaseFileName.
            get
            {
                //Set new Data Base File
                var documentsPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), AdminSettings.DatabaseFileName);

                System.Console.WriteLine("MainActivity - Adding Database - " + documentsPath);
                // The handler is created only on the first read. Later reads return that same
                // instance and do not use the freshly built path.
                if (_database == null)//check if the database exists.
                {
                    _database = new DataBaseHandler(documentsPath);
                }

                return _database;
            }
        }

        /// <summary>
        /// Child App will have to pass a UI component which we will use as UIParent object in PublicClientApplication.AcquireTokenAsync...
        /// This is a UIParent object for xamarin android/IOS, context activity / view controller instance
        /// </summary>
        public static object ParentWindow { get; set; }

        /// <summary>
        /// Gets the SSO authentication.
        /// </summary>
        /// <value>The SSO authentication.</value>
        public static SSOAuthentication SSOAuthentication
        {
            // This is a lazily created, shared instance. UserAlreadyExistOrNotAsync calls
            // InitializeOIDCClient on it before CheckIfUserLogedInAsync, and Logout calls
            // LogoutSSO on it.
            get
            {
                // The instance is created on the first access only. Every later caller gets the
                // same object.
                if (_SSOAuthentication == null)
                {
                    _SSOAuthentication = new SSOAuthentication();
                }

                return _SSOAuthentication;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="App" /> class.
        /// and initialize new database

        /// </summary>
        public App()
        {
            // InitializeComponent loads the XAML resources first. The culture handler is attached
            // before Init, so any culture change raised during Init reaches
            // CurrentPropertyChanged.
            InitializeComponent();
            LocalizationResourceManager.Current.PropertyChanged += CurrentPropertyChanged;
            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);
            // On Android the language comes from the platform ILanguageService. Other platforms
            // use the current culture name, for example "en-US".
            if (Device.RuntimePlatform == Device.Android)
            {
                AdminSettings.DeviceLanguage = DependencyService.Get<ILanguageService>().GetDeviceLanguage();
            }
            else
            {
                AdminSettings.DeviceLanguage = CultureInfo.CurrentCulture.ToString();
            }
            // VersionTracking.Track records the current app version and build for
            // Xamarin.Essentials, so version history queries work later.
            VersionTracking.Track();
            // This also creates _preferencesHelper. Logout and OnResume dereference that helper,
            // so every constructor has to reach this call.
            OpenInitialLandingPage();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="App" /> class.
        /// and initialize new database
        /// </summary>
        /// <param name="isNotification">if set to <c>true</c> [is notification].</param>
        public App(bool isNotification)
        {
            // The notification variant skips the device-language lookup and VersionTracking. It
            // stores the IsNotification flag before the landing page is shown.
            InitializeComponent();
            LocalizationResourceManager.Current.PropertyChanged += CurrentPropertyChanged;
            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);
            AdminSettings.IsNotification = isNotification;
            OpenInitialLandingPage();
        }
        #endregion

        #region Localized Translation Methods
        private void CurrentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This keeps AppResources.Culture in step with the localization manager, so resx
            // lookups return strings in the selected culture.
            AppResources.Culture = LocalizationResourceManager.Current.CurrentCulture;
        }
        #endregion
        #region Check User Session Methods
        /// <summary>
        /// Users Already Exist Or Not Async
        /// </summary>
        private async void UserAlreadyExistOrNotAsync()
        {
            try
            {
                //If System SSOFlag and user has not logged out from in app settings validate session
                if (AdminSettings.User.SSOFlag && !AdminSettings.SSOLogout)
                {
                    // Waits 2000 ms before validating the session.
                    await Task.Delay(2000);
                    // On the Azure path the session counts as valid only if at least one cached
                    // account comes back. A null or empty result is treated as invalid.
                    if (PreferencesHelper.AzureFlag)
                    {
                        var accounts = await new AzureAuthentication(AdminSettings.User).GetAllAccountAsync();
                        if (accounts == null ||
                            accounts.Count() <= 0)
                        {
                            // A forced re-login happens only while the app is in the foreground.
                            // If the app is backgrounded, an invalid session is left as it is.
                            if(AdminSettings.AppInForground)
                            {
                                // The alert is only queued on the main thread. Stored data is
                                // cleared next, then MainPage becomes LoginPage, so the alert may
                                // appear over the login page.
                                AlertOnMainThread(AppResources.Unable_validate_login_Please_login_again);
                                await ClearUserDetails();
                                MainPage = new LoginPage();
                            }
                        }
                    }
                    else
                    {
                        // On the OIDC path the shared client is initialized with the current user
                        // before the logged-in check runs.
                        SSOAuthentication.InitializeOIDCClient(AdminSettings.User);
                        var isLoggedIn = await SSOAuthentication.CheckIfUserLogedInAsync();
                        if (!isLoggedIn)
                        {
                            if (AdminSettings.AppInForground)
                            {
                                AlertOnMainThread(AppResources.Unable_validate_login_Please_login_again);
                                await ClearUserDetails();
                                MainPage = new LoginPage();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during validation is treated like a failed session. It is reported
                // to App Center and, in the foreground, forces a re-login.
                Crashes.TrackError(ex);
                if (AdminSettings.AppInForground)
                {
                    AlertOnMainThread(AppResources.Unable_validate_login_Please_login_again);
                    await ClearUserDetails();
                    MainPage = new LoginPage();
                }
            }
        }
        #endregion

        #region OnSuccessful Login Methods
        /// <summary>
        /// Checks if users missing details.
        /// </summary>
        /// <param name="userDetails">The user details.</param>
        private void CheckUsersMissingDetails(UserModel userDetails)
        {
            // If userDetails is null nothing happens. Otherwise the method either routes to
            // RequestMissingDetailsPage or copies AltPhone and continues to ShowMenuPage.
            try
            {
                if (userDetails != null)
                {
                    // Any missing value among AltPhone, AltEmail or TimezoneId triggers the
                    // prompt. A null or empty string counts as missing, and TimezoneId counts as
                    // missing when it is 0.
                    if (userDetails.AltPhone == null ||
                        userDetails.AltPhone.Equals("") ||
                        userDetails.AltEmail == null ||
                        userDetails.AltEmail.Equals("") ||
                        userDetails.TimezoneId == 0 ||
                        userDetails.TimezoneId.Equals(""))
                    {
                        // Here DoNotAsk_Email waives the prompt for all of those fields, not just
                        // email. Example: AltPhone is empty and DoNotAsk_Email is true, so the
                        // code falls through to the date-of-birth check.
                        if (!userDetails.DoNotAsk_Email)
                        {
                            MainPage = new RequestMissingDetailsPage();
                            return;
                        }

                    }
                    if (userDetails != null && userDetails.VaccinationRecordExists)
                    {
                        // A user with a vaccination record but an unset DOB (DateTime.MinValue) is
                        // always sent to the details page.
                        if (userDetails.DOB == DateTime.MinValue)
                        {
                            MainPage = new RequestMissingDetailsPage();
                            return;
                        }
                    }
                    AdminSettings.User.AltPhone = userDetails.AltPhone;
                    ShowMenuPage();
                }
            }
            catch(Exception ex)
            {
                // A failure here is reported, shown as a login failure, and followed by a logout
                // without the timeout alert.
                Crashes.TrackError(ex);
                AlertOnMainThread(AppResources.Login_failed);
                Logout(false);
            }
        }

        /// <summary>
        /// logout user for security changes
        /// </summary>
        private async void LogOutForSecurityChange()
        {
            // The logout waits until the user dismisses the alert. The flag is reset only after
            // logout finishes, so the next login is not forced out again.
            await Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Login_again_security_alert, "OK");
            await Logout(false);
            IsSecurityChangeUpdate = false;
        }
        /// <summary>
        /// Changes is pageBusy variable from viewmodel for 4 seconds
        /// </summary>
        /// <param name="loginViewModel">Login viewModel instance</param>
        /// <returns></returns>
        private async Task MakeIsLoginBusyAsync(LoginViewModel loginViewModel)
        {
            // Four seconds later this clears the busy indicator and the username on the login view
            // model. OnResume calls it on Android without awaiting.
            await Task.Delay(4000);
            loginViewModel.IsPageBusy = false; // indicate no progress
            loginViewModel.Username = null; // reset username
        }
        #endregion

        #region Util Methods
        private void AlertOnMainThread(string message)
        {
            // The alert is queued on the UI thread and the method returns at once without waiting
            // for dismissal. The alert uses whichever MainPage is current when the queued action
            // runs.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
            });
        }

        private async Task InvokeVerifyPasswordForRememberPassword()
        {
            bool IsReachable = true;
            try
            {
                // Verification runs only when both the server check and the internet check pass.
                // Otherwise the connectivity alert is told which check failed.
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (IsReachable && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var userName = AdminSettings.User.UserName;
                   
                    var authenticationData = PreferencesHelper.AuthenticationData;
                    
                    // Verification needs a stored user name and either saved authentication data
                    // or the SSO flag. Without these nothing happens and the current page stays.
                    if (userName != null && (authenticationData != null || AdminSettings.User.SSOFlag))
                    {
                        // On success the menu flow starts. On failure the data is cleared and
                        // LoginPage shows the returned error message.
                        var verifyPasswordResult = await VerifyPasswordHelper.InvokeVerifyPassword(false);
                        if (verifyPasswordResult.Completed)
                        {
                            ShowMenuPage();
                        }
                        else
                        {
                            await ShowLoginAfterLogout(verifyPasswordResult.ErrorMessage);
                        }
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only reported. No navigation or alert follows.
                Crashes.TrackError(ex);
            }
        }

        #endregion

        #region Override Methods
        /// <summary>
        /// Opens the initial landing page.
        /// </summary>
        public void OpenInitialLandingPage()
        {
            // Each call also replaces _preferencesHelper with a new instance. Logout and OnResume
            // read stored user details through that instance.
            MainPage = new Views.InitialLandingPage();
            _preferencesHelper = new PreferencesHelper();
        }

        /// <summary>
        /// Inits the app.
        /// </summary>
        public void InitApp()
        {
            // OnResume uses this to restart from the landing page.
            OpenInitialLandingPage();
        }

        #endregion

        #region AppNavPage async Methods
        /// <summary>
        /// make AppNavStack Null
        /// </summary>
        public void MakeAppNavStackNull()
        {            
            // With the stack cleared, the next ShowMenuPage builds a new MenuPage instead of
            // reusing the old navigation stack.
            AppNavPage = null;
        }

        /// <summary>
        /// Shows the menu page.
        /// </summary>
        public async void ShowMenuPage(bool shouldCheckConsent = true)
        {
            // The only successful exit is the return after the main-thread work is queued. A
            // missing user name, an invalid server user, no connectivity or an exception all fall
            // through to the login-failed alert and logout at the end.
            bool IsReachable = true;
            try
            {
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (IsReachable && isServerReachable && ConnectivityCheck.DoIHaveInternet()) //check for server reachable and internet
                {
                    if (!string.IsNullOrEmpty(AdminSettings.UserName))
                    {
                        var userName = AdminSettings.UserName;
                        // Fresh user info is fetched from the server using the stored user name.
                        var userDetails = await new APIConnector().FetchUserInfoAsync(userName);
                        if (userDetails != null && userDetails.UserId != null && userDetails.UserId != "")
                        {
                            // The fetched model replaces AdminSettings.User and is persisted, so
                            // the token and RT values from the current user are copied onto it
                            // first.
                            userDetails.Token = AdminSettings.User.Token;//in Case if parsing failed in fetch user method for old users
                            userDetails.RT = AdminSettings.User.RT;

                            AdminSettings.User = userDetails;
                            PreferencesHelper preference = new PreferencesHelper();
                            preference.SetUserDetails(userDetails);

                            // The rest runs on the main thread because it replaces MainPage. The
                            // outer method returns right after queuing this, so failures inside
                            // are handled by the inner catch, not the outer fallback.
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {

                                try
                                {
                                    if (shouldCheckConsent)
                                    {
                                        // The user's fields are packed into a RegisterUser so the
                                        // consent pages can be reused outside registration, as
                                        // IsRegistration is set to false.
                                        RegisterUser registerUser = new RegisterUser()
                                        {
                                            UserId = userDetails.UserId,
                                            UserName = userDetails.UserName,
                                            AdUser = userDetails.ADUser,
                                            Password = userDetails.Password,
                                            SiteKey = userDetails.SiteKey,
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
                                        var userConsentSettings = await new APIConnector().GetConsentClientSettingsAsync(userDetails.UserName);
                                        var registrationData = new RegistrationDataModel()
                                        {
                                            RegisterUser = registerUser,
                                            UserConsentSettings = userConsentSettings,
                                            IsRegistration = false
                                        };
                                        //Check and raise consent screen
                                        if (userConsentSettings != null && userConsentSettings.NewConsentFormat)
                                        {
                                            // With the new consent format,
                                            // RegistrationV2ConsentPage is shown only if the
                                            // server returns at least one consent. A null or empty
                                            // list falls through to the missing-details check.
                                            var consentList = await new APIConnector().GetConsentDetailsAsync(userDetails.UserName);
                                            if (consentList != null && consentList.Count > 0)
                                            {
                                                registrationData.RegistrationConsentList = consentList;
                                                MainPage = new NavigationPage(new RegistrationV2ConsentPage(registrationData));
                                                // Each early exit sets AppInForground to true before
                                                // returning, matching the normal path, so later
                                                // session checks can force a re-login.
                                                AdminSettings.AppInForground = true;
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            // With the old format, the validation-key page is
                                            // shown when RegistrationConsent is false or
                                            // Legal_agreement is not accepted. Example: the
                                            // settings are null and Legal_agreement is false, so
                                            // the validation-key page is shown.
                                            if ((userConsentSettings != null && !userConsentSettings.RegistrationConsent) ||
                                                !userDetails.Legal_agreement)
                                            {
                                                MainPage = new NavigationPage(new RegistrationValidationKeyPage(registrationData));
                                                AdminSettings.AppInForground = true;
                                                return;
                                            }
                                            if (userConsentSettings != null && userConsentSettings.RegistrationConsent)
                                            {
                                                // The testing consent page is shown only if the user
                                                // has a testing package whose consent is not signed.
                                                // Otherwise the flow continues to the details check.
                                                var testingConsentDetails = await new APIConnector().EmployeesTestingPackageBasicAuthAsync(userDetails.UserId, userDetails.UserName, userDetails.IsMFA);
                                                if (testingConsentDetails != null &&
                                                    testingConsentDetails.HasTestingPackage &&
                                                    testingConsentDetails.ConsentNotSigned) //Check if there is no testing consent add the integrate consent component and show it as popup
                                                {
                                                    registrationData.TestingConsentStatus = testingConsentDetails;
                                                    MainPage = new TestingConsentPage(registrationData);
                                                    AdminSettings.AppInForground = true;
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                    // Setting PreferredEmailEntryCheck skips this check. Otherwise
                                    // the prompt appears for an empty AltPhone, an empty AltEmail
                                    // unless DoNotAsk_Email, a TimezoneId of 0, or a vaccination
                                    // record without a DOB. Unlike CheckUsersMissingDetails,
                                    // DoNotAsk_Email waives only the email here.
                                    if (!AdminSettings.PreferredEmailEntryCheck &&
                                        (string.IsNullOrEmpty(userDetails.AltPhone) ||
                                        (string.IsNullOrEmpty(userDetails.AltEmail) &&
                                        !userDetails.DoNotAsk_Email) ||
                                        userDetails.TimezoneId == 0 ||
                                        (userDetails.VaccinationRecordExists == true &&
                                        userDetails.DOB == DateTime.MinValue)))
                                    {
                                        MainPage = new RequestMissingDetailsPage();
                                    }
                                    else
                                    {
                                        // Survey buttons are refreshed from the server before the
                                        // menu appears.
                                        await new APIConnector().UpdateSurveyButtonsAsync();
                                        // An existing navigation stack is reused so its pages are
                                        // kept. Otherwise a new MenuPage stack is created and
                                        // cached in AppNavPage.
                                        if (AppNavPage != null)
                                        {
                                            MainPage = AppNavPage;
                                        }
                                        else
                                        {
                                            AppNavPage = new NavigationPage(new MenuPage());
                                            MainPage = AppNavPage;
                                        }

                                        if (userDetails.SSOFlag && !AdminSettings.SSOLogout)
                                        {
                                            // For SSO users the session validation is started
                                            // without awaiting, so it runs after the menu is
                                            // already shown.
                                            UserAlreadyExistOrNotAsync();
                                        }
                                    }
                                    AdminSettings.AppInForground = true;
                                }
                                catch (Exception ex)
                                {
                                    // An inner failure queues two alerts, then logs out without
                                    // the timeout alert.
                                    AlertOnMainThread(AppResources.Error_occurred_while_validating_account_related_details);
                                    Crashes.TrackError(ex);
                                    AlertOnMainThread(AppResources.Login_failed);
                                    await Logout(false);
                                }
                            });
                            return;
                        }
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            // This is the fallback for every path that did not reach the queued main-thread work
            // above.
            AlertOnMainThread(AppResources.Login_failed);
            await Logout(false);
        }

        /// <summary>
        /// Called when [successful login].
        /// </summary>
        /// <param name="userDetails">The user details.</param>
        /// <param name="shouldShowFingerprint">if set to <c>true</c> [should show fingerprint].</param>
        /// <param name="shouldCallVerifyPassword">if set to <c>true</c> [should call verify password].</param>
        public async void OnSuccessfulLogin(UserModel userDetails, bool shouldShowFingerprint, bool shouldCallVerifyPassword)
        {
            // SSOLogout is cleared so later SSO session checks run. The user's identity is then
            // stored globally before any branch reads AdminSettings.User.
            AdminSettings.SSOLogout = false;
            AdminSettings.UserId = userDetails.UserId;
            AdminSettings.UserName = userDetails.UserName;
            AdminSettings.UserEmail = userDetails.Email;
            AdminSettings.User = userDetails;
            AdminSettings.UserSession = userDetails.UserSession;
            
            // The branches are tried in this order: fingerprint (when enabled and the caller
            // allows it), a remembered password, a still-valid session, and finally a timeout
            // logout.
            if (PreferencesHelper.IsFingerEnabled && shouldShowFingerprint)
            {
                // A pending security change logs out non-SSO users before the fingerprint page.
                // For SSO users the flag is simply cleared.
                if (IsSecurityChangeUpdate && !AdminSettings.User.SSOFlag)
                {
                    LogOutForSecurityChange();
                    return;
                }
                else
                {
                    IsSecurityChangeUpdate = false;
                }
                MainPage = new AuthenticationPage();
            }
            else if (PreferencesHelper.IsUserPasswordSaved)
            {
                // The remembered-password path ignores shouldCallVerifyPassword and
                // IsSecurityChangeUpdate.
                await InvokeVerifyPasswordForRememberPassword();
            }
            else if (LoginSessionHandler.IsUserSessionValid())
            {
                if (IsSecurityChangeUpdate && !AdminSettings.User.SSOFlag)
                {
                    LogOutForSecurityChange();
                    return;
                }
                else
                {
                    IsSecurityChangeUpdate = false;
                }
                //Invoke verify password if it is required
                if (shouldCallVerifyPassword)
                {
                    // A failed verification is routed through the security-change alert and
                    // logout, not through ShowLoginAfterLogout.
                    var verifyPasswordResult = await VerifyPasswordHelper.InvokeVerifyPassword(false);
                    if (verifyPasswordResult.Completed)
                    {
                        ShowMenuPage();
                    }
                    else
                    {
                        LogOutForSecurityChange();
                    }
                }
                else
                {
                    // Saved notifications for this user are handled before the menu is shown.
                    LoginSessionHandler.HandleSavedNotificationsFor(userDetails.UserId);
                    ShowMenuPage();
                }
            }
            else
            {
                // Setting IsSessionTimeOut makes ClearUserDetails keep the push device registered.
                // Logout(true) then leads to the session-timed-out alert on the non-SSO path.
                IsSessionTimeOut = true;
                Logout(true);
            }
        }

        #endregion

        #region Logout async Methods

        /// <summary>
        /// Logouts the specified show time out alert.
        /// </summary>
        /// <param name="showTimeOutAlert">if set to <c>true</c> [show time out alert].</param>
        public async Task Logout(bool showTimeOutAlert)
        {
            // The stored user details are read before anything is cleared, because the Azure
            // logout needs them. _preferencesHelper must already exist from
            // OpenInitialLandingPage.
            var userDetails = _preferencesHelper.GetUserDetails();
            // The flag is stored in a field because ShowLoginAfterLogout reads it later instead of
            // taking it as a parameter.
            _showTimeOutAlert = showTimeOutAlert;

            // For SSO users the provider logout is only queued on the main thread. This method
            // does not itself clear data or show LoginPage in that branch.
            if (_preferencesHelper.SSOFlag)
            {
                if (PreferencesHelper.AzureFlag)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // The Azure logout task is started without awaiting it.
                        new AzureAuthentication(userDetails).LogoutAzureAsync();
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SSOAuthentication.LogoutSSO();
                    });
                }
            }
            else
            {
                // Non-SSO users have their data cleared and see LoginPage, with the alert chosen
                // by the _showTimeOutAlert value set above.
                await ShowLoginAfterLogout();
            }
        }

        /// <summary>
        /// clear user details
        /// </summary>
        /// <returns></returns>

        public async Task ClearUserDetails()
        {
            bool IsReachable = true;
            try
            {
                // Local notifications are removed and the badge count is reset to 0.
                DependencyService.Get<INotificationManager>().ClearNotifications();
                DependencyService.Get<INotificationManager>().UpdateNotificationBadgeCount(0);
                //Delete device for Push Notifications
                if (!string.IsNullOrEmpty(PreferencesHelper.DeviceToken) &&
                    string.IsNullOrEmpty(PreferencesHelper.PreviousDeviceToken) &&
                    !IsSessionTimeOut && !IsSecurityChangeUpdate)
                {
                    // The device is unregistered from push only if a token exists, there is no
                    // previous token, and the logout is not caused by a timeout or a security
                    // change. Example: after a timeout IsSessionTimeOut is true, so the device
                    // stays registered.
                    DeleteDeviceParams apiparams = new DeleteDeviceParams()
                    {
                        UserId = AdminSettings.UserId,
                        PushNotificationToken = PreferencesHelper.DeviceToken
                    };
                    var isServerReachable = await new APIConnector().IsServerReachable();
                    if (IsReachable && isServerReachable && ConnectivityCheck.DoIHaveInternet()) //check for server reachable and internet
                    {
                        await new APIConnector().DeleteDevice(apiparams);
                    }
                    else
                    {
                        // When offline, an alert is shown but the clearing below still runs.
                        ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                    }
                }

                // Both setting stores are wiped and the timeout flag is reset. The cached
                // navigation stack is dropped so the next login builds a new menu.
                AdminSettings.ClearAllSettings();
                PreferencesHelper.ClearAll();
                IsSessionTimeOut = false;
                MakeAppNavStackNull();
            }
            catch (Exception ex)
            {
                // If an earlier step throws, the remaining clearing steps are skipped and only
                // this alert and the report follow.
                AlertOnMainThread(AppResources.Error_removing_app_session_data);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows the login after logout.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public async Task ShowLoginAfterLogout(string errorMessage = null)
        {
            // Data is cleared before the page switch. LoginPage is created only if it is not
            // already shown, so an existing login page keeps its state.
            await ClearUserDetails();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                //Show login page if login page is not already exists
                if (!(MainPage is LoginPage))
                {
                    MainPage = new LoginPage();
                }
                // The timeout alert takes priority, so only one alert is shown even if an
                // errorMessage is also passed.
                if (_showTimeOutAlert)
                {
                    AlertOnMainThread(AppResources.Session_timed_out);
                }
                else if (!string.IsNullOrEmpty(errorMessage))
                {
                    AlertOnMainThread(errorMessage);
                }
            });
        }

        #endregion

        /// <summary>
        /// check server error
        /// </summary>
        /// <returns></returns>
        public void ServerErrorShowMaintenance(bool IsServerError, MaintenanceDetailsModel maintenanceDetails = null)
        {
            // Queued on the main thread. The offline survey home page is shown only if the
            // maintenance view is not already visible, so repeated server errors do not stack
            // pages.
            MainThread.BeginInvokeOnMainThread(() =>
            {

                if (!MaintenanceModeHelper.MaintenanceVisible())
                {
                    MainPage = new NavigationPage(new OfflineSurveyHomePage(IsServerError, maintenanceDetails));
                }
            });
        }

        #region Lifecycle Methods
        /// <summary>
        /// When your application starts.
        /// </summary>
        protected override void OnStart()
        {
            // App Center starts with Analytics and Crashes, so the Crashes.TrackError calls
            // elsewhere are reported.
            AppCenter.Start("android=<android-app-secret>;" +
                     "ios=<ios-app-secret>",
                     typeof(Analytics), typeof(Crashes));
        }

        /// <summary>
        /// When your application sleeps (when your application enters the background).
        /// </summary>
        protected override void OnSleep()
        {
            // The background flag stops the session checks from forcing a re-login. The sleep time
            // is saved as a string in SendDateFormat for later session-timeout checks.
            AdminSettings.AppInForground = false;
            PreferencesHelper.SessionTimeOutStartDateTime = DateTime.Now.ToString(AdminSettings.SendDateFormat);
        }

        /// <summary>
        /// When your application resumes from the background.
        /// </summary>
        protected override void OnResume()
        {
            // Handle when your app resumes
            if (Device.RuntimePlatform == Device.Android)
            {
                // The device language is refreshed on Android in case it changed while the app was
                // in the background.
                AdminSettings.DeviceLanguage = DependencyService.Get<ILanguageService>().GetDeviceLanguage();
            }
            // While the default flag is set, Android always restarts from the landing page. iOS
            // restarts only when IsFromBackGroundiOS is true, because its resume event also fires
            // when an alert or action sheet is dismissed.
            if (IsDefaultBackgroundCall)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    InitApp();
                }
                else // Internaly when the app on resume event is firing while dismissing the alert box or action sheet.
                {
                    if (IsFromBackGroundiOS)
                    {
                        InitApp();
                    }
                }
            }
            else
            {
                // A user with a stored id and fingerprint enabled who resumes from the background
                // goes to AuthenticationPage, which is created only if it is not already shown. In
                // this branch the default flag is set back to true so the next resume takes the
                // restart path.
                if (_preferencesHelper.GetUserDetails().UserId != null && _preferencesHelper.GetUserDetails().UserId != "" && PreferencesHelper.IsFingerEnabled && (!AdminSettings.AppInForground))
                {
                    if (IsDefaultBackgroundCall)
                    {
                        if (!(MainPage is AuthenticationPage))
                        {
                            MainPage = new AuthenticationPage();
                        }
                    }
                    else
                    {
                        IsDefaultBackgroundCall = true;
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android, resuming onto the login page resets its busy state and username
                    // after four seconds. The call is not awaited.
                    if (MainPage is LoginPage loginPage)
                    {
                        if (loginPage.BindingContext is LoginViewModel loginViewModel)
                        {
                            MakeIsLoginBusyAsync(loginViewModel);
                        }
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// This public flag is read by OnResume. It starts true, so by default every Android resume
        /// restarts the app through InitApp.
        /// </summary>
        public bool IsDefaultBackgroundCall = true;
        /// <summary>
        /// On iOS, this flag decides whether a default resume restarts the app. It starts true.
        /// </summary>
        public bool IsFromBackGroundiOS = true; }
}
