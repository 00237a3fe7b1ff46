using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using RenlaVik.Views.Registration;
using RenlaVik.Views.Testing;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Registration
{
    /// <summary>
    /// Registeration validation key view model
    /// </summary>
    /// <seealso cref="RenlaVik.ViewModels.BaseViewModel" />
    public class RegistrationValidationKeyViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets a value indicating whether this instance is terms checked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is terms checked; otherwise, <c>false</c>.
        /// </value>
        private bool _isTermsChecked;
        /// <summary>
        /// if checkbox valid
        /// </summary>
        private bool _isCheckBoxError;
        /// <summary>
        /// The validationkey
        /// </summary>
        private string _validationKey;

        /// <summary>
        /// if page is busy
        /// </summary>
        private bool _isPageBusy;
        /// <summary>
        /// if validation key is required
        /// </summary>
        private bool _isValidationKeyRequired;
        /// <summary>
        /// height of the validation key
        /// </summary>
        private int _validationKeyRowHeight;

        /// <summary>
        /// if HIPAA Privacy is visible for US
        /// </summary>
        private bool _isHIPAAPrivacyVisible;
        /// <summary>
        /// if CCPA Addendum is visible for US
        /// </summary>
        private bool _isCCPAAddendumVisible;
        /// <summary>
        /// if GDPR Addendum is visible for EU
        /// </summary>
        private bool _isGDPRAddendumVisible;
        /// <summary>
        /// if PIPEDA Addendum is visible for CA
        /// </summary>
        private bool _isPIPEDAVisible;
        /// <summary>
        /// Hidden until consent HTML loads, so an empty web view is never shown.
        /// </summary>
        private bool _webViewVisible;
        private HtmlWebViewSource _htmlSource;

        /// <summary>
        /// navigation data to next page
        /// </summary>
        private RegistrationDataModel _registrationDataModel;
        /// <summary>
        /// consent data ( html content)
        /// </summary>
        private RegistrationConsentModel _registrationConsentData;
        /// <summary>
        /// if terms are checked or not
        /// </summary>
        public bool IsTermsChecked
        {
            get
            {
                return _isTermsChecked;
            }
            set
            {
                _isTermsChecked = value;
                NotifyPropertyChanged("IsTermsChecked");
            }
        }
        /// <summary>
        /// if checkbox is valid or not
        /// </summary>
        public bool IsCheckBoxError
        {
            get
            {
                return _isCheckBoxError;
            }
            set
            {
                _isCheckBoxError = value;
                NotifyPropertyChanged("IsCheckBoxError");
            }
        }
        /// <summary>
        /// The validationkey
        /// </summary>
        public string ValidationKey
        {
            get
            {
                return _validationKey;
            }
            set
            {
                _validationKey = value;
                NotifyPropertyChanged("ValidationKey");
            }
        }
        /// <summary>
        /// if page is busy or not
        /// </summary>
        public bool IsPageBusy
        {
            get
            {
                return _isPageBusy;
            }
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }
        /// <summary>
        /// if validation key is required or not
        /// </summary>
        public bool IsValidationKeyRequired
        {
            get
            {
                return _isValidationKeyRequired;
            }
            set
            {
                _isValidationKeyRequired = value;
                NotifyPropertyChanged("IsValidationKeyRequired");
            }
        }
        /// <summary>
        ///  height of the validation key
        /// </summary>
        public int ValidationKeyRowHeight
        {
            get
            {
                return _validationKeyRowHeight;
            }
            set
            {
                _validationKeyRowHeight = value;
                NotifyPropertyChanged("ValidationKeyRowHeight");
            }
        }
        /// <summary>
        /// if HIPAA Privacy is visible or not for US
        /// </summary>
        public bool IsHIPAAPrivacyVisible
        {
            get
            {
                return _isHIPAAPrivacyVisible;
            }
            set
            {
                _isHIPAAPrivacyVisible = value;
                NotifyPropertyChanged("IsHIPAAPrivacyVisible");
            }
        }
        /// <summary>
        /// if CCPA Addendum is visible or not for US
        /// </summary>
        public bool IsCCPAAddendumVisible
        {
            get
            {
                return _isCCPAAddendumVisible;
            }
            set
            {
                _isCCPAAddendumVisible = value;
                NotifyPropertyChanged("IsCCPAAddendumVisible");
            }
        }
        /// <summary>
        /// if GDPR Addendum is visible or not for EU
        /// </summary>
        public bool IsGDPRAddendumVisible
        {
            get
            {
                return _isGDPRAddendumVisible;
            }
            set
            {
                _isGDPRAddendumVisible = value;
                NotifyPropertyChanged("IsGDPRAddendumVisible");
            }
        }
        /// <summary>
        /// if PIPEDA is visible or not for CA
        /// </summary>
        public bool IsPIPEDAVisible
        {
            get
            {
                return _isPIPEDAVisible;
            }
            set
            {
                _isPIPEDAVisible = value;
                NotifyPropertyChanged("IsPIPEDAVisible");
            }
        }
        /// <summary>
        /// if webview is visible or not
        /// </summary>
        public bool WebViewVisible
        {
            get { return _webViewVisible; }
            set { _webViewVisible = value; NotifyPropertyChanged("WebViewVisible"); }
        }
        /// <summary>
        /// the html source of consent page
        /// </summary>
        public HtmlWebViewSource HTMLSource
        {
            get { return _htmlSource; }
            set { _htmlSource = value; NotifyPropertyChanged("HTMLSource"); }
        }
        /// <summary>
        /// Gets the validation key cancel clicked.
        /// </summary>
        /// <value>
        /// The validation key cancel clicked.
        /// </value>
        public ICommand ValidationKeyCancelClicked { get; private set; }
        /// <summary>
        /// Gets the validation key submit clicked.
        /// </summary>
        /// <value>
        /// The validation key submit clicked.
        /// </value>
        public ICommand ValidationKeySubmitClicked { get; private set; }
        
        /// <summary>
        /// Gets the on data privacy policy command.
        /// </summary>
        /// <value>
        /// The on data privacy policy command.
        /// </value>
        public ICommand OnDataPrivacyPolicyCommand { get; private set; }
        /// <summary>
        /// Gets the on GDPR addendum command.
        /// </summary>
        /// <value>
        /// The on GDPR addendum command.
        /// </value>
        public ICommand OnGDPRAddendumCommand { get; private set; }
        /// <summary>
        /// Gets the on CCPA addendum command.
        /// </summary>
        /// <value>
        /// The on CCPA addendum command.
        /// </value>
        public ICommand OnCCPAAddendumCommand { get; private set; }
        /// <summary>
        /// Gets the on HIPAA command.
        /// </summary>
        /// <value>
        /// The on HIPAA command.
        /// </value>
        public ICommand OnHIPAACommand { get; private set; }
        /// <summary>
        /// Gets the on PIPEDA command.
        /// </summary>
        /// <value>
        /// The on PIPEDA command.
        /// </value>
        public ICommand OnPIPEDACommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationValidationKeyViewModel" /> class.
        /// </summary>
        public RegistrationValidationKeyViewModel(RegistrationDataModel registrationData) 
        {
            IsCheckBoxError = false;
            WebViewVisible = false;
            _registrationDataModel = registrationData;
            // A registration key is asked for only on first sign-up; on sign-in the user only
            // re-accepts consent.
            IsValidationKeyRequired = _registrationDataModel.IsRegistration;
            if (IsValidationKeyRequired)
            {
                // A taller row leaves room for the key entry; 20 keeps only a small gap when the
                // entry is hidden.
                ValidationKeyRowHeight = 75;
            }
            else
            {
                ValidationKeyRowHeight = 20;
            }
            // Continent is checked before country, so an EU user sees only GDPR whatever the
            // country code; every user who is neither EU nor CA falls into the HIPAA/CCPA branch.
            if (_registrationDataModel.RegisterUser.Continent == "EU") 
            {
                IsHIPAAPrivacyVisible = false;
                IsCCPAAddendumVisible = false;
                IsGDPRAddendumVisible = true;
                IsPIPEDAVisible = false;
            }
            else if(_registrationDataModel.RegisterUser.CountryCode == "CA")
            {
                IsHIPAAPrivacyVisible = false;
                IsCCPAAddendumVisible = false;
                IsGDPRAddendumVisible = false;
                IsPIPEDAVisible = true;
            }
            else
            {
                IsHIPAAPrivacyVisible = true;
                IsCCPAAddendumVisible = true;
                IsGDPRAddendumVisible = false;
                IsPIPEDAVisible = false;
            }
            ValidationKeyCancelClicked = new Xamarin.Forms.Command(ExecuteValidationKeyCancelClickedCommand);
            ValidationKeySubmitClicked = new Xamarin.Forms.Command(ExecutValidationKeySubmitClickedCommandAsync);
            OnDataPrivacyPolicyCommand = new Xamarin.Forms.Command<string>((item) => ExecuteOnPolicyCommand(AppResources.Data_Privacy_Policy, AdminSettings.DataPrivacyPolicyUrl));
            OnHIPAACommand = new Xamarin.Forms.Command<string>((item) => ExecuteOnPolicyCommand(AppResources.HIPAA_Privacy_Practices, AdminSettings.HIPAAPrivacyPracticesUrl));
            OnCCPAAddendumCommand = new Xamarin.Forms.Command<string>((item) => ExecuteOnPolicyCommand(AppResources.CCPA_Addendum, AdminSettings.CCPAAddendumUrl));
            OnGDPRAddendumCommand = new Xamarin.Forms.Command<string>((item) => ExecuteOnPolicyCommand(AppResources.GDPR_Addendum, AdminSettings.GDPRAddendumUrl));
            // PIPEDA uses a fixed title and not a resource string, so it is never translated.
            OnPIPEDACommand = new Xamarin.Forms.Command<string>((item) => ExecuteOnPolicyCommand("PIPEDA", AdminSettings.PIPEDAUrl));
            // Runs without being awaited: the consent text arrives later, and the submit button
            // can be tapped before the consent id is known.
            RegistrationConsentDetailsAsync();
        }

        /// <summary>
        /// Executes the on policy command.
        /// </summary>
        /// <param name="privacyName">The policy name.</param>
        /// <param name="url">The policy url.</param>
        private async void ExecuteOnPolicyCommand(string privacyName, string url)
        {
            Console.WriteLine(url??"");
            // Android shows the policy in an in-app page; other platforms open the system browser.
            if (Device.RuntimePlatform == "Android")
            {
                await PushPageAsync(new PrivacyDisplayPage(privacyName, url));
            }
            else
            {
                await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
            
        }

        /// <summary>
        /// Executes the  validation key submit clicked command async.
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecutValidationKeySubmitClickedCommandAsync(object obj)
        {
            // Registration checks the key and then asks for a security image; otherwise the
            // consent is signed straight away and the menu opens.
            if (_registrationDataModel.IsRegistration)
            {
                ValidateForRegistration();
            }
            else
            {
                //To Validate For SSO Validation
                await ValidateForSSOrConsentUpdateAsync();
            }
            Console.WriteLine("value"+ IsTermsChecked.ToString());
        }

        /// <summary>
        /// Executes the validation key cancel clicked command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExecuteValidationKeyCancelClickedCommand(object obj)
        {
            PreferencesHelper.UserNameSaved = null;
            Application.Current.MainPage = new RenlaVik.Views.LoginPage();
        }

        /// <summary>
        /// Validates for registration.
        /// </summary>
        private async void ValidateForRegistration()
        {
            // Trims spaces first so a key of only spaces counts as empty.
            if (ValidationKey != null)
            {
                ValidationKey = ValidationKey.Trim();
            }
            if (ValidationKey == null || ValidationKey == string.Empty)
            {
                // An empty key is allowed when no key is required and is still sent to
                // ValidateKey.
                if (IsValidationKeyRequired)
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.EnterRegistrationKey);
                    return;
                }
            }

            if (!IsTermsChecked)
            {
                // The agreement flag is reset on every refusal, so an earlier accept is not kept.
                _registrationDataModel.RegisterUser.Legal_agreement = false;
                AlertOnMainThread(AppResources.Accept_Consent, AppResources.Please_accept_the_consent_by_selecting_the_checkbox_below);
                return;
            }
            _registrationDataModel.RegisterUser.Legal_agreement = true;
            // The key goes to the server only after consent is accepted; a failed check has
            // already alerted and leaves the user on this page.
            if (await VerifyValidationKeyApiAsync())
            {
                var (shouldDislpayTestingConsent, testingStatus) = await ShouldDisplayTestingConsentAsync();
                _registrationDataModel.TestingConsentStatus = testingStatus;
                // Testing consent is shown only when a package exists and its consent is unsigned;
                // on error the flow goes on to the security image.
                if (shouldDislpayTestingConsent && _registrationDataModel.TestingConsentStatus != null)
                {
                    Application.Current.MainPage = new TestingConsentPage(_registrationDataModel);
                }
                else
                {
                    Application.Current.MainPage = new RegistrationSiteKeyPage(_registrationDataModel);
                }
            }
        }

        /// <summary>
        /// Shoulds the display testing consent async.
        /// </summary>
        /// <returns></returns>
        private async Task<(bool, TestingStatusModel)> ShouldDisplayTestingConsentAsync()
        {
            // hasError is always true here, so the reachability result alone decides the check.
            bool hasError = true;
            try
            {
                IsPageBusy = true;
                bool result = await new APIConnector().IsServerReachable();
                if (hasError & result && ConnectivityCheck.DoIHaveInternet())
                {
                    var testingStatus = await new APIConnector().EmployeesTestingPackageBasicAuthAsync(_registrationDataModel.RegisterUser.UserId, _registrationDataModel.RegisterUser.UserName, _registrationDataModel.RegisterUser.IsMFA);
                    if (testingStatus.HasTestingPackage && testingStatus.ConsentNotSigned)
                    {
                        // Any other outcome, including no package or signed consent, returns
                        // (false, null).
                        return (true, testingStatus);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(result);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the flow treats them as "no testing consent needed".
                AlertOnMainThread(AppResources.Error, AppResources.Error_occurred_while_saving_consent_status_Please_try_again);
                Crashes.TrackError(ex);
            }
            return (false, null);
        }

        /// <summary>
        /// Verifies the validation key API async.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> VerifyValidationKeyApiAsync()
        {
            // Turns busy on; only the alert and offline paths turn it off again, so a valid key
            // leaves the page busy while the next page loads.
            bool hasError = true;
            IsPageBusy = true;
            var result = await new APIConnector().IsServerReachable();
            if (hasError & result && ConnectivityCheck.DoIHaveInternet())
            {
                var isValidationKeyValid = await new APIConnector().ValidateKey(_registrationDataModel.RegisterUser, ValidationKey);
                if (isValidationKeyValid)
                {
                    // The key is copied to RegisterUser only once the server has accepted it.
                    _registrationDataModel.RegisterUser.ValidationKey = ValidationKey;
                    return true;
                }
                else
                {
                    // SSO users never typed a key, so they see a generic error and not "invalid
                    // registration key".
                    if (_registrationDataModel.RegisterUser.SSOFlag)
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Error_occurred_while_saving_consent_status_Please_try_again);
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Invalid_registration_key);
                    }
                    return false;
                }
            }
            else
            {
                ConnectivityCheck.DisplayNoConnectivityAlert(result);
                IsPageBusy = false;
            }
            return false;
        } 

        /// <summary>
        /// Validates for sso and consent update async.
        /// </summary>
        /// <returns></returns>
        private async Task ValidateForSSOrConsentUpdateAsync()
        {
            try
            {
                IsPageBusy = true;
                if (!IsTermsChecked)
                {
                    _registrationDataModel.RegisterUser.Legal_agreement = false;
                    AlertOnMainThread(AppResources.Accept_Consent, AppResources.Please_accept_the_consent_by_selecting_the_checkbox_below);
                    return;
                }
                _registrationDataModel.RegisterUser.Legal_agreement = true;

                // Non-SSO sign-in skips the key check and goes straight to signing.
                var isKeyVliad = true;
                //To VerifyKey Only For SSO
                if (_registrationDataModel.RegisterUser.SSOFlag)
                {
                    if (!await VerifyValidationKeyApiAsync())
                        isKeyVliad = false;
                }

                var result = isKeyVliad;
                if (result)
                {
                    // Signing runs only after a valid key, so a failed check never records
                    // consent.
                    result = await SignConsentAsync();
                }
                if (result)
                {
                    // Send Consent Email
                    await callConsentEmailAsync();
                    var( shouldDislpayTestingConsent, testingStatus) = await ShouldDisplayTestingConsentAsync();
                    _registrationDataModel.TestingConsentStatus = testingStatus;
                    if (shouldDislpayTestingConsent && _registrationDataModel.TestingConsentStatus != null)
                    {
                        // The page is swapped on the main thread because this runs after awaits
                        // that may resume off it.
                        MainThread.BeginInvokeOnMainThread(() => { Application.Current.MainPage = new TestingConsentPage(_registrationDataModel); });

                    }
                    else
                    {
                        ((App)Application.Current).ShowMenuPage(true);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertOnMainThread(AppResources.Error, AppResources.Error_occurred_while_saving_consent_status_Please_try_again);
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Signs the consent async.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SignConsentAsync()
        {
            bool hasError = true;
            try
            {
                var result = await new APIConnector().IsServerReachable();
                if (hasError & result && ConnectivityCheck.DoIHaveInternet())
                {
                    // Uses the logged-in user's id from AdminSettings, not RegisterUser; a missing
                    // or non-numeric id throws and is caught below.
                    var isConsentSigned = await new APIConnector().SignConsentAsync(_registrationConsentData.ConsentId,long.Parse(AdminSettings.User.UserId));
                    if (isConsentSigned)
                        return true;
                    else
                        AlertOnMainThread(AppResources.Error, AppResources.Error_occurred_while_saving_consent_status_Please_try_again);
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(result);
                }
                return false;
            }
            catch (Exception ex)
            {
                AlertOnMainThread(AppResources.Error, AppResources.Error_occurred_while_saving_consent_status_Please_try_again);
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// calls the consent email API
        /// </summary>
        /// <returns></returns>
        private async Task<bool> callConsentEmailAsync()
        {
            // Saves the accepted agreement locally so the stored user matches the server before
            // the email goes out.
            if (AdminSettings.User != null)
            {
                AdminSettings.User.Legal_agreement = true;
                PreferencesHelper pref = new PreferencesHelper();
                pref.SetUserDetails(AdminSettings.User);
            }

            return await new APIConnector().SendConsentEmailV1Async(_registrationDataModel.RegisterUser);
        }

        private void AlertOnMainThread(string title, string message)
        {
            // Alerts are marshalled to the main thread because callers may run after awaits off
            // it; busy is cleared only after the user dismisses the alert.
            MainThread.BeginInvokeOnMainThread(async() =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
                IsPageBusy = false;
            });
        }
        
        /// <summary>
        /// Registrations the consent details async.
        /// </summary>
        private async void RegistrationConsentDetailsAsync()
        {
            // hasError is always true here, so only reachability and internet decide whether the
            // download runs.
            bool hasError = true;
            try
            {
                IsPageBusy = true;
                var result = await new APIConnector().IsServerReachable();
                if (hasError & result && ConnectivityCheck.DoIHaveInternet())
                {
                    _registrationConsentData = await new APIConnector().RegistrationConsentDetailsAsync(_registrationDataModel.RegisterUser.UserName);
                    if (LoadHtmlContent())
                    {
                        _registrationDataModel.RegisterUser.ConsentId = _registrationConsentData.ConsentId;
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Failed_to_download_the_consent_data_Please_try_again_later);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(result);
                    
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Always clears busy, even when loading fails, so the page does not stay locked.
                IsPageBusy = false;
            }
        }

        
        /// <summary>
        /// Returns false when there is no consent or its HTML is empty; the caller then shows a
        /// download error.
        /// </summary>
        private bool LoadHtmlContent()
        {
            try
            {
                if (_registrationConsentData != null && !string.IsNullOrEmpty(_registrationConsentData.HtmlTemplate))
                {
                    _registrationDataModel.RegisterUser.ConsentId = _registrationConsentData.ConsentId;
                    var htmlContent = _registrationConsentData.HtmlTemplate;
                    // Base text size: 14 on Android and others, 16 on iPad, 38 on iPhone, where
                    // the web view renders text smaller.
                    int fontSize = 14;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if(Device.Idiom == TargetIdiom.Tablet)
                        {
                            fontSize = 16;
                        }
                        else
                        {
                            fontSize = 38;
                        }
                    }
                    if(Application.Current.UserAppTheme == OSAppTheme.Dark)
                    {
                        System.Console.WriteLine("RegistrationValidationKeyViewModel - LoadHtmlContent - is dark "); 
                        htmlContent = UtilityHelper.FormatHtmlHeader(true, htmlContent, fontSize);
                    }
                    else
                    {
                        htmlContent = UtilityHelper.FormatHtmlHeader(false, htmlContent, fontSize);
                    }
                    // A new source object is assigned so the web view reloads; changing Html on
                    // the bound source alone would not notify.
                    HTMLSource = new HtmlWebViewSource();
                    HTMLSource.Html = htmlContent;
                    WebViewVisible = true;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the HTML with the new theme's header; before the consent is downloaded this
        /// does nothing.
        /// </summary>
        public override void OSThemeDidChange()
        {
            System.Console.WriteLine("Theme changed ");
            LoadHtmlContent();
        }
    }
}
