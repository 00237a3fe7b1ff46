/*
 * Backs a user profile edit page. On construction it loads SMS eligibility, dial codes, countries,
 * time zones and the saved profile through APIConnector, then fills the bindable properties from
 * that profile so the page shows the stored values. Most editable setters call UserDataUpdated,
 * which compares the current selections with the loaded _userProfileModel and enables submit only
 * when something differs. Picking a different real country starts a state lookup, and the submit
 * command validates the inputs, sends a new UserProfileModel and, on success, switches the app
 * culture. Failed loads record a numeric code in _failedFunctionsList so the retry alert can rerun
 * only those loaders, while _alertVisible keeps a second alert from opening over the first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    public class UserProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Filled from AdminSettings.User.FullName once the profile loads. UserDataUpdated never
        /// reads it, so changing it does not affect the submit button.
        /// </summary>
        public string UserDisplayName
        {
            get
            {
                return _userDisplayName;
            }
            set
            {
                _userDisplayName = value;
                NotifyPropertyChanged(nameof(UserDisplayName));
            }
        }
        /// <summary>
        /// The field is stored before UserDataUpdated runs because that method reads PreferredEmail
        /// to compare it with the saved email. The notification follows, so the bound entry and the
        /// submit state update together.
        /// </summary>
        public string PreferredEmail
        {
            get
            {
                return _preferredEmail;
            }
            set
            {
                _preferredEmail = value;
                UserDataUpdated();
                NotifyPropertyChanged(nameof(PreferredEmail));
            }
        }

        /// <summary>
        /// Holds only the local ten-digit part of the number. The dial code lives in
        /// SelectedCountryPhoneCode, and the two are joined both when compared with the saved
        /// PreferredContactDB and when saved.
        /// </summary>
        public string PreferredPhone
        {
            get
            {
                return _preferredPhone;
            }
            set
            {
                _preferredPhone = value;
                UserDataUpdated();
                NotifyPropertyChanged(nameof(PreferredPhone));
            }
        }

        public string Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
               
                NotifyPropertyChanged(nameof(Language));
            }
        }

        /// <summary>
        /// Dial codes as strings with a leading "+", in numeric order, built by GetPhoneCodeAsync.
        /// GetPhoneCodeAsync sets it to null while it reloads, so readers such as
        /// GetUserProfileAsync check for null before indexing it.
        /// </summary>
        public ObservableRangeCollection<string> PhoneCodeList
        {
            get
            {
                return _phoneCodeList;
            }
            set
            {
                _phoneCodeList = value;
                NotifyPropertyChanged(nameof(PhoneCodeList));
            }
        }

        /// <summary>
        /// Countries from GetCountriesAsync. GetUserProfileAsync searches this list by CountryCode
        /// to restore the saved country, and the submit command indexes it with
        /// IndexCountryNameValue when no country object is selected.
        /// </summary>
        public ObservableRangeCollection<CountryPhoneCodeModel> CountryList
        {
            get
            {
                return _countryList;
            }
            set
            {
                _countryList = value;
                NotifyPropertyChanged(nameof(CountryList));
            }
        }

        /// <summary>
        /// Fixed four-entry list set in the constructor. GetUserProfileAsync selects from it by
        /// position (0 placeholder, 1 "en", 2 "es", 3 "fr"), so reordering it changes which
        /// language is restored.
        /// </summary>
        public List<CountryPhoneCodeModel> LanguageList
        {
            get
            {
                return _languageList;
            }
            set
            {
                _languageList = value;
                NotifyPropertyChanged(nameof(LanguageList));
            }
        }

        public string CountryLanguage
        {
            get
            {
                return _countryLanguage;
            }
            set
            {
                _countryLanguage = value;
                NotifyPropertyChanged(nameof(CountryLanguage));
            }
        }

        public string CountryPhoneCode
        {
            get
            {
                return _countryPhoneCode;
            }
            set
            {
                _countryPhoneCode = value;
                NotifyPropertyChanged(nameof(CountryPhoneCode));
            }
        }

        public string CountryName
        {
            get
            {
                return _countryName;
            }
            set
            {
                _countryName = value;
                NotifyPropertyChanged(nameof(CountryName));
            }
        }

        /// <summary>
        /// Dial code such as "+12", chosen in the picker or split off the saved number by
        /// GetUserProfileAsync. It is compared and saved as a prefix of PreferredPhone.
        /// </summary>
        public string SelectedCountryPhoneCode
        {
            get
            {
                return _selectedCountryPhoneCode;
            }
            set
            {
                _selectedCountryPhoneCode = value;
                UserDataUpdated();
                NotifyPropertyChanged(nameof(SelectedCountryPhoneCode));
            }
        }
        /// <summary>
        /// UserDataUpdated compares this item's LanguageCode with the saved PreferedLanguage. The
        /// submit command also reads LanguageCode from it without a null check, so something must
        /// be selected before submit runs.
        /// </summary>
        public CountryPhoneCodeModel SelectedLanguageItem
        {
            get
            {
                return _selectedLanguageItem;
            }
            set
            {
                _selectedLanguageItem = value;
                UserDataUpdated();
                NotifyPropertyChanged(nameof(SelectedLanguageItem));
            }
        }
        /// <summary>
        /// Setting a country also refreshes the CountryName label and may start loading that
        /// country's states. The new value is assigned before UserDataUpdated runs, so the
        /// comparison sees it.
        /// </summary>
        public CountryPhoneCodeModel SelectedCountry
        {
            get
            {
                return _selectedCountry;
            }
            set
            {
                // The previous value is captured before it is overwritten. Without it, the change
                // test below could not tell a new pick from a repeat of the same object.
                var _initialSelectedCountry = _selectedCountry;
                _selectedCountry = value;
                // A null country shows the localized Select text in the label rather than an empty
                // name.
                if (_selectedCountry != null)
                {
                    CountryName = _selectedCountry.CountryName;
                }
                else
                {
                    CountryName = AppResources.Select;
                }
                // The state lookup runs only when the reference actually changed and the new
                // country is not the placeholder named with the Select text. The call is not
                // awaited, so the setter returns while StateList and SelectedState are still
                // loading.
                if (_initialSelectedCountry != _selectedCountry && _selectedCountry != null)
                {
                    if (_selectedCountry.CountryName != AppResources.Select)
                    {
                        GetStateFromCountryAsync();
                    }
                }
                UserDataUpdated();
                NotifyPropertyChanged(nameof(SelectedCountry));
            }
        }
        /// <summary>
        /// Picker index bound from the view. The submit command uses it to pick from CountryList
        /// when SelectedCountry is null but the country picker is shown.
        /// </summary>
        public int IndexCountryNameValue { get => _indexCountryNameValue; set { _indexCountryNameValue = value; NotifyPropertyChanged(nameof(IndexCountryNameValue)); } }
        public string UserId
        {
            get { return _userId; }
            set { _userId = value; NotifyPropertyChanged(nameof(UserId)); }
        }
        /// <summary>
        /// Each loader and the submit command set this true. It is cleared by their finally blocks
        /// or by HideActivity once _apiCompleted reaches zero.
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
                NotifyPropertyChanged(nameof(IsPageBusy));
            }
        }

        /// <summary>
        /// Result of GetErSms, i.e. whether the server allows SMS for this user. It is separate
        /// from IsToggled, which is the user's own opt-in choice.
        /// </summary>
        public bool IsSmsOpt
        {
            get
            {
                return _isSmsOpt;
            }
            set
            {
                _isSmsOpt = value;
                NotifyPropertyChanged(nameof(IsSmsOpt));
            }
        }

        /// <summary>
        /// The user's SMS opt-in switch. Besides storing the flag, the setter rewrites the SmsOpt
        /// label to the opted-in or opted-out text, then lets UserDataUpdated compare the flag with
        /// the saved SmsOptIn.
        /// </summary>
        public bool IsToggled
        {
            get { return _isToggled; }
            set
            {
                _isToggled = value;
                if (_isToggled)
                {
                    SmsOpt = _smsOptedInStr;
                }
                else
                {
                    SmsOpt = _smsOptedOutStr;
                }
                UserDataUpdated();
                NotifyPropertyChanged(nameof(IsToggled));
            }
        }

        public string SmsOpt
        {
            get
            {
                return _smsOpt;
            }
            set
            {
                _smsOpt = value;
                NotifyPropertyChanged(nameof(SmsOpt));
            }
        }

        public bool IsPreferredEmailVisible
        {
            get { return _isPreferredEmailVisible; }
            set
            {
                _isPreferredEmailVisible = value;
                NotifyPropertyChanged(nameof(IsPreferredEmailVisible));
            }
        }

        public ObservableRangeCollection<TimeZoneModel> TimeZonesList
        {
            get
            {
                return _timeZonesList;
            }
            set
            {
                _timeZonesList = value;
                NotifyPropertyChanged(nameof(TimeZonesList));
            }
        }
        /// <summary>
        /// Chosen time zone. UserDataUpdated compares its TimezoneId, converted to a string, with
        /// the saved TimezoneId string.
        /// </summary>
        public TimeZoneModel SelectedTimeZones
        {
            get
            {
                return _selectedTimeZones;
            }
            set
            {
                _selectedTimeZones = value;
                UserDataUpdated();
                NotifyPropertyChanged(nameof(SelectedTimeZones));
            }
        }

        public ObservableRangeCollection<StateModel> StateList
        {
            get
            {
                return _stateList;
            }
            set
            {
                _stateList = value;
                NotifyPropertyChanged(nameof(StateList));
            }
        }
        /// <summary>
        /// Chosen state. GetStateFromCountryAsync sets it to the saved state or to the placeholder
        /// at index 0 of StateList.
        /// </summary>
        public StateModel SelectedState
        {
            get
            {
                return _selectedState;
            }
            set
            {
                _selectedState = value;
                UserDataUpdated();
                NotifyPropertyChanged(nameof(SelectedState));
            }
        }
        /// <summary>
        /// Written only by the constructor and UserDataUpdated. ExecuteOnMenuSelected reads it to
        /// decide whether leaving the page needs a confirmation.
        /// </summary>
        public bool SubmittEnable
        {
            get { return _submittEnable; }
            set
            {
                _submittEnable = value;
                NotifyPropertyChanged(nameof(SubmittEnable));
            }
        }

        public bool IsPreferredPhoneVisible
        {
            get { return _isPreferredPhoneVisible; }
            set
            {
                _isPreferredPhoneVisible = value;
                NotifyPropertyChanged(nameof(IsPreferredPhoneVisible));
            }
        }

        public bool IsCountryVisible
        {
            get { return _isCountryVisible; }
            set
            {
                _isCountryVisible = value;
                NotifyPropertyChanged(nameof(IsCountryVisible));
            }
        }
        public bool IsTimeZoneVisible
        {
            get { return _isTimeZoneVisible; }
            set
            {
                _isTimeZoneVisible = value;
                NotifyPropertyChanged(nameof(IsTimeZoneVisible));
            }
        }
        public bool IsPreferredLanguageAvailable
        {
            get { return _isPreferredLanguageAvailable; }
            set
            {
                _isPreferredLanguageAvailable = value;
                NotifyPropertyChanged(nameof(IsPreferredLanguageAvailable));
            }
        }

        /// <summary>
        /// The picker commands below expect the Picker itself as their parameter and only focus it,
        /// which opens its list. Any other parameter is ignored.
        /// </summary>
        public ICommand LanguageClicked { get; private set; }

        public ICommand CountryNameClicked { get; private set; }

        public ICommand CountryPhoneCodeCommand { get; private set; }

        public ICommand UPSubmitClicked { get; private set; }

        public ICommand OnMenuSelected { get; private set; }

        public ICommand TimeZoneClicked { get; private set; }
        public ICommand StateClicked { get; private set; }

        /// <summary>
        /// Counts the two loads that must finish before HideActivity clears the busy flag.
        /// GetCountriesAsync decrements it after a non-null response, and GetUserProfileAsync
        /// decrements it in its finally block while it is still above zero.
        /// </summary>
        private int _apiCompleted = 2;
        /// <summary>
        /// Both labels are built once from the resources at construction, so they keep the culture
        /// that was active when the page was created.
        /// </summary>
        private readonly string _smsOptedInStr = "SMS (" + AppResources.Opted_In + ")";
        private readonly string _smsOptedOutStr = "SMS (" + AppResources.Opted_Out + ")";

        /// <summary>
        /// Sets up the commands and the fixed language list, then starts all loading in the
        /// background. _failedFunctionsList must exist before any loader can add a failure code to
        /// it.
        /// </summary>
        public UserProfileViewModel()
        {
            IsPreferredEmailVisible = true;

            LanguageClicked = new Command(ExecuteLanguageClickedCommand);
            CountryNameClicked = new Command(ExecuteCountryNameClickedCommand);
            UPSubmitClicked = new Command(ExecuteUPSubmitCommand);
            OnMenuSelected = new Command(ExecuteOnMenuSelected);
            CountryPhoneCodeCommand = new Command(ExecuteCountryPhoneCodeCommand);
            TimeZoneClicked = new Command(ExecuteTimeZoneClickedCommand);
            StateClicked = new Command(ExecuteStateClickedCommand);
            // The first entry is the placeholder from DefaultLanguageValues. GetUserProfileAsync
            // relies on the index order 0 to 3 of this list.
            LanguageList = new List<CountryPhoneCodeModel>()
            {
               CountryPhoneCodeModel.DefaultLanguageValues(),
               new CountryPhoneCodeModel{LanguageCode = "en", LanguageName="English"},
               new CountryPhoneCodeModel{LanguageCode = "es", LanguageName="Spanish"},
               new CountryPhoneCodeModel{LanguageCode = "fr", LanguageName="French"}
            };
            IsPreferredLanguageAvailable = true;
            _failedFunctionsList = new List<int>();

            SubmittEnable = false;
            // Loading starts on a pool thread so the constructor returns at once. Property changes
            // from the loaders then raise notifications from that thread, and alerts are
            // marshalled to the main thread through MainThread.
            Task.Run(() =>
            {
                CallApiAsync();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks server reachability and connectivity once, then runs the loaders. If either check
        /// fails, it shows the offline alert and loads nothing.
        /// </summary>
        private async void CallApiAsync()
        {
            bool isNetwork = true;
            IsPageBusy = true;
            var isServerReachable = await new APIConnector().IsServerReachable();
            if (isNetwork && isServerReachable && ConnectivityCheck.DoIHaveInternet())
            {
                // GetErSms is async void and is not awaited, so it runs alongside the awaited
                // chain below. The other four run in sequence, and GetUserProfileAsync comes last
                // because it looks up values in PhoneCodeList, CountryList and TimeZonesList.
                GetErSms();
                await GetPhoneCodeAsync();
                await GetCountriesAsync();
                await GetTimeZoneApiAsync();
                await GetUserProfileAsync();
            }
            else
            {
                AlertAndPopMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
            }
        }

        /// <summary>
        /// Method check if the data is updated or not in order to enable submit button
        /// </summary>
        void UserDataUpdated()
        {
            // Starts from false, so submit stays disabled unless a check below finds a difference.
            // Each check returns at the first difference. Nothing can be enabled before
            // _userProfileModel is loaded, so setters fired during loading keep the button off.
            SubmittEnable = false;
            if (_userProfileModel != null)
            {
                if (_userProfileModel.PreferredEmail != null && !_userProfileModel.PreferredEmail.Equals(PreferredEmail))
                {
                    SubmittEnable = true;
                    return;
                }
                // The saved number holds dial code and local number together. For example, with
                // "+12" and "3456789012" the joined value "+123456789012" matches a saved
                // "+123456789012" and does not enable submit. With no saved number, any dial code
                // plus a non-empty phone counts as a change.
                if (_userProfileModel.PreferredContactDB != null)
                {
                    if (!_userProfileModel.PreferredContactDB.Equals(SelectedCountryPhoneCode + PreferredPhone))
                    {
                        SubmittEnable = true;
                        return;
                    }
                }
                else if (SelectedCountryPhoneCode != null && !string.IsNullOrEmpty(PreferredPhone))
                {
                    SubmittEnable = true;
                    return;
                }
                // With a saved country, only a different CountryCode counts as a change. Without
                // one, choosing any country other than the placeholder named with the Select text
                // counts.
                if (_userProfileModel.CountryCode != null)
                {
                    if (SelectedCountry != null && !_userProfileModel.CountryCode.Equals(SelectedCountry.CountryCode))
                    {
                        SubmittEnable = true;
                        return;
                    }
                }
                else if (SelectedCountry != null && !SelectedCountry.CountryName.Equals(AppResources.Select))
                {
                    SubmittEnable = true;
                    return;
                }

                // Without a saved state, a change means a selected state whose name differs from
                // the placeholder name from StateModel.DefaultValues.
                if (_userProfileModel.StateCode != null)
                {
                    if (SelectedState != null && !_userProfileModel.StateCode.Equals(SelectedState.StateCode))
                    {
                        SubmittEnable = true;
                        return;
                    }
                }
                else
                {
                    StateModel stateModel = StateModel.DefaultValues();
                    if (SelectedState != null && !SelectedState.StateName.Equals(stateModel.StateName))
                    {
                        SubmittEnable = true;
                        return;
                    }
                }

                // A saved language counts as changed when the selected LanguageCode differs.
                // Without one, choosing any entry whose LanguageName is not the Select text counts
                // as a change.
                if (!string.IsNullOrEmpty(_userProfileModel.PreferedLanguage))
                {
                    if (SelectedLanguageItem != null && !_userProfileModel.PreferedLanguage.Equals(SelectedLanguageItem.LanguageCode))
                    {
                        SubmittEnable = true;
                        return;
                    }
                }
                else if (SelectedLanguageItem != null && !SelectedLanguageItem.LanguageName.Equals(AppResources.Select))
                {
                    SubmittEnable = true;
                    return;
                }

                // A saved time zone is compared only when a time zone is selected. A selection of
                // null leaves the button unchanged by this check.
                if (_userProfileModel.TimezoneId != null)
                {
                    if (SelectedTimeZones != null)
                    {
                        if (!_userProfileModel.TimezoneId.Equals(SelectedTimeZones.TimezoneId.ToString()))
                        {
                            SubmittEnable = true;
                            return;
                        }
                    }
                }
                else if (SelectedTimeZones != null && !SelectedTimeZones.TZChoice.Equals(AppResources.Select))
                {
                    SubmittEnable = true;
                    return;
                }
                // Last check: the saved SmsOptIn against the switch. It only runs when all the
                // fields above match.
                if (!_userProfileModel.SmsOptIn.Equals(IsToggled))
                {
                    SubmittEnable = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Method to execute the command when the back key is pressed during the OnMenuSelected event
        /// </summary>
        public async void ExecuteOnMenuSelected()
        {            
            // With unsaved changes, asks before leaving the page. Otherwise it pops the page at
            // once.
            if (SubmittEnable)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The buttons are passed in a different order per platform. On iOS, "Ignore"
                    // is the accept button, so a true result pops the page. Elsewhere, "cancel" is
                    // the accept button, so a false result, meaning Ignore was chosen, pops it.
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Changes_made_will_be_ignored_if_you_exist_this_page_without_submitting, AppResources.Ignore, AppResources.cancel))
                        {
                            await PopPageAsync();
                        }
                    }
                    else
                    {
                        if (!await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Changes_made_will_be_ignored_if_you_exist_this_page_without_submitting, AppResources.cancel, AppResources.Ignore))
                        {
                            await PopPageAsync();
                        }
                    }
                });
            }
            else
            {
                await PopPageAsync();
            }
        }

        /// <summary>
        /// Loads dial codes and shows the phone field only when at least one code comes back. A
        /// null response or an exception records failure code 1 and offers a retry.
        /// </summary>
        private async Task GetPhoneCodeAsync()
        {
            bool isNetwork = true;
            try
            {
                IsPageBusy = true;
                // Cleared before the request, so GetUserProfileAsync's null check skips the
                // dial-code fallback if this load has not produced a list.
                PhoneCodeList = null;
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isNetwork && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    List<CountryPhoneCodeModel> response = await new APIConnector().GetPhoneCodes();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsPreferredPhoneVisible = true;
                            List<string> list = new List<string>();
                            list = response.Select(c => c.CountryPhoneCode).ToList();
                            list = list.Distinct().ToList();
                            //Phone code sort
                            var actualNumber = list.Select(s => System.Convert.ToInt32(s)).ToList().Where(d => d > 0).ToList();
                            actualNumber.Sort(); //sorted values

                            list = actualNumber.Select(s => System.Convert.ToString(s)).ToList();

                            list = list.Select(c => "+" + c).ToList();
                            PhoneCodeList = new ObservableRangeCollection<string>(list);

                        }
                        else
                        {
                            IsPreferredPhoneVisible = false;
                        }
                    }
                    else
                    {
                        // The Contains check keeps each failure code in the list once, so a retry
                        // calls each loader once.
                        if (!_failedFunctionsList.Contains(1))
                        {
                            _failedFunctionsList.Add(1);
                        }
                        AlertOnMainThread(AppResources.Unable_to_fetch_Phone_Codes_Please_try_again, true);
                    }

                }
                else
                {
                    AlertAndPopMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
            }
            catch (Exception exception)
            {
                if (!_failedFunctionsList.Contains(1))
                {
                    _failedFunctionsList.Add(1);
                }
                AlertOnMainThread(AppResources.Unable_to_fetch_Phone_Codes_Please_try_again, true);
                Crashes.TrackError(exception);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Loads countries and shows the country picker only when some come back. This method has
        /// no finally block, so it leaves the busy flag to HideActivity.
        /// </summary>
        private async Task GetCountriesAsync()
        {
            bool isNetwork = true;
            try
            {
                IsPageBusy = true;
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isNetwork && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    List<CountryPhoneCodeModel> response = await new APIConnector().GetCountries();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsCountryVisible = true;
                            CountryList = new ObservableRangeCollection<CountryPhoneCodeModel>(response);
                            // The placeholder from DefaultValues goes to index 0 of the response
                            // and is selected. This resets the country label until the saved
                            // country is restored by GetUserProfileAsync.
                            response.Insert(0, CountryPhoneCodeModel.DefaultValues());
                            SelectedCountry = response[0];
                        }
                        else
                        {
                            IsCountryVisible = false;
                        }
                        // Counts as one of the two loads HideActivity waits for, whether or not
                        // the list was empty. After this decrement, only the profile load remains.
                        _apiCompleted--;
                        HideActivity();
                    }
                    else
                    {
                        if (!_failedFunctionsList.Contains(2))
                        {
                            _failedFunctionsList.Add(2);
                        }
                        AlertOnMainThread(AppResources.Unable_to_fetch_Countries_Please_try_again, true);
                    }
                }
                else
                {
                    AlertAndPopMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
            }
            catch (Exception exception)
            {
                if (!_failedFunctionsList.Contains(2))
                {
                    _failedFunctionsList.Add(2);
                }
                AlertOnMainThread(AppResources.Unable_to_fetch_Countries_Please_try_again, true);
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Loads states for SelectedCountry. It is started by the SelectedCountry setter and by a
        /// retry with code 6. An empty list, a null list and an exception all count as failure code
        /// 6.
        /// </summary>
        private async Task GetStateFromCountryAsync()
        {
            bool isNetwork = true;
            try
            {
                IsPageBusy = true;
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isNetwork && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    if (SelectedCountry != null && SelectedCountry.CountryName != AppResources.Select)
                    {
                        List<StateModel> list = await new APIConnector().GetUserProfileStatesAsync(SelectedCountry.CountryCode);
                        if (list != null)
                        {
                            if (list.Count > 0)
                            {
                                // The placeholder goes first so that StateList[0] always means "no
                                // state chosen" for the fallbacks below.
                                StateModel stateModel = StateModel.DefaultValues();
                                list.Insert(0, stateModel);
                                StateList = new ObservableRangeCollection<StateModel>(list);
                                // The saved state is restored only when the saved country equals
                                // the selected country. If the saved code is not in the new list,
                                // FirstOrDefault gives null and the placeholder is selected
                                // instead.
                                if (_userProfileModel != null && _userProfileModel.StateCode != null && _userProfileModel.CountryCode == SelectedCountry.CountryCode)
                                {
                                    SelectedState = StateList.Where(x => x.StateCode == _userProfileModel.StateCode).FirstOrDefault();

                                    if (SelectedState == null)
                                    {
                                        SelectedState = StateList[0];
                                    }
                                }
                                else
                                {
                                    SelectedState = StateList[0];
                                }
                            }
                            else
                            {
                                if (!_failedFunctionsList.Contains(6))
                                {
                                    _failedFunctionsList.Add(6);
                                }
                                AlertOnMainThread(AppResources.Unable_to_fetch_the_States_Please_try_again, true);
                            }
                        }
                        else
                        {
                            if (!_failedFunctionsList.Contains(6))
                            {
                                _failedFunctionsList.Add(6);
                            }
                            AlertOnMainThread(AppResources.Unable_to_fetch_the_States_Please_try_again, true);
                        }
                    }
                    else
                    {
                        // With no real country selected, the selection is reset to the placeholder
                        // country instead of loading states.
                        SelectedCountry = CountryPhoneCodeModel.DefaultValues();
                    }
                }
                else
                {
                    AlertAndPopMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedFunctionsList.Contains(6))
                {
                    _failedFunctionsList.Add(6);
                }
                AlertOnMainThread(AppResources.Unable_to_fetch_the_States_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Asks the server whether SMS is available for the current user and stores the answer in
        /// IsSmsOpt. Failure code 5 is not handled by a named case in the retry switch, so it
        /// reaches GetErSms through the default branch.
        /// </summary>
        private async void GetErSms()
        {
            bool isNetwork = true;
            try
            {
                IsSmsOpt = false;
                IsPageBusy = true;
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isNetwork && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    if (await new APIConnector().GetErSms(AdminSettings.UserId))
                    {
                        IsSmsOpt = true;
                    }
                    else
                    {
                        IsSmsOpt = false;
                    }
                }
                else
                {
                    AlertAndPopMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
            }
            catch (Exception exception)
            {
                if (!_failedFunctionsList.Contains(5))
                {
                    _failedFunctionsList.Add(5);
                }
                AlertOnMainThread(AppResources.Unable_to_fetch_SMS_Preferences_Please_try_again, true);
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Loads the saved profile and copies it into the bound properties. It must run after the
        /// list loaders because it searches PhoneCodeList, CountryList, LanguageList and
        /// TimeZonesList.
        /// </summary>
        private async Task GetUserProfileAsync()
        {
            bool isNetwork = true;
            try
            {
                IsPageBusy = true;
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isNetwork && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {

                    // The model is stored before any property is set. Each setter's
                    // UserDataUpdated call then compares against these loaded values, so restoring
                    // them leaves submit disabled.
                    _userProfileModel = await new APIConnector().GetUserProfile(AdminSettings.UserId);
                    if (_userProfileModel != null)
                    {
                        if (_userProfileModel.PreferredEmail != null)
                        {
                            PreferredEmail = _userProfileModel.PreferredEmail;
                        }
                        else
                        {
                            // A missing email becomes "" in both the model and the property. The
                            // Equals check in UserDataUpdated then sees them as equal.
                            _userProfileModel.PreferredEmail = "";
                            PreferredEmail = "";
                        }
                        if (_userProfileModel.PreferredContactDB != null)
                        {
                            string number = _userProfileModel.PreferredContactDB;
                            // The last ten characters are the local number and the rest is the
                            // dial code. For example, "+123456789012" (13 characters) gives
                            // "3456789012" and "+12". A number of ten characters or fewer is not
                            // split and leaves both fields empty.
                            if (number.Length > 10)
                            {
                                string phoneNumber = number.Substring(number.Length - 10);
                                string dialCode = number.Substring(0, number.Length - 10);
                                SelectedCountryPhoneCode = dialCode;
                                PreferredPhone = phoneNumber;
                            }
                        }
                        // With no saved dial code, the first code in the sorted list is
                        // preselected.
                        if (string.IsNullOrEmpty(SelectedCountryPhoneCode) && PhoneCodeList!=null && PhoneCodeList.Count>0)
                        {
                            SelectedCountryPhoneCode = PhoneCodeList[0];
                        }
                        string countrycode = null;                      
                        if (!string.IsNullOrEmpty(_userProfileModel.CountryCode))
                        {
                            countrycode = _userProfileModel.CountryCode;
                            if (CountryList != null)
                            {
                                List<CountryPhoneCodeModel> codeList = CountryList.ToList();
                                // Find returns null when no country matches. The setter then shows
                                // the Select text, and no state lookup starts.
                                SelectedCountry = codeList.Find(x => x.CountryCode.Equals(countrycode));
                            }
                        }
                        // The switch is set from the saved flag, and the label is set to match it.
                        // Any value other than true results in opted out.
                        if (_userProfileModel.SmsOptIn == true)
                        {
                            IsToggled = _userProfileModel.SmsOptIn;
                            if (IsToggled)
                            {
                                SmsOpt = _smsOptedInStr;
                            }
                            else
                            {
                                SmsOpt = _smsOptedOutStr;
                            }
                        }
                        else
                        {
                            IsToggled = false;
                            SmsOpt = _smsOptedOutStr;
                        }
                        // "en" maps to index 1 and "es" to index 2. Every other non-null code maps
                        // to index 3 ("fr"). With no saved language, the placeholder at index 0 is
                        // used.
                        if (_userProfileModel.PreferedLanguage != null)
                        {
                            if (_userProfileModel.PreferedLanguage.Equals("en"))
                            {
                                SelectedLanguageItem = LanguageList[1];
                            }
                            else if (_userProfileModel.PreferedLanguage.Equals("es"))
                            {
                                SelectedLanguageItem = LanguageList[2];
                            }
                            else
                            {
                                SelectedLanguageItem = LanguageList[3];
                            }
                        }
                        else
                        {
                            SelectedLanguageItem = LanguageList[0];
                        }

                        // A missing TimezoneId is looked up as 0. When no time zone matches, the
                        // first list entry, the placeholder inserted by GetTimeZoneApiAsync, is
                        // selected instead. A non-numeric TimezoneId makes Convert.ToInt32 throw
                        // and reaches the catch block.
                        int timezone = 0;
                        if (_userProfileModel.TimezoneId != null)
                        {
                            timezone = System.Convert.ToInt32(_userProfileModel.TimezoneId);
                        }
                        if (TimeZonesList != null)
                        {
                            List<TimeZoneModel> timeZones = TimeZonesList.ToList();
                            SelectedTimeZones = timeZones.Find(x => x.TimezoneId.Equals(timezone));
                        }
                        if (SelectedTimeZones == null && TimeZonesList != null && TimeZonesList.Count > 0)
                        {
                            SelectedTimeZones = TimeZonesList[0];
                        }
                        UserDisplayName = AdminSettings.User.FullName;
                    }
                    else
                    {
                        if (!_failedFunctionsList.Contains(3))
                        {
                            _failedFunctionsList.Add(3);
                        }
                        AlertOnMainThread(AppResources.Unable_to_fetch_account_details_Please_try_again, true);
                    }
                }
                else
                {
                    AlertAndPopMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
            }
            catch (Exception exception)
            {
                if (!_failedFunctionsList.Contains(3))
                {
                    _failedFunctionsList.Add(3);
                }
                AlertOnMainThread(AppResources.Unable_to_fetch_account_details_Please_try_again, true);
                Crashes.TrackError(exception);
            }
            finally
            {
                // Runs on success, failure or exception. The decrement is skipped once the counter
                // is zero, so repeated retries cannot push it below zero.
                if (_apiCompleted > 0)
                {
                    _apiCompleted--;
                }
                HideActivity();
            }
        }

        /// <summary>
        /// Loads time zones and inserts the placeholder before building the list, so
        /// TimeZonesList[0] is the placeholder. A null response shows no alert and records no
        /// failure code, and an exception is only tracked.
        /// </summary>
        private async Task GetTimeZoneApiAsync()
        {
             bool isNetwork = true;
            try
            {
                IsPageBusy = true;
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isNetwork && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    List<TimeZoneModel> response = await new APIConnector().GetTimezonesBearerAuthAsync();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsTimeZoneVisible = true;
                            response.Insert(0, TimeZoneModel.DefaultValues());
                            SelectedTimeZones = response[0];
                            TimeZonesList = new ObservableRangeCollection<TimeZoneModel>(response);
                        }
                        else
                        {
                            IsTimeZoneVisible = false;
                        }
                    }
                }
                else
                {
                    AlertAndPopMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Validates in a fixed order: email, phone, language, then country, and stops at the first
        /// failure with a plain alert. It then works out time zone and state values, saves a new
        /// UserProfileModel and reports the result.
        /// </summary>
        private async void ExecuteUPSubmitCommand()
        {
            bool isNetwork = true;
            try
            {
                string _newPreferredPhone = null;
                string _newPreferredemail = null;
                // Email is optional. When present it is trimmed, written back to the property and
                // must pass UtilityHelper.IsValidEmail. An empty email is sent as null.
                if (!string.IsNullOrEmpty(PreferredEmail))
                {
                    PreferredEmail = PreferredEmail.Trim();
                    if (!UtilityHelper.IsValidEmail(PreferredEmail))
                    {
                        AlertOnMainThread(AppResources.Invalid_Email_Id, false);
                        return;
                    }
                    _newPreferredemail = PreferredEmail;
                }

                // A phone is required only while the phone field is visible. Any entered number
                // must trim to exactly ten characters and pass IsValidPhoneNumber, and is then
                // prefixed with the selected dial code, e.g. "+12" and "3456789012" become
                // "+123456789012".
                if (string.IsNullOrEmpty(PreferredPhone) && IsPreferredPhoneVisible)
                {
                    AlertOnMainThread(AppResources.Enter_valid_phone_with_country_code, false);
                    return;
                }
                else
                {
                    if (PreferredPhone != null)
                    {
                        PreferredPhone = PreferredPhone.Trim();
                        if (PreferredPhone.Length != 10)
                        {
                            AlertOnMainThread(AppResources.Enter_valid_phone_with_country_code, false);
                            return;
                        }
                        else if (!UtilityHelper.IsValidPhoneNumber(PreferredPhone))
                        {
                            AlertOnMainThread(AppResources.Enter_valid_phone_with_country_code, false);
                            return;
                        }
                        if(PreferredPhone.Length==10)
                        {
                            _newPreferredPhone = SelectedCountryPhoneCode.ToString() + PreferredPhone;
                        }                      
                    }
                }
                // A language is required while IsPreferredLanguageAvailable is true. The
                // placeholder's code, if it is empty or the Select text, is rejected.
                string languagecode = SelectedLanguageItem.LanguageCode;
                if (IsPreferredLanguageAvailable)
                {
                    if (string.IsNullOrEmpty(languagecode) || languagecode.Equals(AppResources.Select))
                    {
                        AlertOnMainThread(AppResources.SelectLanguage, false);
                        return;
                    }
                }
                // When no country object is selected, the picker's index is used to take one from
                // CountryList.
                if (SelectedCountry == null && IsCountryVisible)
                {
                    SelectedCountry = CountryList[IndexCountryNameValue];
                }
                string countrycode = SelectedCountry != null ? SelectedCountry.CountryCode : null;
                if (IsCountryVisible)
                {                   
                    if (string.IsNullOrEmpty(countrycode) || countrycode.Equals(AppResources.Select))
                    {                    
                        AlertOnMainThread(AppResources.SelectCountry, false);
                        return;
                    }
                }
                // With the country picker hidden and nothing selected, the saved country is sent
                // unchanged.
                if (string.IsNullOrEmpty(countrycode) && _userProfileModel != null && !string.IsNullOrEmpty(_userProfileModel.CountryCode))
                {
                    countrycode = _userProfileModel.CountryCode;
                }

                // Three cases: no selection with a saved time zone keeps the saved one; the
                // placeholder, whose TZChoice is the Select text, sends null; otherwise the
                // selected TimezoneId as a string, or null when nothing is selected.
                string timeZoneId;
                if (SelectedTimeZones == null && _userProfileModel != null && !string.IsNullOrEmpty(_userProfileModel.TimezoneId))
                {
                    timeZoneId = _userProfileModel.TimezoneId;
                }
                else if (SelectedTimeZones != null && SelectedTimeZones.TZChoice != null && SelectedTimeZones.TZChoice.Equals(AppResources.Select))
                {
                    timeZoneId = null;
                }
                else
                {
                    timeZoneId = SelectedTimeZones?.TimezoneId.ToString();
                }


                // Supplies the placeholder StateName, used below to recognise "no state chosen".
                StateModel stateModel = StateModel.DefaultValues();
                string stateCode;
                // Same three cases as the time zone. If there is no selection and no saved state,
                // SelectedState is null and the last branch sends null.
                if (SelectedState == null && _userProfileModel != null && !string.IsNullOrEmpty(_userProfileModel.StateCode))
                {
                    stateCode = _userProfileModel.StateCode;
                }
                else if (SelectedState != null && SelectedState.StateName != null && SelectedState.StateName.Equals(stateModel.StateName))
                {
                    stateCode = null;
                }
                else
                {
                    stateCode = SelectedState?.StateCode.ToString();
                }              

                IsPageBusy = true;
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isNetwork && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // Email and phone are null when not entered, and PreferredContact is always
                    // sent as null. The number goes in PreferredContactDB, the same field
                    // UserDataUpdated compares.
                    UserProfileModel userProfileModel = new UserProfileModel
                    {
                        CountryCode = countrycode,
                        PreferedLanguage = languagecode,
                        PreferredContact = null,
                        PreferredEmail = _newPreferredemail,
                        PreferredContactDB = _newPreferredPhone,
                        SmsOptIn = IsToggled,
                        UserId = AdminSettings.UserId,
                        TimezoneId = timeZoneId,
                        StateCode = stateCode
                    };
                    if (await new APIConnector().SaveUserProfile(userProfileModel))
                    {
                        // Only after a successful save does the app switch its UI culture and
                        // store the language in the user settings and preferences. The success
                        // message later pops to the root page in AlertOnMainThread.
                        LocalizationResourceManager.Current.CurrentCulture = CultureInfo.GetCultureInfo(languagecode);
                        AdminSettings.User.PreferedLanguage = languagecode;
                        PreferencesHelper.PreferredAppLanguage = languagecode;
                        AlertOnMainThread(AppResources.Details_updated_successfully, false);
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Failed_to_update_details, false);
                    }
                }
                else
                {
                    AlertAndPopMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
            }
            catch (Exception exception)
            {
                AlertOnMainThread(AppResources.Failed_to_update_account_details, false);
                Crashes.TrackError(exception);
            }
            finally
            {
                IsPageBusy = false;
            }            
        }

        /// <summary>
        /// Focusing the picker passed as the command parameter opens its list, letting the whole
        /// row act as a tap target.
        /// </summary>
        private void ExecuteLanguageClickedCommand(object obj)
        {
            if (obj is Picker picker)
            {
                picker.Focus();
            }
        }
        private void ExecuteCountryNameClickedCommand(object obj)
        {
            if (obj is Picker picker)
            {
                picker.Focus();
            }
        }

        private void ExecuteTimeZoneClickedCommand(object obj)
        {
            if (obj is Picker picker)
            {
                picker.Focus();
            }
        }
        /// <summary>
        /// Opens the state picker only when a country is selected, because the state list depends
        /// on the country.
        /// </summary>
        private void ExecuteStateClickedCommand(object obj)
        {
            try
            {
                if (SelectedCountry != null)
                {
                    if (obj is Picker picker)
                    {
                        picker.Focus();
                    }
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }
        private void ExecuteCountryPhoneCodeCommand(object obj)
        {
            if (obj is Picker picker)
            {
                picker.Focus();
            }
        }

        /// <summary>
        /// Clears the busy flag only when both counted loads have finished. For example, the
        /// counter goes from 2 to 1 after countries and from 1 to 0 after the profile, and only
        /// then is the flag set false here.
        /// </summary>
        private void HideActivity()
        {
            if (_apiCompleted == 0)
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Shows one alert on the main thread and drops any request made while another is open.
        /// Retry alerts rerun the failed loaders on "Retry" and pop the page on cancel. Plain
        /// alerts only wait for OK, except that the success message also pops to the root page.
        /// </summary>
        private void AlertOnMainThread(string message, bool isRetry)
        {
            if (!_alertVisible)
            {
                _alertVisible = true;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (isRetry)
                    {
                        bool answer = await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, AppResources.Retry, AppResources.cancel);
                        _alertVisible = false;
                        if (answer)
                        {
                            if (_failedFunctionsList != null && _failedFunctionsList.Count > 0)
                            {
                                // The loop runs over a copy because items are removed from the
                                // list inside it. Each code is removed before its loader runs, so
                                // a loader that fails again can add it back for the next retry.
                                foreach (var funcCallIndex in _failedFunctionsList.ToList())
                                {
                                    _failedFunctionsList.Remove(funcCallIndex);
                                    switch (funcCallIndex)
                                    {
                                        case 1:
                                            await GetPhoneCodeAsync();
                                            break;
                                        case 2:
                                            await GetCountriesAsync();
                                            break;
                                        case 3:
                                            await GetUserProfileAsync();
                                            break;
                                        case 4:
                                            await GetTimeZoneApiAsync();
                                            break;
                                        case 6:
                                            await GetStateFromCountryAsync();
                                            break;
                                        // Every code without its own case, including 5 from
                                        // GetErSms, reruns the SMS lookup.
                                        default:
                                            GetErSms();
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            await PopPageAsync();
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                        _alertVisible = false;
                        // The message is matched by its text, so only the save-success alert
                        // leaves the page.
                        if (message.Equals(AppResources.Details_updated_successfully))
                        {
                            await Application.Current.MainPage.Navigation.PopToRootAsync();
                        }
                    }                
                });
            }
        }

        /// <summary>
        /// The offline message is handed to ConnectivityCheck.DisplayNoConnectivityAlert with the
        /// reachability result, and the flag is released right away. Any other message is shown on
        /// the main thread, followed by popping the page.
        /// </summary>
        private void AlertAndPopMainThread(string message, bool isServerReachable)
        {
            if (!_alertVisible)
            {
                _alertVisible = true;
                if (message.Equals(AppResources.Your_internet_connection_offline))
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                    _alertVisible = false;
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                        await PopPageAsync();
                        _alertVisible = false;
                    });
                }
            }
        }

        #region private properties      
        private string _userDisplayName;
        private string _preferredEmail, _preferredPhone;
        private string _language;
        private ObservableRangeCollection<string> _phoneCodeList;
        private ObservableRangeCollection<CountryPhoneCodeModel> _countryList;
        private List<CountryPhoneCodeModel> _languageList;
        private string _countryLanguage;
        private string _countryPhoneCode;
        private string _countryName;
        private string _selectedCountryPhoneCode;
        private CountryPhoneCodeModel _selectedLanguageItem;
        private CountryPhoneCodeModel _selectedCountry;
        private int _indexCountryNameValue;
        private string _userId;
        private bool _isPageBusy;
        private bool _isSmsOpt;
        private bool _isToggled;
        private string _smsOpt;
        private bool _isPreferredEmailVisible;
        private ObservableRangeCollection<TimeZoneModel> _timeZonesList;
        private TimeZoneModel _selectedTimeZones;
        private ObservableRangeCollection<StateModel> _stateList;
        private StateModel _selectedState;
        private bool _submittEnable;
        private bool _isPreferredPhoneVisible;
        private bool _isCountryVisible;
        private bool _isTimeZoneVisible;
        private bool _isPreferredLanguageAvailable;
        /// <summary>
        /// Set while an alert is open, so AlertOnMainThread and AlertAndPopMainThread show at most
        /// one alert at a time.
        /// </summary>
        private bool _alertVisible;
        /// <summary>
        /// The profile as loaded from the server. It is the baseline for UserDataUpdated and the
        /// fallback for country, time zone and state on submit.
        /// </summary>
        private UserProfileModel _userProfileModel;
        /// <summary>
        /// Codes of loaders that failed: 1 phone codes, 2 countries, 3 profile, 5 SMS, 6 states.
        /// Drained by the retry path in AlertOnMainThread.
        /// </summary>
        private List<int> _failedFunctionsList;
        #endregion
    }
}
