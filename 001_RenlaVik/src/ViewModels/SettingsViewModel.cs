using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using RenlaVik.Helpers;
using RenlaVik.Resx;
using RenlaVik.Settings;
using RenlaVik.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// View model for the settings page: the app language (kept in preferences), unlocking with
    /// the biometric sensor, and the ways to the profile, the password change and the logout.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        #region --Interface Properties--

        private string _biometricTitle;
        public string BiometricTitle
        {
            get => _biometricTitle;
            set
            {
                _biometricTitle = value;
                NotifyPropertyChanged("BiometricTitle");
            }
        }

        private string _biometricDescription;
        public string BiometricDescription
        {
            get => _biometricDescription;
            set
            {
                _biometricDescription = value;
                NotifyPropertyChanged("BiometricDescription");
            }
        }

        /// <summary>
        /// Zero height keeps the biometric row collapsed until the sensor has answered.
        /// </summary>
        private GridLength _biometricHeight = 0;
        public GridLength BiometricHeight
        {
            get => _biometricHeight;
            set
            {
                _biometricHeight = value;
                NotifyPropertyChanged("BiometricHeight");
            }
        }

        private bool _isBiometricVisible;
        /// <summary>
        /// Shown only when the device has a biometric sensor.
        /// </summary>
        public bool IsBiometricVisible
        {
            get => _isBiometricVisible;
            set
            {
                _isBiometricVisible = value;
                NotifyPropertyChanged("IsBiometricVisible");
            }
        }

        private bool _isToggleOn;
        /// <summary>
        /// Biometric unlock. Turning it on asks the sensor first and stays off when the sensor
        /// does not pass; turning it off needs nothing.
        /// </summary>
        public bool IsToggleOn
        {
            get => _isToggleOn;
            set
            {
                // Setting the same value does nothing, so a binding that writes the value back
                // does not start another sensor prompt.
                if (_isToggleOn == value)
                {
                    return;
                }
                _isToggleOn = value;
                NotifyPropertyChanged("IsToggleOn");
                if (value)
                {
                    // Not awaited: the switch shows on while the sensor prompt is open, and the
                    // preference is written only once the prompt ends.
                    EnableBiometricAsync();
                }
                else
                {
                    // Turning it off is kept at once, with no sensor check.
                    PreferencesHelper.IsFingerEnabled = false;
                }
            }
        }

        private GridLength _changePasswordHeight;
        public GridLength ChangePasswordHeight
        {
            get => _changePasswordHeight;
            set
            {
                _changePasswordHeight = value;
                NotifyPropertyChanged("ChangePasswordHeight");
            }
        }

        private bool _isChangePasswordVisible;
        /// <summary>
        /// Users who sign in with their company's single sign-on have no password here.
        /// </summary>
        public bool IsChangePasswordVisible
        {
            get => _isChangePasswordVisible;
            set
            {
                _isChangePasswordVisible = value;
                NotifyPropertyChanged("IsChangePasswordVisible");
            }
        }

        private List<string> _preferredLanguageList;
        public List<string> PreferredLanguageList
        {
            get => _preferredLanguageList;
            set
            {
                _preferredLanguageList = value;
                NotifyPropertyChanged("PreferredLanguageList");
            }
        }

        private string _selectedPreferredLanguage;
        public string SelectedPreferredLanguage
        {
            get => _selectedPreferredLanguage;
            set
            {
                _selectedPreferredLanguage = value;
                NotifyPropertyChanged("SelectedPreferredLanguage");
            }
        }

        private int _indexLanguageValue = -1;
        /// <summary>
        /// The language picked (its place in PreferredLanguageList): the app switches to it and
        /// keeps it as the preferred app language.
        /// </summary>
        public int IndexLanguageValue
        {
            get => _indexLanguageValue;
            set
            {
                _indexLanguageValue = value;
                NotifyPropertyChanged("IndexLanguageValue");
                // The range is checked against LanguageCodes but PreferredLanguageList is indexed
                // too, so both must keep the same length. An index outside the range, such as -1,
                // is stored and changes nothing else.
                if (value >= 0 && value < LanguageCodes.Length)
                {
                    SelectedPreferredLanguage = PreferredLanguageList[value];
                    SetAppLanguage(LanguageCodes[value]);
                }
            }
        }

        private bool _isLangaugeSelectVisible;
        public bool IsLangaugeSelectVisible
        {
            get => _isLangaugeSelectVisible;
            set
            {
                _isLangaugeSelectVisible = value;
                NotifyPropertyChanged("IsLangaugeSelectVisible");
            }
        }

        private GridLength _langaugeSelectHeight;
        public GridLength LangaugeSelectHeight
        {
            get => _langaugeSelectHeight;
            set
            {
                _langaugeSelectHeight = value;
                NotifyPropertyChanged("LangaugeSelectHeight");
            }
        }

        private string _logoutWarning;
        public string LogoutWarning
        {
            get => _logoutWarning;
            set
            {
                _logoutWarning = value;
                NotifyPropertyChanged("LogoutWarning");
            }
        }

        public ICommand ChangePasswordClicked { get; private set; }
        public ICommand LanguageClicked { get; private set; }
        public ICommand SelectUserProfileCommand { get; private set; }
        public ICommand LogoOutSelectedCommand { get; private set; }

        #endregion

        /// <summary>
        /// The app's languages, in the order of PreferredLanguageList.
        /// </summary>
        static readonly string[] LanguageCodes = { LanguageKey.en.ToString(), LanguageKey.es.ToString(), LanguageKey.fr.ToString() };

        #region --Constructor--

        public SettingsViewModel()
        {
            ChangePasswordClicked = new Command(ExecuteChangePasswordClicked);
            LanguageClicked = new Command(ExecuteLanguageClicked);
            SelectUserProfileCommand = new Command(ExecuteSelectUserProfileCommand);
            LogoOutSelectedCommand = new Command(ExecuteLogoOutSelectedCommand);

            // Same order and length as LanguageCodes.
            PreferredLanguageList = new List<string> { "English", "Spanish", "French" };
            IsLangaugeSelectVisible = true;
            LangaugeSelectHeight = 70;
            // A stored language missing from LanguageCodes, or none at all, falls back to the
            // first entry, English.
            var languageIndex = Array.IndexOf(LanguageCodes, PreferencesHelper.PreferredAppLanguage);
            // The field is set, not the property, so opening the page neither switches the culture
            // nor writes the preference.
            _indexLanguageValue = languageIndex < 0 ? 0 : languageIndex;
            SelectedPreferredLanguage = PreferredLanguageList[_indexLanguageValue];

            // With no signed-in user the row is hidden.
            IsChangePasswordVisible = AdminSettings.User != null && !AdminSettings.User.SSOFlag;
            // The row collapses to zero height when hidden.
            ChangePasswordHeight = IsChangePasswordVisible ? 70 : 0;

            // The field, not the property, so opening the page does not start the sensor prompt.
            _isToggleOn = PreferencesHelper.IsFingerEnabled;
            BiometricDescription = AppResources.Unlock_the_app_with_biometrics_instead_of_your_password;
            LogoutWarning = AppResources.You_will_need_your_user_name_and_password_to_sign_in_again;
            // Not awaited: the biometric row appears once the sensor has answered.
            UpdateBiometricViewAsync();
        }

        #endregion

        #region --Methods--

        private async Task UpdateBiometricViewAsync()
        {
            try
            {
                // With no sensor, or when the check throws, the row stays hidden at zero height.
                if (await CrossFingerprint.Current.IsAvailableAsync(true))
                {
                    var authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                    // Face unlock gets the biometric title. Every other type gets the fingerprint
                    // one.
                    BiometricTitle = authenticationType == AuthenticationType.Face ? AppResources.Use_Biometric_to_login : AppResources.Use_Fingerprint_to_login;
                    IsBiometricVisible = true;
                    BiometricHeight = 110;
                }
                else
                {
                    IsBiometricVisible = false;
                    BiometricHeight = 0;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The sensor must pass before biometric unlock is kept on; otherwise the switch goes back
        /// off.
        /// </summary>
        private async void EnableBiometricAsync()
        {
            // Starts false, so a prompt that throws leaves biometric unlock off.
            bool isAuthenticated = false;
            try
            {
                var request = new AuthenticationRequestConfiguration(AppResources.Authenticate, AppResources.Authenticate_to_access_WorkMatters);
                var result = await CrossFingerprint.Current.AuthenticateAsync(request);
                isAuthenticated = result.Authenticated;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            // Written whatever the outcome, replacing any earlier value.
            PreferencesHelper.IsFingerEnabled = isAuthenticated;
            if (!isAuthenticated)
            {
                // The field, not the property, so going back off does not run the setter again.
                // The preference is already false.
                _isToggleOn = false;
                NotifyPropertyChanged("IsToggleOn");
            }
        }

        /// <summary>
        /// Shows the app in the language and keeps it for the next start.
        /// </summary>
        private void SetAppLanguage(string languageCode)
        {
            try
            {
                // Stored before the culture is built, so the code is kept even if GetCultureInfo
                // throws.
                PreferencesHelper.PreferredAppLanguage = languageCode;
                LocalizationResourceManager.Current.CurrentCulture = CultureInfo.GetCultureInfo(languageCode);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The command parameter is the picker, and focusing it opens its list.
        /// </summary>
        private void ExecuteLanguageClicked(object obj)
        {
            if (obj is Picker picker)
            {
                picker.Focus();
            }
        }

        private async void ExecuteChangePasswordClicked()
        {
            await PushPageAsync(new ChangePasswordPage());
        }

        private async void ExecuteSelectUserProfileCommand()
        {
            await PushPageAsync(new UserProfilePage());
        }

        private async void ExecuteLogoOutSelectedCommand()
        {
            try
            {
                // True only when Logout, the accept button, is tapped.
                if (await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.LogoutAlert, AppResources.Logout, AppResources.cancel))
                {
                    await ((App)Application.Current).Logout(false);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion
    }
}
