/*
 * Drives a page where an employee orders test kits. The constructor starts a background load that
 * fetches countries, vendors, test kit types, order types and the user's saved order details, in
 * that order. Each list gets a placeholder entry, and the saved details then pick the matching
 * entries and fill the address and charge back fields. Picking a country reloads the states. Every
 * fetch failure is recorded by its index in _failedAPIsList so the Retry button of the shared
 * alert can run it again. Submit checks each field in turn, stops at the first problem with an
 * alert, and posts the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenlaVik.Resx;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters;
using RenlaVik.Services;
using RenlaVik.Settings;
using System.Windows.Input;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace RenlaVik.ViewModels.WorkMatters.OrderTests
{
    /// <summary>
    /// Holds the bindable state of the order form, its commands, and the loaders that fill it.
    /// Every property setter raises NotifyPropertyChanged, so the page updates whenever a loader or
    /// the user changes a value.
    /// </summary>
    public class PlaceOrderViewModel : BaseViewModel
    {
        private bool _isPageBusy;
        /// <summary>
        /// Shows the busy indicator while a load or submit runs. The constructor sets it true, and
        /// CallAPIs only clears it after all five initial loads have finished. Each retry and each
        /// submit sets it and clears it again.
        /// </summary>
        public bool IsPageBusy
        {
            get { return _isPageBusy; }
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged(nameof(IsPageBusy));
            }
        }

        private string _indicatorLabel;
        public string IndicatorLabel
        {
            get { return _indicatorLabel; }
            set
            {
                _indicatorLabel = value;
                NotifyPropertyChanged(nameof(IndicatorLabel));
            }
        }

        private bool _isIndicatorLabelVisible;
        public bool IsIndicatorLabelVisible
        {
            get { return _isIndicatorLabelVisible; }
            set
            {
                _isIndicatorLabelVisible = value;
                NotifyPropertyChanged(nameof(IsIndicatorLabelVisible));
            }
        }

        private string _employer;
        public string EmployerName
        {
            get { return _employer; }
            set
            {
                _employer = value;
                NotifyPropertyChanged(nameof(EmployerName));
            }
        }

        private string _orderTypeLabel;
        public string OrderTypeLabel
        {
            get { return _orderTypeLabel; }
            set
            {
                _orderTypeLabel = value;
                NotifyPropertyChanged(nameof(OrderTypeLabel));
            }
        }

        private ObservableRangeCollection<TestKitTypeModel> _testKitTypes;
        public ObservableRangeCollection<TestKitTypeModel> TestKitTypes
        {
            get { return _testKitTypes; }
            set
            {
                _testKitTypes = value;
                NotifyPropertyChanged(nameof(TestKitTypes));
            }
        }

        private TestKitTypeModel _selectedTestKitType;
        public TestKitTypeModel SelectedTestKitType
        {
            get { return _selectedTestKitType; }
            set
            {
                _selectedTestKitType = value;
                NotifyPropertyChanged(nameof(SelectedTestKitType));
            }
        }

        private string _testKitQuantityValue;
        /// <summary>
        /// Kept as text so Submit can tell three cases apart: an empty value, text that is not a
        /// number, and a number outside the allowed range.
        /// </summary>
        public string TestKitQuantityValue
        {
            get { return _testKitQuantityValue; }
            set
            {
                _testKitQuantityValue = value;
                NotifyPropertyChanged(nameof(TestKitQuantityValue));
            }
        }

        private int _totalTestKitQuantity;
        /// <summary>
        /// Copied from the saved order details. Together with RemainingTestKitDays, it decides
        /// whether the quantity label is shown.
        /// </summary>
        public int TotalTestKitQuantity
        {
            get { return _totalTestKitQuantity; }
            set
            {
                _totalTestKitQuantity = value;
                NotifyPropertyChanged(nameof(TotalTestKitQuantity));
            }
        }

        private int _remainingTestKitDays;
        public int RemainingTestKitDays
        {
            get { return _remainingTestKitDays; }
            set
            {
                _remainingTestKitDays = value;
                NotifyPropertyChanged(nameof(RemainingTestKitDays));
            }
        }

        private int _remainingTestKitQuantity;
        /// <summary>
        /// The most kits the user may still order, taken from the saved details. Submit rejects any
        /// quantity above this number.
        /// </summary>
        public int RemainingTestKitQuantity
        {
            get { return _remainingTestKitQuantity; }
            set
            {
                _remainingTestKitQuantity = value;
                NotifyPropertyChanged(nameof(RemainingTestKitQuantity));
            }
        }

        private string _chargeBackCodeText;
        public string ChargeBackCodeText
        {
            get { return _chargeBackCodeText; }
            set
            {
                _chargeBackCodeText = value;
                NotifyPropertyChanged(nameof(ChargeBackCodeText));
            }
        }

        private string _chargeBackCodeTitle;
        public string ChargeBackCodeTitle
        {
            get { return _chargeBackCodeTitle; }
            set
            {
                _chargeBackCodeTitle = value;
                NotifyPropertyChanged(nameof(ChargeBackCodeTitle));
            }
        }

        private bool _isChargeBackCodeRequired;
        /// <summary>
        /// When true, Submit refuses an empty charge back code. The alert for that case uses
        /// ChargeBackCodeTitle as the field name.
        /// </summary>
        public bool IsChargeBackCodeRequired
        {
            get { return _isChargeBackCodeRequired; }
            set
            {
                _isChargeBackCodeRequired = value;
                NotifyPropertyChanged(nameof(IsChargeBackCodeRequired));
            }
        }

        private string _streetAddress;
        public string StreetAddressText
        {
            get { return _streetAddress; }
            set
            {
                _streetAddress = value;
                NotifyPropertyChanged(nameof(StreetAddressText));
            }
        }

        private string _selectedCityName;
        public string SelectedCityName
        {
            get { return _selectedCityName; }
            set
            {
                _selectedCityName = value;
                NotifyPropertyChanged(nameof(SelectedCityName));
            }
        }

        private string _zipCodeText;
        public string ZipCodeText
        {
            get { return _zipCodeText; }
            set
            {
                _zipCodeText = value;
                NotifyPropertyChanged(nameof(ZipCodeText));
            }
        }

        private ObservableRangeCollection<VendorModel> _vendorList;
        public ObservableRangeCollection<VendorModel> VendorList
        {
            get { return _vendorList; }
            set
            {
                _vendorList = value;
                NotifyPropertyChanged(nameof(VendorList));
            }
        }

        private VendorModel _selectedVendor;
        public VendorModel SelectedVendor
        {
            get { return _selectedVendor; }
            set
            {
                _selectedVendor = value;
                NotifyPropertyChanged(nameof(SelectedVendor));
            }
        }

        private ObservableRangeCollection<CountryPhoneCodeModel> _countryList;
        public ObservableRangeCollection<CountryPhoneCodeModel> CountryList
        {
            get { return _countryList; }
            set
            {
                _countryList = value;
                NotifyPropertyChanged(nameof(CountryList));
            }
        }

        private CountryPhoneCodeModel _selectedCountry;
        /// <summary>
        /// Choosing a country also resets the state and loads that country's states.
        /// </summary>
        public CountryPhoneCodeModel SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                // Only a real change clears the state and starts a reload. Setting the same
                // country again just raises the change notification.
                if (value != _selectedCountry)
                {
                    _selectedCountry = value;
                    // Cleared before the reload so a state from the previous country is not kept.
                    // Submit also checks that the state's country code matches the selected
                    // country.
                    SelectedState = null;
                    IsPageBusy = true;
                    // This call is not awaited. The state list arrives later, while the setter has
                    // already returned and the rest of the caller keeps running.
                    GetStateFromCountryAsync(true);
                }
                NotifyPropertyChanged(nameof(SelectedCountry));
            }
        }

        private ObservableRangeCollection<StateModel> _stateList;
        /// <summary>
        /// Null means no states have been loaded yet. An empty list means the selected country has
        /// no states, and Submit then sends the order without one.
        /// </summary>
        public ObservableRangeCollection<StateModel> StateList
        {
            get { return _stateList; }
            set
            {
                _stateList = value;
                NotifyPropertyChanged(nameof(StateList));
            }
        }

        private StateModel _selectedState;
        public StateModel SelectedState
        {
            get { return _selectedState; }
            set
            {
                _selectedState = value;
                NotifyPropertyChanged(nameof(SelectedState));
            }
        }

        private bool _IsstateAvailable;
        public bool IsStateAvailable
        {
            get { return _IsstateAvailable; }
            set
            {
                _IsstateAvailable = value;
                NotifyPropertyChanged(nameof(IsStateAvailable));
            }
        }

        private ObservableRangeCollection<OrderTypeModel> _orderTypeList;
        public ObservableRangeCollection<OrderTypeModel> OrderTypeList
        {
            get { return _orderTypeList; }
            set
            {
                _orderTypeList = value;
                NotifyPropertyChanged(nameof(OrderTypeList));
            }
        }

        private OrderTypeModel _selectedOrderType;
        /// <summary>
        /// Chosen from OrderTypeList. Unlike the other lists, it defaults to the first real entry
        /// at index 1 rather than to the placeholder.
        /// </summary>
        public OrderTypeModel SelectedOrderType
        {
            get { return _selectedOrderType; }
            set
            {
                _selectedOrderType = value;
                NotifyPropertyChanged(nameof(SelectedOrderType));
            }
        }
        
        private bool _isTestKitQuantityLabelVisible;
        public bool IsTestKitQuantityLabelVisible
        {
            get { return _isTestKitQuantityLabelVisible; }
            set
            {
                _isTestKitQuantityLabelVisible = value;
                NotifyPropertyChanged(nameof(IsTestKitQuantityLabelVisible));
            }
        }

        /// <summary>
        /// Picker commands expect the Picker itself as their command parameter. OnMenuSelected and
        /// OnCancelCommand both close the page.
        /// </summary>
        public ICommand OnMenuSelected { get; private set; }
        public ICommand OnCancelCommand { get; private set; }
        public ICommand SubmitCommand { get; private set; }
        public ICommand CountryPickerClicked { get; private set; }
        public ICommand StateClicked { get; private set; }
        public ICommand CityPickerClicked { get; private set; }
        public ICommand VendorPickerCommand { get; private set; }
        public ICommand TestKitTypePickerCommand { get; private set; }
        public ICommand OrderTypeClicked { get; private set; }

        /// <summary>
        /// The user's saved order details from GetUserOrderInfoAsync. It is null until that call
        /// succeeds. Submit refuses to run without it and copies the server's limits from it into
        /// the order.
        /// </summary>
        private UserOrderInfoModel _userOrderInfoModel;
        /// <summary>
        /// Holds the indexes of the loaders that failed: 1 countries, 2 vendors, 3 test kit types,
        /// 4 order types, 5 user order info, 6 states. Each index is added at most once.
        /// </summary>
        private List<int> _failedAPIsList = new List<int>();
        /// <summary>
        /// True until CallAPIs finishes its sequence. While it is true, GetStateFromCountryAsync
        /// leaves IsPageBusy set, so a state load started by the initial country selection cannot
        /// hide the indicator in the middle of the load.
        /// </summary>
        private bool _initializing = true;

        /// <summary>
        /// Sets the starting values and wires the commands, then starts the data load without
        /// waiting for it.
        /// </summary>
        public PlaceOrderViewModel()
        {
            IsIndicatorLabelVisible = false;
            IsPageBusy = true;

            // A first value for the employer name. GetUserOrderInfoAsync replaces it with the
            // server's employer name when the server provides one.
            EmployerName = AdminSettings.User.Employer;
            TestKitQuantityValue = null;
            IsChargeBackCodeRequired = false;
            TotalTestKitQuantity = 0;
            RemainingTestKitDays = 0;
            RemainingTestKitQuantity = 0;
            IsTestKitQuantityLabelVisible = false;

            OnMenuSelected = new Command(ExecuteOnMenuSelected);
            // Cancel uses the same handler as the menu, so both just close the page.
            OnCancelCommand = new Command(ExecuteOnMenuSelected);
            SubmitCommand = new Command(ExecuteSubmitCommand);
            CountryPickerClicked = new Command(ExecuteCountryPickerClickedCommand);
            StateClicked = new Command(ExecuteStateClickedCommand);
            CityPickerClicked = new Command(ExecuteCityPickerClickedCommand);
            VendorPickerCommand = new Command(ExecuteVendorPickerCommand);
            TestKitTypePickerCommand = new Command(ExecuteTestKitTypePickerCommand);
            OrderTypeClicked = new Command(ExecuteOrderTypeClickedCommand);

            // CallAPIs runs on a thread pool thread, so the constructor returns at once. The
            // property changes from the loaders happen off the main thread, and every alert goes
            // through AlertOnMainThread.
            Task.Run(async () =>
            {
                await CallAPIs();
            });
        }

        /// <summary>
        /// Runs the initial loaders one after another. The user order info comes last, so the four
        /// list loaders see _userOrderInfoModel as null on the first pass and pick their defaults.
        /// GetUserOrderInfoAsync then moves those selections to the saved values.
        /// </summary>
        private async Task CallAPIs()
        {
            try
            {
                // Without a user id no request is made. The page shows the load error and closes.
                if (!string.IsNullOrEmpty(AdminSettings.User.UserId))
                {
                    IsPageBusy = true;
                    // The loaders catch their own errors and record failures, so one failed loader
                    // does not stop the ones after it.
                    await GetCountryAsync();
                    await GetVendorInfoAsync();
                    await GetTestKitTypesAsync();
                    await GetOrderTypesAsync();
                    await GetUserOrderInfoAsync();
                    IsPageBusy = false;
                    // Cleared only after the whole sequence. Any state load that ends after this
                    // point will clear IsPageBusy itself.
                    _initializing = false;
                }
                else
                {
                    // The last argument is true, so the page closes once the user dismisses this
                    // alert.
                    AlertOnMainThread($"{AppResources.Unable_to_load_order_details_Please_try_again_later}", false, true, true);
                }
            }
            catch (Exception ex)
            {
                // Only errors thrown outside the loaders land here, because each loader catches
                // its own. The error is logged, then the load error alert closes the page.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                AlertOnMainThread($"{AppResources.Unable_to_load_order_details_Please_try_again_later}", false, true, true);
            }
        }

        /// <summary>
        /// Builds an EmployeeOrderModel from the form. The checks run in a fixed order, and the
        /// first failure shows an alert and returns, so only one problem is reported at a time.
        /// Only after every check passes is the order posted to the server.
        /// </summary>
        private async void ExecuteSubmitCommand(object obj)
        {
            try
            {
                // Set before any check. The finally block clears it on every path, including the
                // early returns.
                IsPageBusy = true;
                System.Console.WriteLine("PlaceOrderViewModel : ExecuteSubmitCommand - executing");

                // The saved details supply fields the order needs, such as the window days and
                // remaining quantity. Without them the page shows an error and closes.
                if (_userOrderInfoModel == null)
                {
                    AlertOnMainThread($"{AppResources.Unable_to_place_order_request_Please_try_again_later}", false, true, true);
                    return;
                }

                var OrderPostModel = new EmployeeOrderModel();
                // int.Parse throws on a non-numeric user id. The catch below then logs the error
                // and closes the page with the order error alert.
                OrderPostModel.UserId = (long?)int.Parse(AdminSettings.User.UserId);
                // The employer id comes from the user's settings first and from the saved order
                // details second. If neither has one, the order cannot be placed and the page
                // closes.
                if (!string.IsNullOrEmpty(AdminSettings.User.EmployerId))
                {
                    OrderPostModel.EmployerId = AdminSettings.User.EmployerId;
                }
                else if (!string.IsNullOrEmpty(_userOrderInfoModel.EmployerId))
                {
                    OrderPostModel.EmployerId = _userOrderInfoModel.EmployerId;
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Unable_to_place_order_request_Please_try_again_later}", false, true, true);
                    return;
                }

                if (!string.IsNullOrEmpty(EmployerName))
                {
                    OrderPostModel.EmployerName = EmployerName;
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Employer_name_is_required}", false, true);
                    return;
                }

                // Each list starts with a placeholder from DefaultValues(). A selection whose name
                // equals the placeholder's name counts as nothing chosen.
                var vendorDefaultValue = VendorModel.DefaultValues();
                if (SelectedVendor != null && SelectedVendor.VendorName != vendorDefaultValue.VendorName)
                {
                    if (SelectedVendor.VendorID != null)
                    {
                        OrderPostModel.VendorId = SelectedVendor.VendorID;
                    }
                    else
                    {
                        AlertOnMainThread($"{AppResources.Vendor_name_is_required}", false, true);
                        return;
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Vendor_name_is_required}", false, true);
                    return;
                }

                // Same rule for the order type. The name is compared with the placeholder, but the
                // id is what gets sent.
                var orderTypeDefaultValue = OrderTypeModel.DefaultValues();
                if (SelectedOrderType != null && SelectedOrderType.OrderType != orderTypeDefaultValue.OrderType)
                {
                    if (SelectedOrderType.orderTypeId != null)
                    {
                        OrderPostModel.OrderType = SelectedOrderType.orderTypeId;
                    }
                    else
                    {
                        AlertOnMainThread($"{AppResources.Order_type_is_required}", false, true);
                        return;
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Order_type_is_required}", false, true);
                    return;
                }

                // Test kit types are checked the same way, except that the id is a string and must
                // not be empty.
                var testKitTypeDefaultValue = TestKitTypeModel.DefaultValues();
                if (SelectedTestKitType != null && SelectedTestKitType.TestType != testKitTypeDefaultValue.TestType)
                {
                    if (!string.IsNullOrEmpty(SelectedTestKitType.TestTypeID))
                    {
                        OrderPostModel.TestTypeId = SelectedTestKitType.TestTypeID;
                    }
                    else
                    {
                        AlertOnMainThread($"{AppResources.Test_Type_is_required}", false, true);
                        return;
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Test_Type_is_required}", false, true);
                    return;
                }

                // A code that was entered is always sent. An empty code is only refused when the
                // saved details mark it as required.
                if (!string.IsNullOrEmpty(ChargeBackCodeText))
                {
                    OrderPostModel.ChargeBackCode = ChargeBackCodeText;
                }
                else if (IsChargeBackCodeRequired)
                {
                    AlertOnMainThread($"{ChargeBackCodeTitle} {AppResources.Is_Required}", false, true);
                    return;
                }

                // Worked example with RemainingTestKitQuantity at 2. The text "abc" fails
                // TryParse, "0" fails the check that the value is above zero, and "3" fails the
                // limit check with the message "more than 2". Only "1" or "2" get through.
                if (!string.IsNullOrEmpty(TestKitQuantityValue))
                {
                    if (!int.TryParse(TestKitQuantityValue, out int intValue))
                    {
                        AlertOnMainThread($"{AppResources.Enter_a_valid_Test_Kit_Quantity}", false, true);
                        return;
                    }
                    int testKitQuantity = int.Parse(TestKitQuantityValue);
                    if (testKitQuantity <= 0)
                    {
                        AlertOnMainThread($"{AppResources.Enter_a_valid_Test_Kit_Quantity}", false, true);
                        return;
                    }
                    if (testKitQuantity > RemainingTestKitQuantity)
                    {
                        AlertOnMainThread($"{AppResources.You_cannot_place_order_for_more_than} {RemainingTestKitQuantity} {AppResources.Test_Kit_s}", false, true);
                        return;
                    }
                    // The original text is sent, not the parsed number.
                    OrderPostModel.TestKitQuantity = TestKitQuantityValue;
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Test_kit_quantity_is_required}", false, true);
                    return;
                }
                
                if (!string.IsNullOrEmpty(StreetAddressText))
                {
                    OrderPostModel.Address = StreetAddressText;
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Street_Address_is_required}", false, true);
                    return;
                }

                if (!string.IsNullOrEmpty(SelectedCityName))
                {
                    OrderPostModel.City = SelectedCityName;
                }
                else
                {
                    AlertOnMainThread($"{AppResources.City_is_required}", false, true);
                    return;
                }
                
                // A country counts as chosen only if it is not the placeholder and has a country
                // code. The code is what gets sent.
                var countryDefaultValue = CountryPhoneCodeModel.DefaultValues();
                if (SelectedCountry != null && SelectedCountry.CountryName != countryDefaultValue.CountryName &&
                    !string.IsNullOrEmpty(SelectedCountry.CountryCode))
                {
                    OrderPostModel.Country = SelectedCountry.CountryCode;
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Country_is_required}", false, true);
                    return;
                }

                var stateDefaultValue = StateModel.DefaultValues();
                // The empty-list case depends on StateList being non-null. If no states were ever
                // loaded, the null list falls through to the checks below, which need a selected
                // state.
                if (StateList != null && StateList.Count == 0)
                {
                    // The selected country has no states, so no state is sent.
                }
                else if (SelectedState != null && SelectedState.StateName != stateDefaultValue.StateName)
                {
                    // The state's country code must equal the selected country's code. This
                    // rejects a state left over from a country whose state list was still loading.
                    if (!string.IsNullOrEmpty(SelectedState.StateCode) && SelectedCountry != null && SelectedState.CountryCode == SelectedCountry.CountryCode)
                    {
                        OrderPostModel.State = SelectedState.StateCode;
                    }
                    else
                    {
                        AlertOnMainThread($"{AppResources.State_Province_is_required}", false, true);
                        return;
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.State_Province_is_required}", false, true);
                    return;
                }

                // A ZIP code must be five characters that parse as an int. For example, "02139"
                // passes and keeps its leading zero, because the text is sent as it is. "123456"
                // fails the length check.
                if (!string.IsNullOrEmpty(ZipCodeText))
                {
                    if (!int.TryParse(ZipCodeText, out int intValue) || ZipCodeText.Length != 5)
                    {
                        AlertOnMainThread($"{AppResources.Invalid_Zipcode}", false, true);
                        return;
                    }
                    // Rejects values that parse to zero or below, such as "00000" or "-1234". Both
                    // are five characters long and pass the earlier check.
                    if (int.Parse(ZipCodeText) > 0)
                    {
                        OrderPostModel.ZipCode = ZipCodeText;
                    }
                    else
                    {
                        AlertOnMainThread($"{AppResources.Invalid_Zipcode}", false, true);
                        return;
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Zip_Code_Postal_Code_is_required}", false, true);
                    return;
                }
                
                // These three fields come from the server's saved details, not from the form.
                OrderPostModel.ChargeBackCodeRequired = _userOrderInfoModel.ChargeBackCodeRequired;
                OrderPostModel.WindowTimeDays = _userOrderInfoModel.WindowTimeDays;
                OrderPostModel.RemainingQuantity = _userOrderInfoModel.RemainingQuantity;

                // A new APIConnector is created for each call, just as the loaders do.
                var apiResponse = await new APIConnector().PlaceEmployeeOrderAsync(OrderPostModel);
                // A null response shows a plain error and keeps the page open, so the user can
                // submit again.
                if (apiResponse == null)
                {
                    AlertOnMainThread($"{AppResources.Unable_to_place_order_request_Please_try_again_later}", false, true);
                }
                else
                {
                    // Only a successful order closes the page after its alert.
                    if (apiResponse.OrderPlaced)
                    {
                        AlertOnMainThread($"{AppResources.Order_placed_successfully}", false, true, true);
                    }
                    else
                    {
                        // A rejected order shows the server's message when one is given, and the
                        // generic error otherwise. The page stays open in both cases.
                        if (!string.IsNullOrEmpty(apiResponse.Message))
                        {
                            AlertOnMainThread($"{apiResponse.Message}", false, true);
                        }
                        else
                        {
                            AlertOnMainThread($"{AppResources.Unable_to_place_order_request_Please_try_again_later}", false, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error thrown while building or sending the order ends here. It is logged,
                // and the page closes after the alert.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                AlertOnMainThread($"{AppResources.Unable_to_place_order_request_Please_try_again_later}", false, true, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Shared by the menu and cancel commands. Any error from closing the page is only logged.
        /// </summary>
        private async void ExecuteOnMenuSelected()
        {
            try
            {
                await PopPageAsync();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the vendor picker by focusing the Picker passed as the command parameter. Any
        /// other parameter is ignored.
        /// </summary>
        private void ExecuteVendorPickerCommand(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (obj is Picker vendorPicker)
                    {
                        vendorPicker.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the country picker the same way.
        /// </summary>
        private void ExecuteCountryPickerClickedCommand(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (obj is Picker countryPicker)
                    {
                        countryPicker.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The state picker only opens once a country has been selected, because the states depend
        /// on it.
        /// </summary>
        private void ExecuteStateClickedCommand(object obj)
        {
            try
            {
                if (SelectedCountry != null && obj != null)
                {
                    if (obj is Picker statePicker)
                    {
                        statePicker.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the city control when the parameter is a Picker.
        /// </summary>
        private void ExecuteCityPickerClickedCommand(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (obj is Picker cityPicker)
                    {
                        cityPicker.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the test kit type picker the same way.
        /// </summary>
        private void ExecuteTestKitTypePickerCommand(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (obj is Picker testKitTypePicker)
                    {
                        testKitTypePicker.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the order type picker the same way.
        /// </summary>
        private void ExecuteOrderTypeClickedCommand(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (obj is Picker orderTypePicker)
                    {
                        orderTypePicker.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        
        /// <summary>
        /// Loads the assigned vendors and puts the placeholder at index 0. It selects the saved
        /// vendor when the saved details name one, and the placeholder otherwise.
        /// </summary>
        private async Task GetVendorInfoAsync()
        {
            bool continueCalling = true;
            // The index recorded in _failedAPIsList, so the Retry handler in AlertOnMainThread
            // knows to call this loader again.
            int apiIndex = 2;
            try
            {
                // Checks that the server is reachable and the device is online before fetching. If
                // either check fails, the offline alert is shown and the page closes.
                var serverReachable = await new APIConnector().IsServerReachable();
                if (continueCalling && serverReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var vendorInfoResponse = await new APIConnector().GetAssignedVendorAsync();
                    if (vendorInfoResponse != null)
                    {
                        // An empty vendor list is not treated as a failure. VendorList and
                        // SelectedVendor keep their old values, and no alert is shown.
                        if (vendorInfoResponse.Count > 0)
                        {
                            var defaultValue = VendorModel.DefaultValues();
                            vendorInfoResponse.Insert(0, defaultValue);

                            VendorList = new ObservableRangeCollection<VendorModel>(vendorInfoResponse);
                            if (_userOrderInfoModel != null && _userOrderInfoModel.VendorID > 0)
                            {
                                // If the saved vendor id is not in the list, the placeholder is
                                // selected instead, and Submit will then ask for a vendor.
                                SelectedVendor = VendorList.Where(x => x.VendorID == _userOrderInfoModel.VendorID).FirstOrDefault();
                                if (SelectedVendor == null)
                                {
                                    SelectedVendor = VendorList[0];
                                }
                            }
                            else
                            {
                                SelectedVendor = VendorList[0];
                            }
                        }
                    }
                    else
                    {
                        // A null response is recorded for retry, and the alert offers Retry or
                        // Cancel.
                        if (!_failedAPIsList.Contains(apiIndex))
                        {
                            _failedAPIsList.Add(apiIndex);
                        }
                        AlertOnMainThread($"{AppResources.Unable_to_fetch_the_vendor_details_Please_try_again}", true, true);
                    }
                }
                else
                {
                    // Passes serverReachable through, so the offline alert can tell an unreachable
                    // server from a missing connection.
                    AlertOnMainThread($"{AppResources.Your_internet_connection_offline}", false, serverReachable);
                }
            }
            catch (Exception ex)
            {
                // Thrown errors are recorded and offered for retry in the same way as a null
                // response.
                if (!_failedAPIsList.Contains(apiIndex))
                {
                    _failedAPIsList.Add(apiIndex);
                }
                AlertOnMainThread($"{AppResources.Unable_to_fetch_the_vendor_details_Please_try_again}", true, true);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Loads the test kit types with the placeholder at index 0. It selects the saved type when
        /// the saved id is a positive number, and the placeholder otherwise.
        /// </summary>
        private async Task GetTestKitTypesAsync()
        {
            bool continueCalling = true;
            int apiIndex = 3;
            try
            {
                var serverReachable = await new APIConnector().IsServerReachable();
                if (continueCalling && serverReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var testKitTypesResponse = await new APIConnector().GetSelfOrderingTestKitTypesById();
                    if (testKitTypesResponse != null)
                    {
                        if (testKitTypesResponse.Count > 0)
                        {
                            var defaultValue = TestKitTypeModel.DefaultValues();
                            testKitTypesResponse.Insert(0, defaultValue);

                            TestKitTypes = new ObservableRangeCollection<TestKitTypeModel>(testKitTypesResponse);
                            // int.Parse throws if the saved TestTypeId is not numeric. The catch
                            // then records this loader as failed.
                            if (_userOrderInfoModel != null && _userOrderInfoModel.TestTypeId != null && int.Parse(_userOrderInfoModel.TestTypeId) > 0)
                            {
                                SelectedTestKitType = TestKitTypes.Where(x => x.TestTypeID == _userOrderInfoModel.TestTypeId).FirstOrDefault();
                                if (SelectedTestKitType == null)
                                {
                                    SelectedTestKitType = TestKitTypes[0];
                                }
                            }
                            else
                            {
                                SelectedTestKitType = TestKitTypes[0];
                            }
                        }
                    }
                    else
                    {
                        if (!_failedAPIsList.Contains(apiIndex))
                        {
                            _failedAPIsList.Add(apiIndex);
                        }
                        AlertOnMainThread($"{AppResources.Unable_to_fetch_Test_Types_Please_try_again}", true, true);
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Your_internet_connection_offline}", false, serverReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedAPIsList.Contains(apiIndex))
                {
                    _failedAPIsList.Add(apiIndex);
                }
                AlertOnMainThread($"{AppResources.Unable_to_fetch_Test_Types_Please_try_again}", true, true);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Loads the countries with the placeholder at index 0. Assigning SelectedCountry here goes
        /// through its setter, so a state load starts as well.
        /// </summary>
        private async Task GetCountryAsync()
        {
            bool continueCalling = true;
            int apiIndex = 1;
            try
            {
                var serverReachable = await new APIConnector().IsServerReachable();
                if (continueCalling && serverReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var countriesResponse = await new APIConnector().GetCountries();
                    if (countriesResponse != null)
                    {
                        if (countriesResponse.Count > 0)
                        {
                            var defaultValue = CountryPhoneCodeModel.DefaultValues();
                            countriesResponse.Insert(0, defaultValue);

                            CountryList = new ObservableRangeCollection<CountryPhoneCodeModel>(countriesResponse);
                            if (_userOrderInfoModel != null && _userOrderInfoModel.Country != null)
                            {
                                // On the first pass _userOrderInfoModel is still null, so this
                                // branch only runs on a retry made after the saved details have
                                // loaded.
                                SelectedCountry = CountryList.Where(x => x.CountryCode == _userOrderInfoModel.Country).FirstOrDefault();
                                if (SelectedCountry == null)
                                {
                                    SelectedCountry = CountryList[0];
                                }
                            }
                            else
                            {
                                SelectedCountry = CountryList[0];
                            }
                        }
                    }
                    else
                    {
                        if (!_failedAPIsList.Contains(apiIndex))
                        {
                            _failedAPIsList.Add(apiIndex);
                        }
                        AlertOnMainThread($"{AppResources.Unable_to_fetch_Countries_Please_try_again}", true, true);
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Your_internet_connection_offline}", false, serverReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedAPIsList.Contains(apiIndex))
                {
                    _failedAPIsList.Add(apiIndex);
                }
                AlertOnMainThread($"{AppResources.Unable_to_fetch_Countries_Please_try_again}", true, true);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Loads the states as index 6 for the current SelectedCountry. An empty state response
        /// leaves StateList empty.
        /// </summary>
        private async Task GetStateFromCountryAsync(bool showActivity = false)
        {
            // Fetches the states for the current SelectedCountry code. It puts the placeholder
            // first and preselects the saved state only when the saved country matches the
            // selected one.
            bool continueCalling = true;
            int apiIndex = 6;
            try
            {
                // Only the country setter passes true. The retry path passes false and manages
                // IsPageBusy itself.
                if (showActivity)
                {
                    IsPageBusy = true;
                }
                var serverReachable = await new APIConnector().IsServerReachable();
                if (continueCalling && serverReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // The placeholder country, whose name equals the Select resource, sends no
                    // request. StateList then keeps whatever it held before.
                    if (SelectedCountry != null && SelectedCountry.CountryName != AppResources.Select)
                    {
                        var stateResponse = await new APIConnector().GetStatesAsync(SelectedCountry.CountryCode);
                        if (stateResponse != null)
                        {
                            if (stateResponse.Count > 0)
                            {
                                var defaultValue = StateModel.DefaultValues();
                                stateResponse.Insert(0, defaultValue);
                                StateList = new ObservableRangeCollection<StateModel>(stateResponse);
                                // The saved state is only used while the saved country is the one
                                // selected. Otherwise the placeholder state is chosen.
                                if (_userOrderInfoModel != null && _userOrderInfoModel.State != null && _userOrderInfoModel.Country == SelectedCountry.CountryCode)
                                {
                                    SelectedState = StateList.Where(x => x.StateCode == _userOrderInfoModel.State).FirstOrDefault();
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
                                // The empty list is stored without a placeholder. Submit takes
                                // this as a country with no states.
                                StateList = new ObservableRangeCollection<StateModel>(stateResponse);
                            }
                        }
                        else
                        {
                            if (!_failedAPIsList.Contains(apiIndex))
                            {
                                _failedAPIsList.Add(apiIndex);
                            }
                            AlertOnMainThread($"{AppResources.Unable_to_fetch_the_States_Please_try_again}", true, true);
                        }
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Your_internet_connection_offline}", false, serverReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedAPIsList.Contains(apiIndex))
                {
                    _failedAPIsList.Add(apiIndex);
                }
                AlertOnMainThread($"{AppResources.Unable_to_fetch_the_States_Please_try_again}", true, true);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                // During the initial load CallAPIs owns the indicator. After that, a load started
                // by the setter clears it here.
                if (!_initializing && showActivity)
                {
                    IsPageBusy = false;
                }
            }
        }

        /// <summary>
        /// Loads the user's saved order details and fills the form from them. The selections the
        /// earlier loaders made are moved to the saved vendor, order type, test kit type and
        /// country. It also copies the quantity and window limits the form displays and Submit
        /// enforces.
        /// </summary>
        private async Task GetUserOrderInfoAsync()
        {
            bool continueCalling = true;
            int apiIndex = 5;
            try
            {
                var serverReachable = await new APIConnector().IsServerReachable();
                if (continueCalling && serverReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // The result is stored before any checks, so Submit can use it even when the
                    // checks below stop early.
                    _userOrderInfoModel = await new APIConnector().GetEmployeeOrderDetailsByUserIdBearerAuthAsync();
                    if (_userOrderInfoModel != null)
                    {
                        // With no quantity left, the page shows the limit message and closes. The
                        // rest of the form is not filled.
                        if (_userOrderInfoModel.RemainingQuantity <= 0)
                        {
                            AlertOnMainThread($"{AppResources.You_cannot_place_an_order_as_you_have_exhausted_the_maximum_order_limit}", false, true, true);
                            return;
                        }

                        // The server's employer name takes priority over the one in the user
                        // settings. If neither is present, the page closes with the load error.
                        if (!string.IsNullOrEmpty(_userOrderInfoModel.EmployerName))
                        {
                            EmployerName = _userOrderInfoModel.EmployerName;
                        }
                        else if (!string.IsNullOrEmpty(AdminSettings.User.Employer))
                        {
                            EmployerName = AdminSettings.User.Employer;
                        }
                        else
                        {
                            AlertOnMainThread($"{AppResources.Unable_to_load_order_details_Please_try_again_later}", false, true, true);
                            return;
                        }

                        // Only moves the vendor when the saved id is positive, differs from the
                        // current one, and the list is loaded. If the id is not in the list,
                        // SelectedVendor becomes null.
                        if (SelectedVendor != null && _userOrderInfoModel.VendorID != SelectedVendor.VendorID && _userOrderInfoModel.VendorID > 0 && VendorList != null && VendorList.Count > 0)
                        {
                            SelectedVendor = VendorList.Where(x => x.VendorID == _userOrderInfoModel.VendorID).FirstOrDefault();
                        }

                        // An empty saved order type counts as 0, which skips the reselection
                        // below. int.Parse throws on other non-numeric text, and the catch records
                        // this loader as failed.
                        int orderType = string.IsNullOrEmpty(_userOrderInfoModel.OrderType) ? 0 : int.Parse(_userOrderInfoModel.OrderType);
                        if (!string.IsNullOrEmpty(_userOrderInfoModel.OrderType) && SelectedOrderType != null && _userOrderInfoModel.OrderType != SelectedOrderType.OrderType && orderType > 0 && OrderTypeList != null && OrderTypeList.Count > 0)
                        {
                            SelectedOrderType = OrderTypeList.Where(x => x.orderTypeId == _userOrderInfoModel.OrderType).FirstOrDefault();
                        }

                        // The saved test type id is handled the same way. An empty id becomes 0
                        // and leaves the current selection alone.
                        int testType = string.IsNullOrEmpty(_userOrderInfoModel.TestTypeId) ? 0 : int.Parse(_userOrderInfoModel.TestTypeId);
                        if (!string.IsNullOrEmpty(_userOrderInfoModel.TestTypeId) && SelectedTestKitType != null && _userOrderInfoModel.TestTypeId != SelectedTestKitType.TestTypeID && testType > 0 && TestKitTypes != null && TestKitTypes.Count > 0)
                        {
                            SelectedTestKitType = TestKitTypes.Where(x => x.TestTypeID == _userOrderInfoModel.TestTypeId).FirstOrDefault();
                        }

                        // Missing text fields become empty strings rather than null. Submit's
                        // empty checks treat both the same way.
                        if (!string.IsNullOrEmpty(_userOrderInfoModel.ChargeBackCode))
                        {
                            ChargeBackCodeText = _userOrderInfoModel.ChargeBackCode;
                        }
                        else
                        {
                            ChargeBackCodeText = "";
                        }

                        // Uses the server's label for the charge back field when it has one, and
                        // the Charge_Back_Code resource otherwise. The same title appears in
                        // Submit's required-field alert.
                        if (!string.IsNullOrEmpty(_userOrderInfoModel.ChargeBackCodeLabel))
                        {
                            ChargeBackCodeTitle = _userOrderInfoModel.ChargeBackCodeLabel;
                        }
                        else
                        {
                            ChargeBackCodeTitle = AppResources.Charge_Back_Code;
                        }

                        if (!string.IsNullOrEmpty(_userOrderInfoModel.Address))
                        {
                            StreetAddressText = _userOrderInfoModel.Address;
                        }
                        else
                        {
                            StreetAddressText = "";
                        }

                        if (!string.IsNullOrEmpty(_userOrderInfoModel.City))
                        {
                            SelectedCityName = _userOrderInfoModel.City;
                        }
                        else
                        {
                            SelectedCityName = "";
                        }

                        if (!string.IsNullOrEmpty(_userOrderInfoModel.ZipCode))
                        {
                            ZipCodeText = _userOrderInfoModel.ZipCode;
                        }
                        else
                        {
                            ZipCodeText = "";
                        }

                        // Assigning SelectedCountry runs its setter, which starts a state load.
                        // Because _userOrderInfoModel is set by now, that load can preselect the
                        // saved state.
                        if (!string.IsNullOrEmpty(_userOrderInfoModel.Country) && SelectedCountry != null && _userOrderInfoModel.Country != SelectedCountry.CountryCode && CountryList != null && CountryList.Count > 0)
                        {
                            SelectedCountry = CountryList.Where(x => x.CountryCode == _userOrderInfoModel.Country).FirstOrDefault();
                        }

                        // These values come straight from the saved details.
                        // RemainingTestKitQuantity is the upper limit that Submit checks.
                        IsChargeBackCodeRequired = _userOrderInfoModel.ChargeBackCodeRequired;
                        TotalTestKitQuantity = _userOrderInfoModel.TestKitQuantity;
                        RemainingTestKitDays = _userOrderInfoModel.WindowTimeDays;
                        RemainingTestKitQuantity = _userOrderInfoModel.RemainingQuantity;
                        // The quantity label is only shown when both the window days and the total
                        // quantity are positive.
                        if (RemainingTestKitDays > 0 && TotalTestKitQuantity > 0)
                        {
                            IsTestKitQuantityLabelVisible = true;
                        }
                    }
                    else
                    {
                        if (!_failedAPIsList.Contains(apiIndex))
                        {
                            _failedAPIsList.Add(apiIndex);
                        }
                        AlertOnMainThread($"{AppResources.Unable_to_fetch_user_order_details_Please_try_again}", true, true);
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Your_internet_connection_offline}", false, serverReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedAPIsList.Contains(apiIndex))
                {
                    _failedAPIsList.Add(apiIndex);
                }
                AlertOnMainThread($"{AppResources.Unable_to_fetch_user_order_details_Please_try_again}", true, true);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Loads the order types with the placeholder at index 0. Unless a saved order type is
        /// found, the first real entry at index 1 is selected.
        /// </summary>
        private async Task GetOrderTypesAsync()
        {
            bool continueCalling = true;
            int apiIndex = 4;
            try
            {
                var serverReachable = await new APIConnector().IsServerReachable();
                if (continueCalling && serverReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var orderTypesResponse = await new APIConnector().GetAllOrderTypesAsync();
                    if (orderTypesResponse != null)
                    {
                        if (orderTypesResponse.Count > 0)
                        {
                            var defaultValue = OrderTypeModel.DefaultValues();
                            orderTypesResponse.Insert(0, defaultValue);

                            OrderTypeList = new ObservableRangeCollection<OrderTypeModel>(orderTypesResponse);
                            // Convert.ToInt32 throws on non-numeric text. The catch then records
                            // this loader as failed.
                            if (_userOrderInfoModel != null && _userOrderInfoModel.OrderType != null && Convert.ToInt32(_userOrderInfoModel.OrderType) > 0)
                            {
                                SelectedOrderType = OrderTypeList.Where(x => x.orderTypeId == _userOrderInfoModel.OrderType).FirstOrDefault();
                                if (SelectedOrderType == null)
                                {
                                    // When the saved order type id is not in the list, the first
                                    // real entry is selected, the same default used without saved
                                    // details.
                                    SelectedOrderType = OrderTypeList[1];
                                }
                            }
                            else
                            {
                                //First value will be the default value so setting the value to index 1
                                SelectedOrderType = OrderTypeList[1];
                            }
                        }
                    }
                    else
                    {
                        if (!_failedAPIsList.Contains(apiIndex))
                        {
                            _failedAPIsList.Add(apiIndex);
                        }
                        AlertOnMainThread($"{AppResources.Unable_to_fetch_Order_Types_Please_try_again}", true, true);
                    }
                }
                else
                {
                    AlertOnMainThread($"{AppResources.Your_internet_connection_offline}", false, serverReachable);
                }
            }
            catch (Exception ex)
            {
                if (!_failedAPIsList.Contains(apiIndex))
                {
                    _failedAPIsList.Add(apiIndex);
                }
                AlertOnMainThread($"{AppResources.Unable_to_fetch_Order_Types_Please_try_again}", true, true);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Set before the dispatch and cleared once the user dismisses the alert. The offline
        /// alert leaves it set, as the page closes. Any alert
        /// requested while this is true is dropped, not queued.
        /// </summary>
        bool _alertVisible;
        /// <summary>
        /// Shows one alert at a time on the main thread. With isRetry it offers Retry, which reruns
        /// the recorded failed loaders, or Cancel, which closes the page. Otherwise it shows the
        /// offline alert or a plain OK alert, and closes the page afterwards when shouldPop is
        /// true.
        /// </summary>
        private void AlertOnMainThread(string message, bool isRetry, bool isServerReachable = true, bool shouldPop = false)
        {
            // For example, if countries and vendors both fail during the first load, only the
            // countries alert appears. Tapping Retry still reruns both, because both indexes are
            // in _failedAPIsList.
            if (!_alertVisible)
            {
                _alertVisible = true;
                // The flag is set before the dispatch, so a second call arriving before the alert
                // appears is dropped too.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (isRetry)
                        {
                            // DisplayAlert returns true when the user taps Retry, the accept
                            // button, and false when they tap Cancel.
                            var result = await App.Current.MainPage.DisplayAlert(AppResources.Alert, message, AppResources.Retry, AppResources.cancel);
                            // Cleared before the retries run, so a loader that fails again can
                            // show a new alert.
                            _alertVisible = false;
                            if (result)
                            {
                                if (_failedAPIsList != null && _failedAPIsList.Count > 0)
                                {
                                    // Loops over a copy of the list, so loaders that add indexes
                                    // during the retry do not change the list being looped over.
                                    var failedAPIs = _failedAPIsList.ToList();
                                    foreach (var failedAPI in failedAPIs)
                                    {
                                        switch (failedAPI)
                                        {
                                            case 1:
                                                IsPageBusy = true;
                                                await GetCountryAsync();
                                                IsPageBusy = false;
                                                break;
                                            case 2:
                                                IsPageBusy = true;
                                                await GetVendorInfoAsync();
                                                IsPageBusy = false;
                                                break;
                                            case 3:
                                                IsPageBusy = true;
                                                await GetTestKitTypesAsync();
                                                IsPageBusy = false;
                                                break;
                                            case 4:
                                                IsPageBusy = true;
                                                await GetOrderTypesAsync();
                                                IsPageBusy = false;
                                                break;
                                            case 5:
                                                IsPageBusy = true;
                                                await GetUserOrderInfoAsync();
                                                IsPageBusy = false;
                                                break;
                                            case 6:
                                                IsPageBusy = true;
                                                // A state retry passes false, because the
                                                // surrounding lines already set and clear
                                                // IsPageBusy.
                                                await GetStateFromCountryAsync(false);
                                                IsPageBusy = false;
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Tapping Cancel on a retry alert closes the page.
                                await PopPageAsync();
                            }
                        }
                        else
                        {
                            if(message == AppResources.Your_internet_connection_offline)
                            {
                                // This alert is shown by ConnectivityCheck rather than awaited
                                // here, so the page closes straight away and the flag stays set.
                                ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                                await PopPageAsync();
                            }
                            else
                            {
                                // Waits for the user to dismiss the alert before clearing the flag
                                // and, if requested, closing the page.
                                await App.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                                _alertVisible = false;
                                if (shouldPop)
                                {
                                    await PopPageAsync();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error from showing the alert, retrying or closing the page is only
                        // logged. An error thrown before the flag is cleared leaves it set, so
                        // later alerts are dropped.
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                });
            }
        }
    }
}
