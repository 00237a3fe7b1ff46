/*
 * Collects a registration validation key, checks it with the API, and on success replaces the root
 * page with the consent page, passing the same RegistrationDataModel along. The key is required
 * only when the data model is a registration. On success the accepted key is stored on
 * RegisterUser. IsPageBusy is raised during verification and cleared either by the alert callback
 * or in the offline branch.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenlaVik.Helpers;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using RenlaVik.Views.WorkMatters.ConsentsV2;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Resx;
using RenlaVik.Models;
using Microsoft.IdentityModel.Tokens;

namespace RenlaVik.ViewModels.WorkMatters.ConsentsV2
{
    public class RegistrationV2ValidationKeyViewModel : BaseViewModel
    {

        string _validationKey;
        bool _isPageBusy;
        /// <summary>
        /// Copied from IsRegistration; when false, an empty key is not rejected locally and still
        /// goes to the API check.
        /// </summary>
        bool _isValidationKeyRequired;
        int _validationKeyRowHeight;
        RegistrationConsentModel _registrationConsentData;

        /// <summary>
        /// Shared model handed to RegistrationV2ConsentPage, which receives the accepted key on
        /// RegisterUser.
        /// </summary>
        RegistrationDataModel _registrationDataModel;

        public string ValidationKey
        {
            get { return _validationKey; }
            set
            {
                _validationKey = value;
                NotifyPropertyChanged("ValidationKey");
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

        public bool IsValidationKeyRequired
        {
            get { return _isValidationKeyRequired; }
            set
            {
                _isValidationKeyRequired = value;
                NotifyPropertyChanged("IsValidationKeyRequired");
            }
        }

        public int ValidationKeyRowHeight
        {
            get { return _validationKeyRowHeight; }
            set
            {
                _validationKeyRowHeight = value;
                NotifyPropertyChanged("ValidationKeyRowHeight");
            }
        }
        public ICommand CancelButtonCommand { get; private set; }
        public ICommand SubmitButtonCommand { get; private set; }

        public RegistrationV2ValidationKeyViewModel(RegistrationDataModel registrationData)
        {
            _registrationDataModel = registrationData;
            IsValidationKeyRequired = _registrationDataModel.IsRegistration;
            CancelButtonCommand = new Command(ExecuteCancelButtonCommand);
            SubmitButtonCommand = new Command(ExecutSubmitButtonCommand);
        }

        private void ExecutSubmitButtonCommand(object obj)
        {
            ValidateForRegistration();
        }

        /// <summary>
        /// Clears the saved user name and makes LoginPage the new root page, dropping the current
        /// stack.
        /// </summary>
        private void ExecuteCancelButtonCommand(object obj)
        {
            PreferencesHelper.UserNameSaved = null;
            Application.Current.MainPage = new LoginPage();

        }

        /// <summary>
        /// Trims before checking, so "  AB12 " is sent as "AB12" and a key of only spaces counts as
        /// empty.
        /// </summary>
        async void ValidateForRegistration()
        {

            if (ValidationKey != null)
            {
                ValidationKey = ValidationKey.Trim();
            }
            if (ValidationKey == null || ValidationKey == string.Empty)
            {
                if (IsValidationKeyRequired)
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.EnterRegistrationKey);
                    return;

                }
            }

            var responce = await VerifyValidationKeyApiAsync();
            if (responce)
            {
                // Wrapped in a NavigationPage so the consent page starts with its own navigation
                // stack.
                Application.Current.MainPage = new NavigationPage(new RegistrationV2ConsentPage(_registrationDataModel));
            }

        }

        /// <summary>
        /// Returns true only when the server is reachable, the device is online and the key is
        /// accepted. On success IsPageBusy stays set because the page is replaced; an invalid key
        /// clears it through the alert callback.
        /// </summary>
        async Task<bool> VerifyValidationKeyApiAsync()
        {
            bool _isServerReachable = true;
            IsPageBusy = true;
            _isServerReachable = await new APIConnector().IsServerReachable();

            if (_isServerReachable && ConnectivityCheck.DoIHaveInternet())
            {

                var result = await new APIConnector().ValidateKey(_registrationDataModel.RegisterUser, ValidationKey);
                if (result)
                {
                    _registrationDataModel.RegisterUser.ValidationKey = ValidationKey;
                    return true;
                }
                else
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.Invalid_registration_key);
                }
            }
            else
            {
                // IsPageBusy is cleared here directly.
                ConnectivityCheck.DisplayNoConnectivityAlert(_isServerReachable);
                IsPageBusy = false;
            }
            return false;
        }

        /// <summary>
        /// The busy flag is cleared only after the user dismisses the alert.
        /// </summary>
        void AlertOnMainThread(string title, string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
                IsPageBusy = false;
            });
        }
    }
}
