using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// Asks after sign-in for the details App.ShowMenuPage found missing: the alternate phone,
    /// the alternate e-mail (unless the user asked not to be asked), the time zone and, when the
    /// user has vaccination records, the date of birth. Saved on the server, then on to the menu.
    /// </summary>
    public class RequestMissingDetailsViewModel : BaseViewModel
    {
        #region Members
        private string _altPhone;
        private string _altEmail;
        private bool _isDoNotAskEmail;
        /// <summary>
        /// Starts at today, which submit refuses, so a date of birth has to be picked before the
        /// form can be saved.
        /// </summary>
        private DateTime _dob = DateTime.Today;
        private List<string> _phoneCodeList;
        private string _selectedCountryPhoneCode;
        private List<TimeZoneModel> _timeZonesList;
        private TimeZoneModel _selectedTimeZone;
        private bool _isAltPhoneVisible;
        private bool _isAltEmailVisible;
        private bool _isTimeZoneVisible;
        private bool _isDOBVisible;
        private bool _isPageBusy;

        public string AltPhone
        {
            get { return _altPhone; }
            set
            {
                _altPhone = value;
                NotifyPropertyChanged("AltPhone");
            }
        }

        public string AltEmail
        {
            get { return _altEmail; }
            set
            {
                _altEmail = value;
                NotifyPropertyChanged("AltEmail");
            }
        }

        /// <summary>
        /// The user does not want to give an alternate e-mail; the server keeps the choice.
        /// </summary>
        public bool IsDoNotAskEmail
        {
            get { return _isDoNotAskEmail; }
            set
            {
                _isDoNotAskEmail = value;
                NotifyPropertyChanged("IsDoNotAskEmail");
            }
        }

        public DateTime DOB
        {
            get { return _dob; }
            set
            {
                _dob = value;
                NotifyPropertyChanged("DOB");
            }
        }

        /// <summary>
        /// Bound as the picker's upper limit, so no future date can be chosen. It is read again on
        /// each get, so it moves on past midnight.
        /// </summary>
        public DateTime MaximumDate
        {
            get { return DateTime.Today; }
        }

        /// <summary>
        /// Dial codes with their "+", lowest first.
        /// </summary>
        public List<string> PhoneCodeList
        {
            get { return _phoneCodeList; }
            set
            {
                _phoneCodeList = value;
                NotifyPropertyChanged("PhoneCodeList");
            }
        }

        public string SelectedCountryPhoneCode
        {
            get { return _selectedCountryPhoneCode; }
            set
            {
                _selectedCountryPhoneCode = value;
                NotifyPropertyChanged("SelectedCountryPhoneCode");
            }
        }

        public List<TimeZoneModel> TimeZonesList
        {
            get { return _timeZonesList; }
            set
            {
                _timeZonesList = value;
                NotifyPropertyChanged("TimeZonesList");
            }
        }

        public TimeZoneModel SelectedTimeZone
        {
            get { return _selectedTimeZone; }
            set
            {
                _selectedTimeZone = value;
                NotifyPropertyChanged("SelectedTimeZone");
            }
        }

        public bool IsAltPhoneVisible
        {
            get { return _isAltPhoneVisible; }
            set
            {
                _isAltPhoneVisible = value;
                NotifyPropertyChanged("IsAltPhoneVisible");
            }
        }

        public bool IsAltEmailVisible
        {
            get { return _isAltEmailVisible; }
            set
            {
                _isAltEmailVisible = value;
                NotifyPropertyChanged("IsAltEmailVisible");
            }
        }

        public bool IsTimeZoneVisible
        {
            get { return _isTimeZoneVisible; }
            set
            {
                _isTimeZoneVisible = value;
                NotifyPropertyChanged("IsTimeZoneVisible");
            }
        }

        public bool IsDOBVisible
        {
            get { return _isDOBVisible; }
            set
            {
                _isDOBVisible = value;
                NotifyPropertyChanged("IsDOBVisible");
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

        public ICommand OnSubmitClicked { get; private set; }
        #endregion

        #region Constructor
        public RequestMissingDetailsViewModel()
        {
            // With no stored user, every check runs on a fresh model instead of failing on null.
            UserModel user = AdminSettings.User ?? new UserModel();
            // Each field is asked for only when it is missing. A time zone id of 0 and a DOB of
            // DateTime.MinValue stand for "not set". The date of birth is asked only of users with
            // vaccination records.
            IsAltPhoneVisible = string.IsNullOrEmpty(user.AltPhone);
            IsAltEmailVisible = string.IsNullOrEmpty(user.AltEmail) && !user.DoNotAsk_Email;
            IsTimeZoneVisible = user.TimezoneId == 0;
            IsDOBVisible = user.VaccinationRecordExists && user.DOB == DateTime.MinValue;
            OnSubmitClicked = new Command(ExecuteSubmitCommand);
            // Not awaited from the constructor: the pickers fill in once the server answers, and
            // errors are tracked inside.
            LoadListsAsync();
        }
        #endregion

        #region Loading Methods
        /// <summary>
        /// The dial codes and time zones, when their field is asked for.
        /// </summary>
        private async void LoadListsAsync()
        {
            bool isValid = true;
            try
            {
                IsPageBusy = true;
                // The server is tried first, and the connectivity alert is told whether it
                // answered.
                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    // Only the lists for fields on screen are fetched. A fetch that returns
                    // nothing alerts but does not stop the other one.
                    if (IsAltPhoneVisible)
                    {
                        await GetPhoneCodesAsync();
                    }
                    if (IsTimeZoneVisible)
                    {
                        await GetTimeZonesAsync();
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(serverCheckPass);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        private async Task GetPhoneCodesAsync()
        {
            List<CountryPhoneCodeModel> response = await new APIConnector().GetPhoneCodes();
            if (response != null && response.Count > 0)
            {
                // Codes of zero or below and duplicates are dropped. The rest are sorted as
                // numbers, not text: 44, 1, 7, 1 gives "+1", "+7", "+44", where text order would
                // put "+44" before "+7".
                List<int> codes = response.Select(c => Convert.ToInt32(c.CountryPhoneCode)).Where(c => c > 0).Distinct().ToList();
                codes.Sort();
                PhoneCodeList = codes.Select(c => "+" + c).ToList();
                // The lowest code is preselected.
                SelectedCountryPhoneCode = PhoneCodeList[0];
            }
            else
            {
                AlertOnMainThread(AppResources.Unable_to_fetch_Phone_Codes_Please_try_again);
            }
        }

        private async Task GetTimeZonesAsync()
        {
            List<TimeZoneModel> response = await new APIConnector().GetTimezonesBearerAuthAsync();
            if (response != null && response.Count > 0)
            {
                TimeZonesList = response;
            }
            else
            {
                AlertOnMainThread(AppResources.Unable_to_fetch_Time_Zones_Please_try_again);
            }
        }
        #endregion

        #region Command Methods
        /// <summary>
        /// Checks the fields asked for, saves them and goes on to the menu; the check for missing
        /// details is not made again in this session.
        /// </summary>
        private async void ExecuteSubmitCommand()
        {
            bool isValid = true;
            try
            {
                string phone = null;
                if (IsAltPhoneVisible)
                {
                    // Trimmed back into the bound field, so the entry shows what is checked and
                    // sent.
                    AltPhone = AltPhone?.Trim();
                    // A number without a selected code is refused, because the two are sent
                    // joined.
                    if (!UtilityHelper.IsValidPhoneNumber(AltPhone) || SelectedCountryPhoneCode == null)
                    {
                        AlertOnMainThread(AppResources.Enter_valid_phone_with_country_code);
                        return;
                    }
                    // Joined with no separator: "+1" and "5550100" give "+15550100".
                    phone = SelectedCountryPhoneCode + AltPhone;
                }

                string email = null;
                // A user who ticks "do not ask" skips both e-mail checks. An empty address gets
                // its own message before the format check.
                if (IsAltEmailVisible && !IsDoNotAskEmail)
                {
                    AltEmail = AltEmail?.Trim();
                    if (string.IsNullOrEmpty(AltEmail))
                    {
                        AlertOnMainThread(AppResources.Email_Id_Required);
                        return;
                    }
                    if (!UtilityHelper.IsValidEmail(AltEmail))
                    {
                        AlertOnMainThread(AppResources.Invalid_Email_Id);
                        return;
                    }
                    email = AltEmail;
                }

                // Fields not asked for are sent as null, 0 and DateTime.MinValue, the same values
                // the constructor reads as missing.
                int timezoneId = 0;
                if (IsTimeZoneVisible)
                {
                    if (SelectedTimeZone == null || SelectedTimeZone.TimezoneId == null)
                    {
                        AlertOnMainThread(AppResources.Select_Time_Zone);
                        return;
                    }
                    timezoneId = SelectedTimeZone.TimezoneId.Value;
                }

                DateTime dob = DateTime.MinValue;
                if (IsDOBVisible)
                {
                    // Only the date part counts, and it must be before today. Today itself, the
                    // starting value, counts as not given.
                    if (DOB.Date >= DateTime.Today)
                    {
                        AlertOnMainThread(AppResources.DOB_Is_Required);
                        return;
                    }
                    dob = DOB.Date;
                }

                // Every field is checked before any network call, so a refused field costs no
                // round trip.
                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    // Busy is not cleared on success, because the page is left. AlertOnMainThread
                    // clears it on failure.
                    IsPageBusy = true;
                    // DoNotAskEmail is true only when the e-mail field was shown and the box was
                    // ticked.
                    UserPreferenceParams userPreference = new UserPreferenceParams()
                    {
                        PhonePrompt = phone,
                        UserId = AdminSettings.UserId,
                        TimezoneId = timezoneId,
                        AltEmail = email,
                        DoNotAskEmail = IsAltEmailVisible && IsDoNotAskEmail,
                        DOB = dob
                    };
                    bool isSaved = await new APIConnector().SaveUserPreferenceAsync(userPreference);
                    if (isSaved)
                    {
                        // Kept locally only after the server has saved it, along with the flag
                        // that stops the missing-details check for this session.
                        PreferencesHelper.doNotAsk_Email = userPreference.DoNotAskEmail;
                        AdminSettings.PreferredEmailEntryCheck = true;
                        ((App)Application.Current).ShowMenuPage(false);
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Failed_to_update_details);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(serverCheckPass);
                }
            }
            catch (Exception ex)
            {
                // Whatever step threw, the user sees the same failure alert.
                AlertOnMainThread(AppResources.Failed_to_update_details);
                Crashes.TrackError(ex);
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Posts to the main thread and returns at once, so callers return while the alert is still
        /// up. It also clears IsPageBusy, which every failure path relies on.
        /// </summary>
        private void AlertOnMainThread(string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                IsPageBusy = false;
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
            });
        }
        #endregion
    }
}
