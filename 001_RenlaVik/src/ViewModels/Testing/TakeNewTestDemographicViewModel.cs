/*
 * Drives a demographic form that either adds a new test for the signed-in user or, when
 * registration data is passed in, saves the demographics of a testing consent and continues that
 * flow. The constructor starts CallApiAsync in the background, which loads the lookup lists one
 * after another and then the saved demographics, matching their codes against those lists.
 * Choosing a country loads states, and choosing a state loads cities and counties; each list is
 * led by a default entry at index 0. Failed loads record a number that the retry alert replays,
 * and submit checks fields in a fixed order before saving.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views.Registration;
using RenlaVik.Views.Testing;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Testing
{
    public class TakeNewTestDemographicViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Lookup lists and their selections for the pickers; each list is replaced as a whole by
        /// its loader, with the entry from the model's DefaultValues() inserted at index 0 and
        /// usually selected first.
        /// </summary>
        ObservableRangeCollection<GenderModel> _genders;
        GenderModel _selectedGender;
        ObservableRangeCollection<RaceModel> _raceList;
        RaceModel _selectedRace;

        ObservableRangeCollection<EthnicityModel> _ethnicityList;
        EthnicityModel _selectedEthnicity;

        /// <summary>
        /// Countries come from GetCountries and are kept apart from the phone codes, which come
        /// from a separate call and are reduced to plain strings in PhoneCodeList.
        /// </summary>
        ObservableRangeCollection<CountryPhoneCodeModel> _countryList;
        CountryPhoneCodeModel _selectedCountry;

        ObservableRangeCollection<StateModel> _stateList;
        StateModel _selectedState;

        ObservableRangeCollection<CityModel> _cities;
        /// <summary>
        /// True only after GetCityFromCountryStateAsync returned a non-empty list for a real
        /// country and state; submit requires a city only while this is true.
        /// </summary>
        bool _isCityEnable;
        CityModel _selectedCity;

        ObservableRangeCollection<CountyModel> _counties;
        /// <summary>
        /// True only after GetCountyFromCountryStateAsync returned a non-empty list; submit
        /// requires a county only while this is true.
        /// </summary>
        bool _isCountyEnable;
        CountyModel _selectedCounty;


        /// <summary>
        /// Distinct country calling codes, sorted by numeric value and prefixed with "+", built by
        /// GetPhoneCodeAsync.
        /// </summary>
        List<string> _PhoneCodeList;
        string _selectedCountryPhoneCode;

        ObservableRangeCollection<TimeZoneModel> _timeZonesList;
        TimeZoneModel _selectedTimeZones;


        DateTime _datePickedDOB;
        /// <summary>
        /// Range given to the date-of-birth picker: 1 January 1900 up to the moment the view model
        /// was built.
        /// </summary>
        DateTime _minDOBDate, _maxDOBDate;

        /// <summary>
        /// Text entries bound to the form; _dobPickedLabel holds either the chosen date as
        /// "MM/dd/yyyy" or AppResources.Select when the saved record had no date of birth.
        /// </summary>
        string _firstName, _middleName, _lastName, _email, _preferredPhone, _address, _zipCode, _dobPickedLabel;

        /// <summary>
        /// Visibility flags set by the loaders: a flag turns true when its list came back non-empty
        /// and false when it came back empty. Submit only checks race, ethnicity, country and phone
        /// while their flag is true.
        /// </summary>
        bool _IsstateAvailable, _isPreferredPhoneVisible, _isEthnicityVisible, _isRaceVisible, _isGenderVisible, _isCountryVisible, _isTimeZoneVisible;

        /// <summary>
        /// Shared by every loader and by submit; each sets it true on entry and false in its
        /// finally block, so with loaders running at the same time it shows the most recent change,
        /// not whether any load is still running.
        /// </summary>
        bool _isPageBusy;
        /// <summary>
        /// The saved demographics read by GetTestingDemographicInfoAsync. Until that call returns
        /// it is null, and the state, city and county loaders use it to preselect the saved entries
        /// only once it is set.
        /// </summary>
        UserTestingDemographicInfoModel _testingDemographicInfoModel;

        /// <summary>
        /// Set while an alert is shown or scheduled; AlertOnMainThread drops any message that
        /// arrives while it is true, so only one alert is on screen at a time.
        /// </summary>
        bool _alertVisible;
        /// <summary>
        /// Numbers of loaders that failed and may be retried: 2 race, 3 ethnicity, 4 phone codes, 5
        /// countries, 6 states, 7 cities, 8 counties, 9 time zones, 10 saved demographics. Each
        /// loader adds its number at most once, so repeated failures still cause one retry.
        /// </summary>
        List<int> _failedFunctionsList;

        /// <summary>
        /// Set when the form holds the testing demographics asked after a testing consent is
        /// accepted (TestingDemographicPage): the user may not be signed in yet, so the form is
        /// read and saved by user name, and the consent flow goes on after the save.
        /// </summary>
        RegistrationDataModel _registrationDataModel;

        #endregion

        #region properties

        public ObservableRangeCollection<GenderModel> Genders
        {
            get { return _genders; }
            set { _genders = value; NotifyPropertyChanged(nameof(Genders)); }
        }
        public GenderModel SelectedGender
        {
            get { return _selectedGender; }
            set { _selectedGender = value; NotifyPropertyChanged(nameof(SelectedGender)); }
        }
        public ObservableRangeCollection<RaceModel> RaceList
        {
            get { return _raceList; }
            set { _raceList = value; NotifyPropertyChanged(nameof(RaceList)); }
        }
        public RaceModel SelectedRace
        {
            get { return _selectedRace; }
            set { _selectedRace = value; NotifyPropertyChanged(nameof(SelectedRace)); }
        }
        public ObservableRangeCollection<EthnicityModel> EthnicityList
        {
            get { return _ethnicityList; }
            set { _ethnicityList = value; NotifyPropertyChanged(nameof(EthnicityList)); }
        }
        public EthnicityModel SelectedEthnicity
        {
            get { return _selectedEthnicity; }
            set { _selectedEthnicity = value; NotifyPropertyChanged(nameof(SelectedEthnicity)); }
        }
        public ObservableRangeCollection<CountryPhoneCodeModel> CountryList
        {
            get { return _countryList; }
            set { _countryList = value; NotifyPropertyChanged(nameof(CountryList)); }
        }
        /// <summary>
        /// Changing the country starts a new chain of loads: states for the new country, and
        /// through the state setter, cities and counties.
        /// </summary>
        public CountryPhoneCodeModel SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                // The picker hands back the value it was given; only a real change reloads.
                if (value == _selectedCountry)
                {
                    return;
                }
                // The state, city and county selections from the old country are cleared before
                // the states load. Setting SelectedState to null also turns off the city and
                // county pickers through its own setter.
                _selectedCountry = value;
                SelectedCounty = null;
                SelectedCity = null;
                SelectedState = null;
                // Not awaited: the setter returns at once and the state list arrives later.
                // GetStateFromCountryAsync catches its own exceptions and shows them as an alert.
                GetStateFromCountryAsync();
                NotifyPropertyChanged(nameof(SelectedCountry));
            }
        }
        public ObservableRangeCollection<StateModel> StateList
        {
            get { return _stateList; }
            set { _stateList = value; NotifyPropertyChanged(nameof(StateList)); }
        }
        /// <summary>
        /// Changing the state clears the city and county and, for a real state, loads both lists
        /// again.
        /// </summary>
        public StateModel SelectedState
        {
            get { return _selectedState; }
            set
            {
                if (value == _selectedState)
                {
                    return;
                }
                _selectedState = value;
                SelectedCounty = null;
                SelectedCity = null;
                // The pickers stay disabled until their loaders find entries; a null or default
                // state leaves them disabled, so submit does not ask for a city or county.
                IsCityEnable = false;
                IsCountyEnable = false;
                if (value != null && !value.StateName.Equals(AppResources.Select))
                {
                    // Both loads start without awaiting and run at the same time; each reads
                    // SelectedCountry and SelectedState when it runs, not the values at the moment
                    // the setter was called.
                    GetCityFromCountryStateAsync();
                    GetCountyFromCountryStateAsync();
                }
                NotifyPropertyChanged(nameof(SelectedState));
            }
        }
        public ObservableRangeCollection<CityModel> Cities
        {
            get { return _cities; }
            set { _cities = value; NotifyPropertyChanged(nameof(Cities)); }
        }

        public bool IsCityEnable
        {
            get { return _isCityEnable; }
            set { _isCityEnable = value; NotifyPropertyChanged(nameof(IsCityEnable)); }
        }
        public CityModel SelectedCity
        {
            get { return _selectedCity; }
            set { _selectedCity = value; NotifyPropertyChanged(nameof(SelectedCity)); }
        }
        public ObservableRangeCollection<CountyModel> Counties
        {
            get { return _counties; }
            set { _counties = value; NotifyPropertyChanged(nameof(Counties)); }
        }
        public bool IsCountyEnable
        {
            get { return _isCountyEnable; }
            set { _isCountyEnable = value; NotifyPropertyChanged(nameof(IsCountyEnable)); }
        }
        public CountyModel SelectedCounty
        {
            get { return _selectedCounty; }
            set { _selectedCounty = value; NotifyPropertyChanged(nameof(SelectedCounty)); }
        }

        public List<string> PhoneCodeList
        {
            get { return _PhoneCodeList; }
            set { _PhoneCodeList = value; NotifyPropertyChanged(nameof(PhoneCodeList)); }
        }
        public string SelectedCountryPhoneCode
        {
            get { return _selectedCountryPhoneCode; }
            set { _selectedCountryPhoneCode = value; NotifyPropertyChanged(nameof(SelectedCountryPhoneCode)); }
        }

        public ObservableRangeCollection<TimeZoneModel> TimeZonesList
        {
            get { return _timeZonesList; }
            set { _timeZonesList = value; NotifyPropertyChanged(nameof(TimeZonesList)); }
        }
        public TimeZoneModel SelectedTimeZones
        {
            get { return _selectedTimeZones; }
            set { _selectedTimeZones = value; NotifyPropertyChanged(nameof(SelectedTimeZones)); }
        }

        /// <summary>
        /// Setting the date also rewrites DOBPickedLabel as month/day/year in the invariant
        /// culture; for example 2 March 1985 becomes "03/02/1985". That label, not the DateTime, is
        /// what submit checks and sends for a new test.
        /// </summary>
        public DateTime DatePickedDOB
        {
            get { return _datePickedDOB; }
            set { _datePickedDOB = value; DOBPickedLabel = _datePickedDOB.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture); }
        }
        public DateTime MinDOBDate
        {
            get { return _minDOBDate; }
            set { _minDOBDate = value; NotifyPropertyChanged(nameof(MinDOBDate)); }
        }
        public DateTime MaxDOBDate
        {
            get { return _maxDOBDate; }
            // Set once in the constructor before any binding reads it, and raises no change
            // notification.
            set { _maxDOBDate = value; }
        }
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; NotifyPropertyChanged(nameof(FirstName)); }
        }
        public string MiddleName
        {
            get { return _middleName; }
            set { _middleName = value; NotifyPropertyChanged(nameof(MiddleName)); }
        }
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; NotifyPropertyChanged(nameof(LastName)); }
        }
        public string Email
        {
            get { return _email; }
            set { _email = value; NotifyPropertyChanged(nameof(Email)); }
        }
        public string PreferredPhone
        {
            get { return _preferredPhone; }
            set { _preferredPhone = value; NotifyPropertyChanged(nameof(PreferredPhone)); }
        }
        public string Address
        {
            get { return _address; }
            set { _address = value; NotifyPropertyChanged(nameof(Address)); }
        }
        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; NotifyPropertyChanged(nameof(ZipCode)); }
        }
        public string DOBPickedLabel
        {
            get { return _dobPickedLabel; }
            set { _dobPickedLabel = value; NotifyPropertyChanged(nameof(DOBPickedLabel)); }
        }

        /// <summary>
        /// Set true when the chosen country has states and false through
        /// ChangeStatusOfStateCountyCity otherwise; submit asks for a state only while this is true
        /// and the list is not empty.
        /// </summary>
        public bool IsStateAvailable
        {
            get { return _IsstateAvailable; }
            set { _IsstateAvailable = value; NotifyPropertyChanged(nameof(IsStateAvailable)); }
        }
        public bool IsPreferredPhoneVisible
        {
            get { return _isPreferredPhoneVisible; }
            set { _isPreferredPhoneVisible = value; NotifyPropertyChanged(nameof(IsPreferredPhoneVisible)); }
        }
        public bool IsEthnicityVisible
        {
            get { return _isEthnicityVisible; }
            set { _isEthnicityVisible = value; NotifyPropertyChanged(nameof(IsEthnicityVisible)); }
        }
        public bool IsRaceVisible
        {
            get { return _isRaceVisible; }
            set { _isRaceVisible = value; NotifyPropertyChanged(nameof(IsRaceVisible)); }
        }
        public bool IsGenderVisible
        {
            get { return _isGenderVisible; }
            set { _isGenderVisible = value; NotifyPropertyChanged(nameof(IsGenderVisible)); }
        }
        public bool IsCountryVisible
        {
            get { return _isCountryVisible; }
            set { _isCountryVisible = value; NotifyPropertyChanged(nameof(IsCountryVisible)); }
        }
        public bool IsTimeZoneVisible
        {
            get { return _isTimeZoneVisible; }
            set { _isTimeZoneVisible = value; NotifyPropertyChanged(nameof(IsTimeZoneVisible)); }
        }

        public bool IsPageBusy
        {
            get { return _isPageBusy; }
            set { _isPageBusy = value; NotifyPropertyChanged(nameof(IsPageBusy)); }
        }

        #endregion

        #region commands 

        /// <summary>
        /// Picker commands receive the picker control itself as their parameter and only focus it,
        /// which opens it; any other parameter does nothing.
        /// </summary>
        public ICommand PhoneCodeClicked { get; private set; }
        public ICommand DateofBirthClicked { get; private set; }
        public ICommand GenderPickerClicked { get; private set; }
        public ICommand RacePickerClicked { get; private set; }
        public ICommand EthnicityPickerClicked { get; private set; }
        public ICommand CountryPickerClicked { get; private set; }
        public ICommand StateClicked { get; private set; }

        public ICommand CityPickerClicked { get; private set; }

        public ICommand CountyPickerClicked { get; private set; }

        public ICommand SubmitClicked { get; private set; }

        public ICommand TimeZoneClicked { get; private set; }

        /// <summary>
        /// Leaves the page; also called after a test is added and when the user cancels a retry
        /// alert.
        /// </summary>
        public ICommand OnCancelClick { get; private set; }
        #endregion

        #region constructors

        /// <summary>
        /// Used when adding a new test for the signed-in user; with no registration data the form
        /// is read by user id and submit adds a test.
        /// </summary>
        public TakeNewTestDemographicViewModel() : this(null)
        {
        }

        /// <summary>
        /// With registration data the form is read by user name and submit saves the consent
        /// demographics instead of adding a test.
        /// </summary>
        public TakeNewTestDemographicViewModel(RegistrationDataModel registrationData)
        {
            _registrationDataModel = registrationData;
            MaxDOBDate = DateTime.Now;
            // Both day and month are 01, so the string gives 1 January 1900 whichever order the
            // current culture reads them in.
            MinDOBDate = DateTime.Parse("01-01-1900");

            PhoneCodeClicked = new Command(ExecutePhoneCodeClickedCommand);
            DateofBirthClicked = new Command(ExecuteDateofBirthClickedCommand);
            GenderPickerClicked = new Command(ExecuteGenderPickerClickedCommand);
            CityPickerClicked = new Command(ExecuteCityPickerClickedCommand);
            RacePickerClicked = new Command(ExecuteRacePickerClickedCommand);
            EthnicityPickerClicked = new Command(ExecuteEthnicityPickerClickedCommand);
            StateClicked = new Command(ExecuteStateClickedCommand);
            CountryPickerClicked = new Command(ExecuteCountryPickerClickedCommand);
            CountyPickerClicked = new Command(ExecuteCountyPickerClickedCommand);
            SubmitClicked = new Command(ExecuteSubmitClickedCommand);
            TimeZoneClicked = new Command(ExecuteTimeZoneClickedCommand);
            OnCancelClick = new Command(ExecuteOnCancelClick);

            // Created before the background load starts, because every loader may add its number
            // to it.
            _failedFunctionsList = new List<int>();

            // Starts the date of birth at today, which also fills DOBPickedLabel, so the label is
            // never empty unless the saved record later sets it to AppResources.Select.
            DatePickedDOB = DateTime.Now;

            // The lists load off the UI thread, so the constructor returns before any picker has
            // data; the page shows empty pickers until the loaders fill them.
            Task.Run(async () =>
            {
                await CallApiAsync();
            });
        }

        #endregion

        #region command actions

        /// <summary>
        /// Opens the time zone picker passed as the command parameter.
        /// </summary>
        void ExecuteTimeZoneClickedCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        void ExecuteCountyPickerClickedCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        void ExecuteCityPickerClickedCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        /// <summary>
        /// The state picker only opens once a country object is selected, since the states list
        /// depends on it; the default country entry still passes this check.
        /// </summary>
        void ExecuteStateClickedCommand(object obj)
        {
            if (SelectedCountry != null && obj != null)
            {
                if (obj is Picker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        void ExecuteCountryPickerClickedCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        void ExecuteEthnicityPickerClickedCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        void ExecuteRacePickerClickedCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        /// <summary>
        /// Same pattern as the other picker commands, but the parameter must be a DatePicker.
        /// </summary>
        void ExecuteDateofBirthClickedCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is DatePicker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        void ExecuteGenderPickerClickedCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        void ExecutePhoneCodeClickedCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker currentpicker)
                {
                    currentpicker.Focus();
                }
            }
        }

        /// <summary>
        /// Checks the fields in a fixed order, and the first failing check shows a plain alert and
        /// returns; the finally block still clears IsPageBusy. Only when every check passes and the
        /// server and internet are reachable is data sent.
        /// </summary>
        async void ExecuteSubmitClickedCommand(object obj)
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                // newPreferredPhone stays null when the phone field is hidden, so no phone is sent
                // in that case.
                string newPreferredemail, newPreferredPhone = null;

                if (string.IsNullOrEmpty(FirstName))
                {
                    AlertOnMainThread(AppResources.FirstName_Required, false);
                    return;
                }
                else if (string.IsNullOrEmpty(LastName))
                {
                    AlertOnMainThread(AppResources.LastName_Required, false);
                    return;
                }
                if (!string.IsNullOrEmpty(Email))
                {
                    // The trimmed email is written back to the bound property before it is
                    // checked.
                    Email = Email.Trim();
                    if (!Helpers.UtilityHelper.IsValidEmail(Email))
                    {
                        AlertOnMainThread(AppResources.Invalid_Email_Id, false);
                        return;
                    }
                    else
                    {
                        newPreferredemail = Email;
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Email_Id_Required, false);
                    return;
                }

                // The phone is only checked while its field is visible, which needs
                // GetPhoneCodeAsync to have returned codes. The trimmed number must have exactly
                // ten characters, pass IsValidPhoneNumber and have a code chosen.
                if (!string.IsNullOrEmpty(PreferredPhone) && IsPreferredPhoneVisible)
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
                    else if (string.IsNullOrEmpty(SelectedCountryPhoneCode))
                    {
                        AlertOnMainThread(AppResources.Enter_valid_phone_with_country_code, false);
                        return;
                    }
                    else if (PreferredPhone.Length == 10)
                    {
                        // The code goes directly before the ten digits: with "+44" chosen the
                        // result is "+44" followed by the ten entered characters, a 13-character
                        // string. GetTestingDemographicInfoAsync later splits a saved phone back
                        // at its last ten characters.
                        newPreferredPhone = SelectedCountryPhoneCode + PreferredPhone;
                    }
                }
                else if (IsPreferredPhoneVisible)
                {
                    AlertOnMainThread(AppResources.Preferred_Phone_Required, false);
                    return;
                }

                // The label equals AppResources.Select only when the saved record had no date of
                // birth and the user has not picked one since; picking a date replaces it through
                // DatePickedDOB.
                if (string.IsNullOrEmpty(DOBPickedLabel) || DOBPickedLabel.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.DOB_Is_Required, false);
                    return;
                }
                // Race, ethnicity and country are required only when their lists loaded with
                // entries; the default entry at index 0 counts as no choice.
                if (IsRaceVisible)
                {
                    if (SelectedRace == null || SelectedRace.RaceName.Equals(AppResources.Select))
                    {
                        AlertOnMainThread(AppResources.Select_Race, false);
                        return;
                    }
                }
                if (IsEthnicityVisible)
                {
                    if (SelectedEthnicity == null || SelectedEthnicity.EthnicityName.Equals(AppResources.Select))
                    {
                        AlertOnMainThread(AppResources.Select_Ethnicity, false);
                        return;
                    }
                }
                if (IsCountryVisible)
                {
                    if (SelectedCountry == null || SelectedCountry.CountryName.Equals(AppResources.Select))
                    {
                        AlertOnMainThread(AppResources.SelectCountry, false);
                        return;
                    }
                }
                // State, city and county are required only when their lists are loaded, not empty
                // and switched on, so a country without states passes with no state.
                if (StateList != null && IsStateAvailable && StateList.Count != 0)
                {
                    if (SelectedState == null || SelectedState.StateName.Equals(AppResources.Select))
                    {
                        AlertOnMainThread(AppResources.Select_State, false);
                        return;
                    }
                }
                if (Cities != null && IsCityEnable && Cities.Count != 0)
                {
                    if (SelectedCity == null || SelectedCity.CityName.Equals(AppResources.Select))
                    {
                        AlertOnMainThread(AppResources.Select_City, false);
                        return;
                    }
                }
                if (Counties != null && IsCountyEnable && Counties.Count != 0)
                {
                    if (SelectedCounty == null || SelectedCounty.CountyName.Equals(AppResources.Select))
                    {
                        AlertOnMainThread(AppResources.Select_County, false);
                        return;
                    }
                }


                // The zip must parse as an int; "02134" passes and is sent as typed, leading zero
                // included, while "02134-1234" fails.
                if (string.IsNullOrEmpty(ZipCode))
                {
                    AlertOnMainThread(AppResources.Zip_Code_Required, false);
                    return;
                }
                else
                {
                    if (!int.TryParse(ZipCode, out int zip))
                    {
                        AlertOnMainThread(AppResources.Invalid_Zipcode, false);
                        return;
                    }
                }

                // Reachability is checked again at submit, since the connection may have dropped
                // after the lists loaded.
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // Consent flow: the demographics are saved by user name and the consent flow
                    // continues, and no test is added.
                    if (_registrationDataModel != null)
                    {
                        await SaveConsentDemographicsAsync(newPreferredemail, newPreferredPhone);
                        return;
                    }
                    // Empty strings are sent as null. Gender and time zone send null when the
                    // default entry is chosen. User id and employer id are parsed from the
                    // signed-in user, so a missing user or a non-numeric id throws and ends in the
                    // catch below.
                    AddTestingParams testingParams = new AddTestingParams()
                    {
                        Address = Address != "" ? Address : null,
                        City = SelectedCity != null ? SelectedCity.CityName : null,
                        CountryCode = SelectedCountry != null ? SelectedCountry.CountryCode : null,
                        County = SelectedCounty != null ? SelectedCounty.CountyName : null,
                        DOB = DOBPickedLabel,
                        Email = newPreferredemail != "" ? newPreferredemail : null,
                        Ethnicity = SelectedEthnicity != null ? SelectedEthnicity.EthnicityCode : null,
                        FirstName = FirstName != "" ? FirstName : null,
                        LastName = LastName != "" ? LastName : null,
                        MiddleName = MiddleName != "" ? MiddleName : null,
                        Phone = newPreferredPhone != "" ? newPreferredPhone : null,
                        Gender = SelectedGender != null && !SelectedGender.GenderCode.Equals(AppResources.Select) ? SelectedGender.GenderCode : null,
                        TimezoneId = SelectedTimeZones == null || SelectedTimeZones.TZChoice.Equals(AppResources.Select) ? (int?)null : SelectedTimeZones.TimezoneId,
                        Race = SelectedRace != null ? SelectedRace.RaceCode : null,
                        State = SelectedState != null ? SelectedState.StateCode : null,
                        UserId = Int64.Parse(AdminSettings.User.UserId),
                        ZipCode = ZipCode != "" ? ZipCode : null,
                        EmployerId = Int64.Parse(AdminSettings.User.EmployerId),
                        CreatedBy = AdminSettings.User.UserId,
                        countryPhoneCodeFC = SelectedCountryPhoneCode,
                        TestingDemographyId = null
                    };
                    // A non-null result carries the testing key shown to the user; null is treated
                    // as a failed save with no retry.
                    var addedTestDetails = await new APIConnector().AddNewTestBearerAuthAsync(testingParams);
                    if (addedTestDetails != null)
                    {
                        DisplayTestingKeyAndPopMainThread(addedTestDetails);
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Failed_to_save_details_Please_try_again, false);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including the id parsing above, ends in the same save-failed
                // alert and is sent to App Center.
                AlertOnMainThread(AppResources.Failed_to_save_details_Please_try_again, false);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Awaited one after another on purpose: the saved demographics are loaded last so their
        /// codes can be matched against lists already in place, and phone codes come before them so
        /// a default code can be picked. The time zone load needs a signed-in user.
        /// </summary>
        async Task CallApiAsync()
        {
            bool isDataValid = true;
            bool isServerReachable = await new APIConnector().IsServerReachable();
            if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
            {
                await GetGenderAsync();
                await GetRaceAsync();
                await GetCountryAsync();
                await GetPhoneCodeAsync();
                await GetEthnicityAsync();
                // Time zones are read with the signed-in user's token; during registration there
                // is none and the time zone is not asked.
                if (AdminSettings.User != null)
                {
                    await GetTimeZoneApiAsync();
                }
                await GetTestingDemographicInfoAsync();
            }
            else
            {
                AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
            }
        }

        /// <summary>
        /// Fills the form from the saved demographics. In the consent flow the record is read by
        /// the registering user name, otherwise by the signed-in user's id with a bearer token.
        /// </summary>
        async Task GetTestingDemographicInfoAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    if (_registrationDataModel != null)
                    {
                        _testingDemographicInfoModel = await new APIConnector().GetTestingDemographicInfoByUserNameAsync(_registrationDataModel.RegisterUser.UserName);
                    }
                    else
                    {
                        _testingDemographicInfoModel = await new APIConnector().GetTestingDemographicInfoByUserIdBearerAuthAsync(AdminSettings.User.UserId);
                    }

                    if (_testingDemographicInfoModel != null)
                    {
                        // Missing names and address fields are stored as "" both in the model and
                        // in the form, so later comparisons on the model see empty strings, not
                        // null.
                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.FirstName))
                        {
                            FirstName = _testingDemographicInfoModel.FirstName;
                        }
                        else
                        {
                            _testingDemographicInfoModel.FirstName = "";
                            FirstName = "";
                        }
                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.LastName))
                        {
                            LastName = _testingDemographicInfoModel.LastName;
                        }
                        else
                        {
                            _testingDemographicInfoModel.LastName = "";
                            LastName = "";
                        }
                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.ZipCode))
                            ZipCode = _testingDemographicInfoModel.ZipCode;
                        else
                        {
                            _testingDemographicInfoModel.ZipCode = "";
                            ZipCode = "";
                        }
                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.Address))
                            Address = _testingDemographicInfoModel.Address;
                        else
                        {
                            _testingDemographicInfoModel.Address = "";
                            Address = "";
                        }
                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.Email))
                            Email = _testingDemographicInfoModel.Email;
                        else
                        {
                            _testingDemographicInfoModel.Email = "";
                            Email = "";
                        }
                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.MiddleName))
                            MiddleName = _testingDemographicInfoModel.MiddleName;
                        else
                        {
                            _testingDemographicInfoModel.MiddleName = "";
                            MiddleName = "";
                        }
                        // A saved phone longer than ten characters is split at its last ten: "+44"
                        // followed by ten digits gives the code "+44" and the ten-digit number.
                        // Ten characters or fewer leave the number untouched and pick the first
                        // entry in PhoneCodeList, the lowest code after sorting.
                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.Phone) && _testingDemographicInfoModel.Phone.Length > 10)
                        {
                            PreferredPhone = _testingDemographicInfoModel.Phone.Substring(_testingDemographicInfoModel.Phone.Length - 10);
                            SelectedCountryPhoneCode = _testingDemographicInfoModel.Phone.Substring(0, _testingDemographicInfoModel.Phone.Length - 10);
                        }
                        else if (PhoneCodeList != null && PhoneCodeList.Count > 0)
                        {
                            SelectedCountryPhoneCode = PhoneCodeList[0];
                        }

                        // DateTime.MinValue means no date of birth was saved: the label shows
                        // AppResources.Select so submit insists on a date, while DatePickedDOB
                        // keeps today's date for the picker.
                        if (_testingDemographicInfoModel.Dob == DateTime.MinValue)
                        {
                            _testingDemographicInfoModel.Dob = DateTime.Parse("01/01/1900");
                            DOBPickedLabel = AppResources.Select;
                        }
                        else
                            DatePickedDOB = _testingDemographicInfoModel.Dob;

                        // _testingDemographicInfoModel is already assigned here, so the state load
                        // started by setting SelectedCountry can preselect the saved state, and
                        // the city and county loads after it can preselect the saved city and
                        // county.
                        string countrycode = null;
                        if (_testingDemographicInfoModel.CountryCode != null)
                        {
                            countrycode = _testingDemographicInfoModel.CountryCode;
                        }

                        if (CountryList != null && !string.IsNullOrEmpty(countrycode))
                        {
                            SelectedCountry = CountryList.Where(x => x.CountryCode.Equals(countrycode)).FirstOrDefault();
                            if (SelectedCountry == null)
                            {
                                // A saved code missing from the list falls back to index 0, the
                                // default entry, which loads no states.
                                SelectedCountry = CountryList[0];
                            }
                        }

                        // Ethnicity, race and gender are matched by code; a saved code not in the
                        // list leaves that selection null, which submit reports as missing when
                        // the field is visible.
                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.Ethnicity) && EthnicityList != null)
                            SelectedEthnicity = EthnicityList.Where(x => x.EthnicityCode.Equals(_testingDemographicInfoModel.Ethnicity)).FirstOrDefault();

                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.Race) && RaceList != null)
                            SelectedRace = RaceList.Where(x => x.RaceCode.Equals(_testingDemographicInfoModel.Race)).FirstOrDefault();

                        if (!string.IsNullOrEmpty(_testingDemographicInfoModel.Gender) && Genders != null)
                            SelectedGender = Genders.Where(x => x.GenderCode.Equals(_testingDemographicInfoModel.Gender)).FirstOrDefault();

                        // A time zone id of 0 means none was saved; it then only matches an entry
                        // whose id equals 0, and with no match the default entry chosen by
                        // GetTimeZoneApiAsync stays selected.
                        int timezone = 0;
                        if (_testingDemographicInfoModel.TimezoneId != 0)
                        {
                            timezone = _testingDemographicInfoModel.TimezoneId;
                        }

                        if (TimeZonesList != null)
                        {
                            var timezonemodel = TimeZonesList.Where(x => x.TimezoneId.Equals(timezone))?.FirstOrDefault();
                            if (timezonemodel != null)
                            {
                                SelectedTimeZones = timezonemodel;
                            }
                        }
                    }
                    else
                    {
                        // A null record is treated as a failure and offered for retry; code 10
                        // maps to the default branch of the retry switch.
                        if (!_failedFunctionsList.Contains(10))
                            _failedFunctionsList.Add(10);

                        AlertOnMainThread(AppResources.Unable_to_fetch_account_details_Please_try_again, true, isServerReachable);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedFunctionsList.Contains(10))
                    _failedFunctionsList.Add(10);

                AlertOnMainThread(AppResources.Unable_to_fetch_account_details_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Loads time zones with the signed-in user's token, puts the default entry first and
        /// selects it; an empty list hides the picker, a null one records failure 9.
        /// </summary>
        async Task GetTimeZoneApiAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var timeZones = await new APIConnector().GetTimezonesBearerAuthAsync();
                    if (timeZones != null)
                    {
                        if (timeZones.Count > 0)
                        {
                            IsTimeZoneVisible = true;

                            TimeZoneModel timeZonePlaceholder = TimeZoneModel.DefaultValues();
                            timeZones.Insert(0, timeZonePlaceholder);

                            TimeZonesList = new ObservableRangeCollection<TimeZoneModel>(timeZones);
                            SelectedTimeZones = TimeZonesList[0];
                        }
                        else
                        {
                            IsTimeZoneVisible = false;
                        }
                    }
                    else
                    {
                        if (!_failedFunctionsList.Contains(9))
                            _failedFunctionsList.Add(9);

                        AlertOnMainThread(AppResources.Unable_to_fetch_Time_Zones_Please_try_again, true, isServerReachable);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedFunctionsList.Contains(9))
                    _failedFunctionsList.Add(9);

                AlertOnMainThread(AppResources.Unable_to_fetch_Time_Zones_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Loads counties for the current country and state, reading both selections when it runs.
        /// It does nothing when either is null or the default entry, and turns the county picker
        /// off.
        /// </summary>
        async Task GetCountyFromCountryStateAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    if (SelectedCountry != null && !SelectedCountry.CountryName.Equals(AppResources.Select) && SelectedState != null && !SelectedState.StateName.Equals(AppResources.Select))
                    {
                        List<CountyModel> counties = await new APIConnector().GetCountiesAsync(SelectedCountry.CountryCode, SelectedState.StateCode);
                        if (counties != null)
                        {
                            if (counties.Count > 0)
                            {
                                IsCountyEnable = true;

                                CountyModel defaultValueSelect = CountyModel.DefaultValues();
                                counties.Insert(0, defaultValueSelect);
                                Counties = new ObservableRangeCollection<CountyModel>(counties);

                                // When updating the demographics, preselect the saved county
                                if (_testingDemographicInfoModel != null && _testingDemographicInfoModel.County != null && _testingDemographicInfoModel.State.Equals(SelectedState.StateCode))
                                {
                                    SelectedCounty = Counties.Where(x => x.CountyName.Equals(_testingDemographicInfoModel.County)).FirstOrDefault();
                                    Console.WriteLine(Counties.Where(x => x.CountyName.Equals(_testingDemographicInfoModel.County)).FirstOrDefault());
                                }
                                else
                                    SelectedCounty = Counties[0];
                            }
                            else
                            {
                                IsCountyEnable = false;
                            }
                        }
                        else
                        {
                            // A null list turns the picker off, so submit no longer asks for a
                            // county, and records failure 8 for retry.
                            IsCountyEnable = false;
                            if (!_failedFunctionsList.Contains(8))
                                _failedFunctionsList.Add(8);

                            AlertOnMainThread(AppResources.Unable_to_fetch_the_Counties_Please_try_again, true, isServerReachable);
                        }
                    }
                    else
                    {
                        IsCountyEnable = false;
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                IsCountyEnable = false;
                if (!_failedFunctionsList.Contains(8))
                    _failedFunctionsList.Add(8);

                AlertOnMainThread(AppResources.Unable_to_fetch_the_Counties_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Same flow as the county loader, for cities, with failure number 7; both run at the same
        /// time after a state change.
        /// </summary>
        async Task GetCityFromCountryStateAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    if (SelectedCountry != null && !SelectedCountry.CountryName.Equals(AppResources.Select) && SelectedState != null && !SelectedState.StateName.Equals(AppResources.Select))
                    {
                        List<CityModel> cities = await new APIConnector().GetCitiesAsync(SelectedCountry.CountryCode, SelectedState.StateCode);
                        if (cities != null)
                        {
                            if (cities.Count > 0)
                            {
                                IsCityEnable = true;

                                CityModel defaultValueSelect = CityModel.DefaultValues();
                                cities.Insert(0, defaultValueSelect);
                                Cities = new ObservableRangeCollection<CityModel>(cities);

                                // When updating the demographics, preselect the saved city
                                if (_testingDemographicInfoModel != null && _testingDemographicInfoModel.City != null && _testingDemographicInfoModel.State.Equals(SelectedState.StateCode))
                                {
                                    SelectedCity = Cities.Where(x => x.CityName.Equals(_testingDemographicInfoModel.City)).FirstOrDefault();
                                }
                                else
                                    SelectedCity = Cities[0];
                            }
                            else
                            {
                                IsCityEnable = false;
                            }
                        }
                        else
                        {
                            IsCityEnable = false;
                            if (!_failedFunctionsList.Contains(7))
                                _failedFunctionsList.Add(7);

                            AlertOnMainThread(AppResources.Unable_to_fetch_the_Cities_Please_try_again, true, isServerReachable);
                        }
                    }
                    else
                    {
                        IsCityEnable = false;
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                IsCityEnable = false;
                if (!_failedFunctionsList.Contains(7))
                    _failedFunctionsList.Add(7);

                AlertOnMainThread(AppResources.Unable_to_fetch_the_Cities_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Loads states for the selected country. A non-empty list selects either the saved state
        /// or the default entry and returns early; every other outcome, including the default
        /// country, falls through to ChangeStatusOfStateCountyCity.
        /// </summary>
        async Task GetStateFromCountryAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    if (SelectedCountry != null && !SelectedCountry.CountryName.Equals(AppResources.Select))
                    {
                        List<StateModel> states = await new APIConnector().GetStatesAsync(SelectedCountry.CountryCode);
                        if (states != null)
                        {
                            if (states.Count > 0)
                            {
                                IsStateAvailable = true;

                                StateModel defaultValueSelect = StateModel.DefaultValues();
                                states.Insert(0, defaultValueSelect);
                                StateList = new ObservableRangeCollection<StateModel>(states);

                                // When updating the demographics, preselect the saved state
                                if (_testingDemographicInfoModel != null && _testingDemographicInfoModel.State != null && _testingDemographicInfoModel.CountryCode.Equals(SelectedCountry.CountryCode))
                                {
                                    // Setting SelectedState here starts the city and county loads
                                    // for that state through its setter.
                                    SelectedState = StateList.Where(x => x.StateCode.Equals(_testingDemographicInfoModel.State)).FirstOrDefault();
                                }
                                else
                                    SelectedState = StateList[0];
                                return;
                            }
                            else
                            {
                                // A country without states empties the city and county lists in
                                // place, or creates empty ones if they were never loaded.
                                if (Counties != null)
                                    Counties.Clear();
                                else
                                    Counties = new ObservableRangeCollection<CountyModel>();

                                if (Cities != null)
                                    Cities.Clear();
                                else
                                    Cities = new ObservableRangeCollection<CityModel>();
                            }
                        }
                        else
                        {
                            if (!_failedFunctionsList.Contains(6))
                                _failedFunctionsList.Add(6);

                            AlertOnMainThread(AppResources.Unable_to_fetch_the_States_Please_try_again, true, isServerReachable);
                        }
                    }

                    // Reached for a country without states, a null list or the default country:
                    // the state is marked unavailable and the city and county pickers are switched
                    // off, so submit skips those checks.
                    ChangeStatusOfStateCountyCity();
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedFunctionsList.Contains(6))
                    _failedFunctionsList.Add(6);

                AlertOnMainThread(AppResources.Unable_to_fetch_the_States_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Loads countries, puts the default entry first and selects it; through the
        /// SelectedCountry setter this starts a state load, which ends in
        /// ChangeStatusOfStateCountyCity because the default entry loads no states.
        /// </summary>
        async Task GetCountryAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await new APIConnector().GetCountries();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsCountryVisible = true;

                            CountryPhoneCodeModel countryPlaceholder = CountryPhoneCodeModel.DefaultValues();
                            response.Insert(0, countryPlaceholder);

                            CountryList = new ObservableRangeCollection<CountryPhoneCodeModel>(response);
                            SelectedCountry = CountryList[0];
                        }
                        else
                        {
                            IsCountryVisible = false;
                        }
                    }
                    else
                    {
                        // Without a country list there can be no states, so the dependent pickers
                        // are switched off before the retry alert, with failure number 5.
                        ChangeStatusOfStateCountyCity();
                        if (!_failedFunctionsList.Contains(5))
                            _failedFunctionsList.Add(5);

                        AlertOnMainThread(AppResources.Unable_to_fetch_Countries_Please_try_again, true, isServerReachable);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                ChangeStatusOfStateCountyCity();
                if (!_failedFunctionsList.Contains(5))
                    _failedFunctionsList.Add(5);

                AlertOnMainThread(AppResources.Unable_to_fetch_Countries_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Marks the state as unavailable and switches off city and county, clearing their
        /// selections; the lists themselves are left as they are, and the flags alone make submit
        /// skip them.
        /// </summary>
        private void ChangeStatusOfStateCountyCity()
        {
            IsStateAvailable = false;
            SelectedCounty = null;
            SelectedCity = null;
            IsCityEnable = false;
            IsCountyEnable = false;
        }

        /// <summary>
        /// Builds PhoneCodeList from the phone-code response: distinct codes, parsed as integers,
        /// zero and negative values dropped, sorted by value, then prefixed with "+".
        /// </summary>
        async Task GetPhoneCodeAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    List<CountryPhoneCodeModel> responseList = await new APIConnector().GetPhoneCodes();

                    if (responseList != null)
                    {
                        if (responseList.Count > 0)
                        {
                            IsPreferredPhoneVisible = true;

                            List<string> PhoneList = new List<string>();
                            PhoneList = responseList.Select(c => c.CountryPhoneCode).ToList();
                            PhoneList = PhoneList.Distinct().ToList();
                            
                            // Sorting as numbers rather than text puts "7" before "44":
                            // ["91","1","44","1"] becomes ["91","1","44"], then [1,44,91], then
                            // ["+1","+44","+91"]. A code that is not a plain integer string makes
                            // Convert.ToInt32 throw and lands in the catch as failure 4.
                            var intConvertedPhoneList = PhoneList.Select(s => Convert.ToInt32(s)).ToList();
                            // A null code converts to 0, so this filter also removes it.
                            intConvertedPhoneList = intConvertedPhoneList.Where(d => d > 0).ToList();
                            intConvertedPhoneList.Sort();
                            PhoneList = intConvertedPhoneList.Select(s => Convert.ToString(s)).ToList();


                            PhoneList = PhoneList.Select(c => "+" + c).ToList();

                            PhoneCodeList = PhoneList;
                        }
                        else
                        {
                            IsPreferredPhoneVisible = false;
                        }
                    }
                    else
                    {
                        if (!_failedFunctionsList.Contains(4))
                            _failedFunctionsList.Add(4);

                        AlertOnMainThread(AppResources.Unable_to_fetch_Phone_Codes_Please_try_again, true, isServerReachable);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedFunctionsList.Contains(4))
                    _failedFunctionsList.Add(4);

                AlertOnMainThread(AppResources.Unable_to_fetch_Phone_Codes_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Loads ethnicities, puts the default entry first and selects it; an empty list hides the
        /// field, a null one records failure 3 for retry.
        /// </summary>
        async Task GetEthnicityAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await new APIConnector().GetEthnicityAsync();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsEthnicityVisible = true;

                            EthnicityModel defaultValueEthnicityCode = EthnicityModel.DefaultValues();
                            response.Insert(0, defaultValueEthnicityCode);

                            EthnicityList = new ObservableRangeCollection<EthnicityModel>(response);
                            SelectedEthnicity = EthnicityList[0];
                        }
                        else
                        {
                            IsEthnicityVisible = false;
                        }
                    }
                    else
                    {
                        if (!_failedFunctionsList.Contains(3))
                            _failedFunctionsList.Add(3);

                        AlertOnMainThread(AppResources.Unable_to_fetch_Ethnicities_Please_try_again, true, isServerReachable);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedFunctionsList.Contains(3))
                    _failedFunctionsList.Add(3);

                AlertOnMainThread(AppResources.Unable_to_fetch_Ethnicities_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Same flow for races, with failure number 2.
        /// </summary>
        async Task GetRaceAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await new APIConnector().GetRaceAsync();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsRaceVisible = true;

                            RaceModel defaultValueRaceCode = RaceModel.DefaultValues();
                            response.Insert(0, defaultValueRaceCode);

                            RaceList = new ObservableRangeCollection<RaceModel>(response);
                            SelectedRace = RaceList[0];
                        }
                        else
                        {
                            IsRaceVisible = false;
                        }
                    }
                    else
                    {
                        if (!_failedFunctionsList.Contains(2))
                            _failedFunctionsList.Add(2);

                        AlertOnMainThread(AppResources.Unable_to_fetch_the_list_of_Races_Please_try_again, true, isServerReachable);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedFunctionsList.Contains(2))
                    _failedFunctionsList.Add(2);

                AlertOnMainThread(AppResources.Unable_to_fetch_the_list_of_Races_Please_try_again, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Same flow for genders, except that a null result leaves the picker as it was with no
        /// alert, and an exception is only sent to App Center; no failure number is recorded.
        /// </summary>
        async Task GetGenderAsync()
        {
            bool isDataValid = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();

                if (isDataValid && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await new APIConnector().GetGenderAsync();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsGenderVisible = true;

                            GenderModel defaultValueGenderCode = GenderModel.DefaultValues();
                            response.Insert(0, defaultValueGenderCode);

                            Genders = new ObservableRangeCollection<GenderModel>(response);
                            SelectedGender = Genders[0];
                          Console.WriteLine("");
                        }
                        else
                        {
                            IsGenderVisible = false;
                        }
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, isServerReachable);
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

        /// <summary>
        /// Saves the testing demographics of a testing consent, then the consents kept for this
        /// step: the old format's testing consent (TestingConsentViewModel), or after sign-in the
        /// new format's list (the new format's registration saves its list with the security
        /// questions). Registration then goes on to the site key, a signed-in user to the menu.
        /// </summary>
        async Task SaveConsentDemographicsAsync(string email, string phone)
        {
            // Built from the form in the consent flow: the date of birth is sent as the DateTime
            // rather than the label, empty middle name and address become null, and the time zone
            // is 0 when none is selected. In registration the time zone list is never loaded, so
            // SelectedTimeZones stays null and 0 is sent.
            SaveUserDemographicParams demographicParams = new SaveUserDemographicParams()
            {
                UserName = _registrationDataModel.RegisterUser.UserName,
                FirstName = FirstName,
                MiddleName = MiddleName != "" ? MiddleName : null,
                LastName = LastName,
                Dob = DatePickedDOB,
                Gender = SelectedGender != null && !SelectedGender.GenderCode.Equals(AppResources.Select) ? SelectedGender.GenderCode : null,
                Race = SelectedRace != null ? SelectedRace.RaceCode : null,
                Ethnicity = SelectedEthnicity != null ? SelectedEthnicity.EthnicityCode : null,
                Email = email,
                Phone = phone,
                Address = Address != "" ? Address : null,
                City = SelectedCity != null ? SelectedCity.CityName : null,
                County = SelectedCounty != null ? SelectedCounty.CountyName : null,
                State = SelectedState != null ? SelectedState.StateCode : null,
                ZipCode = ZipCode,
                CountryCode = SelectedCountry != null ? SelectedCountry.CountryCode : null,
                TimezoneId = SelectedTimeZones != null && SelectedTimeZones.TimezoneId.HasValue ? SelectedTimeZones.TimezoneId.Value : 0
            };
            // If the demographics are not saved, no consent is saved and the flow stops on a plain
            // alert.
            if (!await new APIConnector().AddDemographicDetailsAsync(demographicParams))
            {
                AlertOnMainThread(AppResources.Failed_to_save_details_Please_try_again, false);
                return;
            }

            // Starts true so that a flow with no consents to save goes straight on to navigation.
            bool isConsentSaved = true;
            var consents = _registrationDataModel.ConsentUpdateList;
            if (consents != null && consents.Count > 0)
            {
                // Old format, or no consent settings: only the first consent in the list is saved,
                // with basic auth while registering and with the user's authentication otherwise.
                if (_registrationDataModel.UserConsentSettings == null || !_registrationDataModel.UserConsentSettings.NewConsentFormat)
                {
                    isConsentSaved = _registrationDataModel.IsRegistration
                        ? await new APIConnector().SaveSignedConsentBasicAuthAsync(consents[0])
                        : await new APIConnector().SaveSignedConsentAuthenticationAsync(consents[0]);
                }
                else if (!_registrationDataModel.IsRegistration)
                {
                    // New format for a signed-in user: every consent is saved under the signed-in
                    // user name, and the consent email is sent only after that save succeeds.
                    // During registration in the new format nothing is saved at this step.
                    isConsentSaved = await new APIConnector().SaveAllConsentsBearerAsync(consents, AdminSettings.User.UserName);
                    if (isConsentSaved)
                    {
                        await new APIConnector().SendConsentEmailV2Async(_registrationDataModel.RegisterUser, consents);
                    }
                }
            }
            if (!isConsentSaved)
            {
                AlertOnMainThread(AppResources.Unable_to_update_the_consent_status_Please_try_again, false);
                return;
            }

            // Navigation replaces or changes the main page, so it runs on the main thread. A
            // non-SSO registration moves on to the site key page; SSO registration and signed-in
            // users go to the menu.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (_registrationDataModel.IsRegistration && !_registrationDataModel.RegisterUser.SSOFlag)
                {
                    Application.Current.MainPage = new RegistrationSiteKeyPage(_registrationDataModel);
                }
                else
                {
                    ((App)Application.Current).ShowMenuPage(false);
                }
            });
        }

        /// <summary>
        /// Shows the testing key, then resets the testing page's new-test values and leaves through
        /// ExecuteOnCancelClick.
        /// </summary>
        private void DisplayTestingKeyAndPopMainThread(AddedTestModel addedTestDetails)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Testing_Key, AppResources.Test_added_successfully_Your_testing_reference_key_is + " " + addedTestDetails.TestingKey, "OK");

                    // Expects the stack to end in the testing page, the consent page and this
                    // page, so with four pages [menu, testing, consent, this] the entry at index 4
                    // - 3 = 1 is the testing page.
                    if (Application.Current.MainPage.Navigation.NavigationStack.Count > 2)
                    {
                        TestingViewModel testingViewModel = ((TestingPage)Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 3]).BindingContext as TestingViewModel;
                        if (testingViewModel != null)
                        {
                            testingViewModel.ResetTakeNewTestValues();
                        }
                    }
                    ExecuteOnCancelClick();
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows one alert at a time. A retry alert replays every recorded failed loader on Retry
        /// and leaves the page on Cancel. The offline message uses the connectivity alert, and any
        /// other message gets a plain OK alert.
        /// </summary>
        private void AlertOnMainThread(string message, bool isRetry, bool isServerReachable = true)
        {
            if (!_alertVisible)
            {
                // Set before the alert is scheduled, so other loaders that fail in the same load
                // only add their failure numbers; one Retry then replays all of them.
                _alertVisible = true;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (isRetry)
                    {
                        bool val = await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, AppResources.Retry, AppResources.cancel);
                        // Cleared before the retries run, so a loader that fails again can show
                        // its own alert.
                        _alertVisible = false;
                        if (val)
                        {
                            if (_failedFunctionsList != null && _failedFunctionsList.Count > 0)
                            {
                                // Runs over a copy because each entry is removed from the real
                                // list before its loader runs; a loader that fails again adds its
                                // number back for the next retry.
                                foreach (var function in _failedFunctionsList.ToList())
                                {
                                    _failedFunctionsList.Remove(function);

                                    switch (function)
                                    {
                                        case 1:
                                            await GetGenderAsync();
                                            break;
                                        case 2:
                                            await GetRaceAsync();
                                            break;
                                        case 3:
                                            await GetEthnicityAsync();
                                            break;
                                        case 4:
                                            await GetPhoneCodeAsync();
                                            break;
                                        case 5:
                                            await GetCountryAsync();
                                            break;
                                        case 6:
                                            await GetStateFromCountryAsync();
                                            break;
                                        case 7:
                                            await GetCityFromCountryStateAsync();
                                            break;
                                        case 8:
                                            await GetCountyFromCountryStateAsync();
                                            break;
                                        case 9:
                                            await GetTimeZoneApiAsync();
                                            break;
                                        // Failure number 10, and any number not listed above,
                                        // reloads the saved demographics.
                                        default:
                                            await GetTestingDemographicInfoAsync();
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ExecuteOnCancelClick();
                        }
                    }
                    else if (message.Equals(AppResources.Your_internet_connection_offline))
                    {
                        // _alertVisible is cleared as soon as the connectivity alert is called,
                        // without waiting for it to close.
                        ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                        _alertVisible = false;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                        _alertVisible = false;
                    }  
                });
            }
        }

        /// <summary>
        /// When the page below this one is the new-test consent page, that page is removed first,
        /// so the pop goes back past it to the page before the consent.
        /// </summary>
        public async void ExecuteOnCancelClick()
        {
            // With two pages or fewer there is no consent page below to remove, and only the pop
            // runs.
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 2)
            {
                Page previousPage = Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2];
                if (previousPage.BindingContext is TakeNewTestConsentViewModel)
                {
                    Application.Current.MainPage.Navigation.RemovePage(previousPage);
                }
            }
            await PopPageAsync();
        }

        #endregion
    }
}
