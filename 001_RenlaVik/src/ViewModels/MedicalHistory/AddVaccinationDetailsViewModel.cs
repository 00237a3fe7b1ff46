/*
 * Drives a form that either adds a vaccination record for the signed-in user or edits an existing
 * one, depending on whether the constructor receives a record. After construction it loads the
 * vaccine and manufacturer lists on the main thread. Choosing both a vaccine and a manufacturer
 * fetches the product list, and choosing a product builds the dose list. In edit mode, every field
 * setter re-runs CheckDataUpdate so the Update button is enabled only when something differs from
 * the stored record. Load failures are recorded as numeric codes and replayed by the retry alert,
 * and attachments are gathered through permission-gated camera, gallery and document pickers.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using RenlaVik.Views.MedicalHistory;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.MedicalHistory
{
    /// <summary>
    /// Mode is fixed at construction: a null MedicalHistoryDetailModel means add mode (IsAddEnabled
    /// true), and a non-null one means edit mode. Many branches below read IsAddEnabled as that
    /// mode flag rather than as a button state, so it must not be changed after the constructor.
    /// </summary>
    public class AddVaccinationDetailsViewModel : BaseViewModel
    {
        #region Private Variables

        private bool _isPageBusy;
        /// <summary>
        /// True in add mode and false in edit mode. It is set only in the constructor and steers
        /// list preselection, document loading and which API the submit calls.
        /// </summary>
        private bool _isAddEnabled;
        private string _firstName;
        private string _lastName;
        private string _dateOfBirth;
        private bool _isDOBAvailable;
        private string _pageTitle;
        private string _submittBtnTitle;
        /// <summary>
        /// In add mode this is set to true once and never touched again, because CheckDataUpdate
        /// returns immediately without a stored record. In edit mode CheckDataUpdate recomputes it
        /// after each field change.
        /// </summary>
        private bool _isUpdateEnable;
        private ObservableRangeCollection<VaccineModel> _vaccineItems;
        private VaccineModel _selectedVaccineItem;
        private ObservableRangeCollection<ManufacturerModel> _manufacturerItems;
        private ManufacturerModel _selectedManufacturerItem;
        private bool _isProductAvailable;
        private ObservableRangeCollection<VaccineProductModel> _productList;
        private VaccineProductModel _selectedProduct;
        private bool _isDoseAvailable;
        private List<string> _doseList;
        private string _selectedDose;
        private string _lotNumber;
        private string _testDatePickedLabel;
        private DateTime _datePickedTestDate;
        private string _vaccinationDatePickedLabel;
        private DateTime _vaccinationDate;
        private DateTime _minVaccinationDate;
        private DateTime _maxVaccinationDate;
        private string _healthCareProfessionalOrClinicSite;
        private bool _attachedDocumentListVisibie;
        private ObservableRangeCollection<MHDocumentModel> _attachedDocumentsList;
        /// <summary>
        /// Pixel height given to the attachment list, always the item count times 100 (3 documents
        /// give 300), or 0 when the list is hidden.
        /// </summary>
        private double _attachedDocumentsListHeight;
        private bool _isIndicatorLabelVisible;
        private bool _isManufacturerAvailable;
        private bool _isVaccineAvailable;
        private string _indicatorLabel;
        /// <summary>
        /// Only one alert may be queued at a time: any AlertOnMainThread call made while this is
        /// true is dropped rather than shown later. It is reset after the user dismisses the
        /// current alert.
        /// </summary>
        private bool _alertVisible = false;
        /// <summary>
        /// Codes of loads that failed and can be retried: 1 vaccines, 2 manufacturers, 3 products,
        /// 4 documents. Each code is added only once, and the retry handler removes each code
        /// before re-running its load.
        /// </summary>
        private List<int> _failedFunctionsList;
        /// <summary>
        /// The record being edited, or null in add mode. Its ids, dose, date, lot number and clinic
        /// site are the baseline that CheckDataUpdate compares against.
        /// </summary>
        private MedicalHistoryDetailModel _medicalHistoryDetail;

        #endregion

        #region Public Properties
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

        public bool IsAddEnabled
        {
            get
            {
                return _isAddEnabled;
            }

            set
            {
                _isAddEnabled = value;
                NotifyPropertyChanged("IsAddEnabled");
            }
        }

        public string FirstName
        {
            get
            {
                return _firstName;
            }

            set
            {
                _firstName = value;
                NotifyPropertyChanged("FirstName");
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }

            set
            {
                _lastName = value;
                NotifyPropertyChanged("LastName");
            }
        }

        public string DateOfBirth
        {
            get
            {
                return _dateOfBirth;
            }

            set
            {
                _dateOfBirth = value;
                NotifyPropertyChanged("DateOfBirth");
            }
        }

        public bool IsDOBAvailable
        {
            get
            {
                return _isDOBAvailable;
            }

            set
            {
                _isDOBAvailable = value;
                NotifyPropertyChanged("IsDOBAvailable");
            }
        }

        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }

            set
            {
                _pageTitle = value;
                NotifyPropertyChanged("PageTitle");
            }
        }

        public string SubmittBtnTitle
        {
            get
            {
                return _submittBtnTitle;
            }

            set
            {
                _submittBtnTitle = value;
                NotifyPropertyChanged("SubmittBtnTitle");
            }
        }

        public bool IsUpdateEnable
        {
            get
            {
                return _isUpdateEnable;
            }

            set
            {
                _isUpdateEnable = value;
                NotifyPropertyChanged("IsUpdateEnable");
            }
        }

        public ObservableRangeCollection<VaccineModel> VaccineItems
        {
            get
            {
                return _vaccineItems;
            }
            set
            {
                _vaccineItems = value;
                NotifyPropertyChanged("VaccineItems");
            }
        }

        /// <summary>
        /// The list entries expose nullable ids (GetProductsAsync reads VaccineId.Value), so a null
        /// id or an id of zero or below counts as no real choice.
        /// </summary>
        public VaccineModel SelectedVaccineItem
        {
            get { return _selectedVaccineItem; }
            set
            {
                _selectedVaccineItem = value;
                // Products depend on both selections, so they are fetched only when the vaccine
                // and the manufacturer each have a positive id. Otherwise the product list, its
                // availability flag and the chosen product are cleared. Clearing SelectedProduct
                // also hides the dose picker through that setter.
                if (SelectedManufacturerItem != null && SelectedManufacturerItem.ManufacturerId > 0 && _selectedVaccineItem != null && _selectedVaccineItem.VaccineId > 0)
                {
                    // The fetch is fire-and-forget: this setter returns before the products
                    // arrive, and GetProductsAsync handles its own exceptions. The CheckDataUpdate
                    // call below therefore compares against the product chosen before the reload.
                    _ = GetProductsAsync();
                }
                else
                {
                    IsProductAvailable = false;
                    ProductList = null;
                    SelectedProduct = null;
                }
                CheckDataUpdate();
                NotifyPropertyChanged("SelectedVaccineItem");
            }
        }

        public ObservableRangeCollection<ManufacturerModel> ManufacturerItems
        {
            get
            {
                return _manufacturerItems;
            }
            set
            {
                _manufacturerItems = value;
                NotifyPropertyChanged("ManufacturerItems");
            }
        }

        public ManufacturerModel SelectedManufacturerItem
        {
            get { return _selectedManufacturerItem; }
            set
            {
                _selectedManufacturerItem = value;
                // This mirrors the condition in SelectedVaccineItem, so whichever of the two
                // selections is set second triggers the product fetch.
                if (_selectedManufacturerItem != null && _selectedManufacturerItem.ManufacturerId > 0 && SelectedVaccineItem != null && SelectedVaccineItem.VaccineId > 0)
                {
                    _ = GetProductsAsync();
                }
                else
                {
                    IsProductAvailable = false;
                    ProductList = null;
                    SelectedProduct = null;
                }
                CheckDataUpdate();
                NotifyPropertyChanged("SelectedManufacturerItem");
            }
        }

        public bool IsProductAvailable
        {
            get
            {
                return _isProductAvailable;
            }

            set
            {
                _isProductAvailable = value;
                NotifyPropertyChanged("IsProductAvailable");
            }
        }

        public ObservableRangeCollection<VaccineProductModel> ProductList
        {
            get
            {
                return _productList;
            }
            set
            {
                _productList = value;
                NotifyPropertyChanged("ProductList");
            }
        }

        /// <summary>
        /// CheckDataUpdate runs first with the old dose still in place. SetDoseListValues then
        /// assigns SelectedDose, whose setter runs CheckDataUpdate again with the new dose, so the
        /// final state reflects both changes.
        /// </summary>
        public VaccineProductModel SelectedProduct
        {
            get { return _selectedProduct; }
            set
            {
                _selectedProduct = value;
                CheckDataUpdate();
                // A product with MaxDosage of 0 or below has no dose step: the picker is hidden
                // and the dose cleared, and FieldsNullCheck then skips the dose check because
                // IsDoseAvailable is false.
                if (_selectedProduct != null && _selectedProduct.MaxDosage > 0)
                {
                    IsDoseAvailable = true;
                    SetDoseListValues(_selectedProduct.MaxDosage);
                }
                else
                {
                    IsDoseAvailable = false;
                    SelectedDose = null;
                }
                NotifyPropertyChanged("SelectedProduct");
            }
        }

        public bool IsDoseAvailable
        {
            get
            {
                return _isDoseAvailable;
            }

            set
            {
                _isDoseAvailable = value;
                NotifyPropertyChanged("IsDoseAvailable");
            }
        }

        public List<string> DoseList
        {
            get
            {
                return _doseList;
            }
            set
            {
                _doseList = value;
                NotifyPropertyChanged("DoseList");
            }
        }

        public string SelectedDose
        {
            get
            {
                return _selectedDose;
            }
            set
            {
                _selectedDose = value;
                CheckDataUpdate();
                NotifyPropertyChanged("SelectedDose");
            }
        }

        public string LotNumber
        {
            get
            {
                return _lotNumber;
            }
            set
            {
                _lotNumber = value;
                CheckDataUpdate();
                NotifyPropertyChanged("LotNumber");
            }
        }

        public string TestDatePickedLabel
        {
            get
            {
                return _testDatePickedLabel;
            }

            set
            {
                _testDatePickedLabel = value;
                NotifyPropertyChanged("TestDatePickedLabel");
            }
        }

        /// <summary>
        /// Only the label raises a change notification here. The date is formatted with a fixed
        /// MM/dd/yyyy pattern and the current culture's date separator.
        /// </summary>
        public DateTime DatePickedTestDate
        {
            get
            {
                return _datePickedTestDate;
            }

            set
            {
                _datePickedTestDate = value;
                TestDatePickedLabel = _datePickedTestDate.ToString("MM/dd/yyyy");
            }
        }

        public string VaccinationDatePickedLabel
        {
            get
            {
                return _vaccinationDatePickedLabel;
            }

            set
            {
                _vaccinationDatePickedLabel = value;
                NotifyPropertyChanged("VaccinationDatePickedLabel");
            }
        }

        /// <summary>
        /// Only VaccinationDatePickedLabel is announced when the date changes. The label is rebuilt
        /// from the date through UtilityHelper each time, and this replaces the Select placeholder
        /// that FieldsNullCheck rejects.
        /// </summary>
        public DateTime VaccinationDate
        {
            get
            {
                return _vaccinationDate;
            }

            set
            {
                _vaccinationDate = value;
                CheckDataUpdate();
                VaccinationDatePickedLabel = UtilityHelper.DateTimeToStringFormatConvert(_vaccinationDate);
            }
        }

        public DateTime MinVaccinationDate
        {
            get
            {
                return _minVaccinationDate;
            }

            set
            {
                _minVaccinationDate = value;
                NotifyPropertyChanged("MinVaccinationDate");
            }
        }

        public DateTime MaxVaccinationDate
        {
            get
            {
                return _maxVaccinationDate;
            }

            set
            {
                _maxVaccinationDate = value;
                NotifyPropertyChanged("MaxVaccinationDate");
            }
        }

        public string HealthCareProfessionalOrClinicSite
        {
            get
            {
                return _healthCareProfessionalOrClinicSite;
            }
            set
            {
                _healthCareProfessionalOrClinicSite = value;
                CheckDataUpdate();
                NotifyPropertyChanged("HealthCareProfessionalOrClinicSite");
            }
        }

        public bool AttachedDocumentListVisibie
        {
            get
            {
                return _attachedDocumentListVisibie;
            }

            set
            {
                _attachedDocumentListVisibie = value;
                NotifyPropertyChanged("AttachedDocumentListVisibie");
            }
        }

        public ObservableRangeCollection<MHDocumentModel> AttachedDocumentsList
        {
            get
            {
                return _attachedDocumentsList;
            }
            set
            {
                _attachedDocumentsList = value;
                NotifyPropertyChanged("AttachedDocumentsList");
            }
        }

        public double AttachedDocumentsListHeight
        {
            get
            {
                return _attachedDocumentsListHeight;
            }

            set
            {
                _attachedDocumentsListHeight = value;
                NotifyPropertyChanged("AttachedDocumentsListHeight");
            }
        }

        public bool IsIndicatorLabelVisible
        {
            get
            {
                return _isIndicatorLabelVisible;
            }

            set
            {
                _isIndicatorLabelVisible = value;
                NotifyPropertyChanged("IsIndicatorLabelVisible");
            }
        }

        public bool IsManufacturerAvailable
        {
            get
            {
                return _isManufacturerAvailable;
            }

            set
            {
                _isManufacturerAvailable = value;
                NotifyPropertyChanged("IsManufacturerAvailable");
            }
        }

        public bool IsVaccineAvailable
        {
            get
            {
                return _isVaccineAvailable;
            }

            set
            {
                _isVaccineAvailable = value;
                NotifyPropertyChanged("IsVaccineAvailable");
            }
        }

        public string IndicatorLabel
        {
            get
            {
                return _indicatorLabel;
            }

            set
            {
                _indicatorLabel = value;
                NotifyPropertyChanged("IndicatorLabel");
            }
        }

        public ICommand AddDetailsCommand { get; private set; }

        public ICommand OnCancelCommand { get; private set; }

        public ICommand DosePickerCommand { get; private set; }

        public ICommand ProductPickerCommand { get; private set; }

        public ICommand UploadCommand { get; private set; }

        public ICommand VaccinePickerCommand { get; private set; }

        public ICommand ManufacturerPickerCommand { get; private set; }

        public ICommand VaccinationDatePickerCommand { get; private set; }

        public ICommand DeleteDocumentCommand { get; private set; }

        public ICommand OnMenuSelected { get; private set; }

        public ICommand ItemSelectedCommand { get; private set; }

        /// <summary>
        /// Edit mode only: attachments picked during this edit, holding the same instances that
        /// appear in AttachedDocumentsList. Any entry here enables Update, and the list is sent to
        /// the edit API (as null when empty).
        /// </summary>
        public List<MHDocumentModel> NewDocumentsOnEdit;
        #endregion

        #region Constructor
        public AddVaccinationDetailsViewModel(MedicalHistoryDetailModel medicalHistoryDetails)
        {
            // Stays true until the first loader's finally block clears it, so the page shows as
            // busy while the lists are still loading.
            IsPageBusy = true;
            IsIndicatorLabelVisible = false;
            IsDOBAvailable = false;

            _medicalHistoryDetail = medicalHistoryDetails;
            AddDetailsCommand = new Command(ExecuteOnAddDetailsCommand);
            OnCancelCommand = new Command(ExecuteOnCancelCommand);
            DosePickerCommand = new Command(ExecuteOnDosePickerCommand);
            ProductPickerCommand = new Command(ExecuteOnProductPickerCommand);
            UploadCommand = new Command(ExecuteOnUploadCommand);
            VaccinePickerCommand = new Command(ExecuteOnVaccinePickerCommand);
            ManufacturerPickerCommand = new Command(ExecuteOnManufacturerPickerCommand);
            VaccinationDatePickerCommand = new Command(ExecuteOnVaccinationDatePickerCommand);
            DeleteDocumentCommand = new Command<MHDocumentModel>((item) => ExecuteOnDeleteDocumentCommand(item));
            OnMenuSelected = new Command(ExecuteOnMenuSelected);
            ItemSelectedCommand = new Command<MHDocumentModel>((item) => ExecuteOnViewSelectedCommand(item));

            FirstName = AdminSettings.User.FirstName;
            LastName = AdminSettings.User.LastName;
            // DateTime.MinValue on the user's DOB means no birth date is stored, so the DOB row
            // stays hidden.
            if (!AdminSettings.User.DOB.Equals(DateTime.MinValue))
            {
                IsDOBAvailable = true;
                DateOfBirth = AdminSettings.User.DOB.ToString("MM/dd/yyyy");
            }

            // The setter first writes a formatted label for today. The next line overwrites it
            // with the Select placeholder so that an add form cannot be submitted until the date
            // picker has been tapped.
            VaccinationDate = DateTime.Now;            
            VaccinationDatePickedLabel = AppResources.Select;
            // Together with MaxVaccinationDate set to now, this gives the published bounds for the
            // vaccination date picker.
            MinVaccinationDate = DateTime.Parse("07/01/2020");
            MaxVaccinationDate = DateTime.Now;

            // Order matters in edit mode: the prefilled setters below each call CheckDataUpdate
            // while SubmittBtnTitle is still null, so none of the Update-title checks can pass and
            // the button stays disabled. The title is assigned last, after the stored date has
            // restored the date label.
            if (_medicalHistoryDetail != null)
            {
                IsAddEnabled = false;
                IsUpdateEnable = false;
                PageTitle = AppResources.Edit_Vaccination_Details;
                HealthCareProfessionalOrClinicSite = _medicalHistoryDetail.HealthCareProfessionalOrClinicSite;
                LotNumber = _medicalHistoryDetail.LotNumber;
                VaccinationDate = Convert.ToDateTime(_medicalHistoryDetail.VaccinationDate);
                SubmittBtnTitle = AppResources.Update;
            }
            else
            {
                IsUpdateEnable = true;
                IsAddEnabled = true;
                PageTitle = AppResources.Add_Vaccination_Details;
                SubmittBtnTitle = AppResources.Add;
            }
            AttachedDocumentListVisibie = false;
            AttachedDocumentsListHeight = 0;
            // Created before the deferred load is queued, so the loaders can always record failure
            // codes.
            _failedFunctionsList = new List<int>();
            // Run the loads after the constructor so the page can open immediately, on the main
            // thread: the pickers' two-way bindings write back into the same setters, and a product
            // list replaced from another thread could clear the product just restored.
            Device.BeginInvokeOnMainThread(async () => await CallVaccinationApis());
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Edit mode only. It first disables Update, then enables it at the first field found to
        /// differ from the stored record and returns. Every check except the new-documents one also
        /// requires SubmittBtnTitle to equal the localized Update text, which keeps it inert during
        /// construction. Vaccine, manufacturer and product are compared only when the stored id is
        /// non-zero and a selection exists.
        /// </summary>
        private void CheckDataUpdate()
        {
            if (_medicalHistoryDetail != null)
            {
                IsUpdateEnable = false;
                if (_medicalHistoryDetail.VaccineId != 0 && SelectedVaccineItem != null)
                {
                    if (!(_medicalHistoryDetail.VaccineId.Equals(SelectedVaccineItem.VaccineId)) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                    {
                        IsUpdateEnable = true;
                        return;
                    }
                }

                if (_medicalHistoryDetail.ManufacturerId != 0 && SelectedManufacturerItem != null)
                {
                    if (!(_medicalHistoryDetail.ManufacturerId.Equals(SelectedManufacturerItem.ManufacturerId)) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                    {
                        IsUpdateEnable = true;
                        return;
                    }
                }

                if (_medicalHistoryDetail.ProductId != 0 && SelectedProduct != null)
                {
                    if (!(_medicalHistoryDetail.ProductId.Equals(SelectedProduct.ProductId)) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                    {
                        IsUpdateEnable = true;
                        return;
                    }
                }
                // A dose of Select maps to -1, so a stored dose of 2 with Select chosen gives -1
                // != 2 and enables Update. Changing from a stored 1 to "2" also enables it. The
                // dose list holds only Select and digit strings, so long.Parse receives a number.
                if (SelectedDose != null && _medicalHistoryDetail.Dose >= 0)
                {
                    var doseText = SelectedDose == null || SelectedDose.Equals(AppResources.Select) ? "-1" : SelectedDose;
                    if (_medicalHistoryDetail.Dose != long.Parse(doseText) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                    {
                        IsUpdateEnable = true;
                        return;
                    }
                }

                // Only the date parts are compared, so time of day never counts as a change.
                if (!(_medicalHistoryDetail.VaccinationDate.Date.Equals(VaccinationDate.Date)) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                {
                    IsUpdateEnable = true;
                    return;
                }

                // When no lot number is stored, any non-empty entry counts as a change. When one
                // is stored, any difference, including clearing the field, counts.
                if (!string.IsNullOrEmpty(_medicalHistoryDetail.LotNumber))
                {
                    if (!(_medicalHistoryDetail.LotNumber.Equals(LotNumber)) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                    {
                        IsUpdateEnable = true;
                        return;
                    }
                }
                else if (!string.IsNullOrEmpty(LotNumber) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                {
                    IsUpdateEnable = true;
                    return;
                }

                // The clinic site is compared only when the stored value is non-empty. The
                // new-documents check below is the only one that does not depend on the button
                // title.
                if (!string.IsNullOrEmpty(_medicalHistoryDetail.HealthCareProfessionalOrClinicSite) && !_medicalHistoryDetail.HealthCareProfessionalOrClinicSite.Equals(HealthCareProfessionalOrClinicSite) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                {
                    IsUpdateEnable = true;
                    return;
                }

                if (NewDocumentsOnEdit != null && NewDocumentsOnEdit.Count > 0)
                {
                    IsUpdateEnable = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Vaccines are awaited before manufacturers, so when the manufacturer selection lands the
        /// vaccine is already set and its setter launches the product fetch. Documents are fetched
        /// only in edit mode. When offline, the alert it raises also pops the page.
        /// </summary>
        private async Task CallVaccinationApis()
        {
            bool isConnected = true;
            bool isServerReachable = await new APIConnector().IsServerReachable();
            if (isConnected && isServerReachable && ConnectivityCheck.DoIHaveInternet())
            {
                await GetVaccineAsync();
                await GetManufacturerAsync();
                if (!IsAddEnabled)
                {
                    GetDocumentsList();
                }
            }
            else
            {
                AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerReachable);
            }
        }

        /// <summary>
        /// A null response records code 1 and offers Retry. An empty list sets IsVaccineAvailable
        /// false, which makes FieldsNullCheck skip the vaccine. In add mode a single vaccine is
        /// auto-selected with no placeholder. Otherwise a DefaultValues entry is put at index 0 and
        /// chosen, unless edit mode restores the stored vaccine.
        /// </summary>
        private async Task GetVaccineAsync()
        {
            bool isConnected = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isConnected && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await new APIConnector().GetVaccinesAsync();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsVaccineAvailable = true;
                            if (response.Count == 1 && IsAddEnabled)
                            {
                                VaccineItems = new ObservableRangeCollection<VaccineModel>(response);
                                SelectedVaccineItem = VaccineItems[0];
                            }
                            else
                            {
                                VaccineModel defaultItem = VaccineModel.DefaultValues();
                                response.Insert(0, defaultItem);
                                VaccineItems = new ObservableRangeCollection<VaccineModel>(response);
                                if (!IsAddEnabled && _medicalHistoryDetail != null && _medicalHistoryDetail.VaccineId > 0)
                                {
                                    // FirstOrDefault yields null when the stored vaccine is no
                                    // longer offered, which the fallback below handles.
                                    SelectedVaccineItem = VaccineItems.Where(x => x.VaccineId == _medicalHistoryDetail.VaccineId).FirstOrDefault();
                                }
                                else
                                {
                                    SelectedVaccineItem = VaccineItems[0];
                                }
                            }
                        }
                        else
                        {
                            IsVaccineAvailable = false;
                        }

                        if (!IsAddEnabled)
                        {
                            // For a nullable id with no value, ToString returns an empty string,
                            // so this also catches an entry whose id is unset. In that case, or
                            // when nothing matched, edit mode builds a stand-alone item from the
                            // stored id and name so the record keeps its vaccine.
                            if (SelectedVaccineItem == null || string.IsNullOrEmpty(SelectedVaccineItem.VaccineId.ToString()))
                            {
                                if (_medicalHistoryDetail != null && _medicalHistoryDetail.VaccineId > 0)
                                {
                                    SelectedVaccineItem = new VaccineModel
                                    {
                                        VaccineId = _medicalHistoryDetail.VaccineId,
                                        VaccineName = _medicalHistoryDetail.Vaccine
                                    };
                                }
                            }
                        }                        
                    }
                    else
                    {
                        if (!_failedFunctionsList.Contains(1))
                        {
                            _failedFunctionsList.Add(1);
                        }
                        AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Vaccine_items_Please_try_again, true);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - GetVaccineAsync - Exception : " + ex.ToString());
                if (!_failedFunctionsList.Contains(1))
                {
                    _failedFunctionsList.Add(1);
                }
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Vaccine_items_Please_try_again, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Same flow as GetVaccineAsync, applied to manufacturers: failure code 2, a placeholder at
        /// index 0 unless add mode gets a single entry, and in edit mode a match on the stored
        /// ManufacturerId with a synthesized fallback item.
        /// </summary>
        private async Task GetManufacturerAsync()
        {
            bool isConnected = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isConnected && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await new APIConnector().GetAllManufacturersAync();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsManufacturerAvailable = true;
                            if (response.Count == 1 && IsAddEnabled)
                            {
                                ManufacturerItems = new ObservableRangeCollection<ManufacturerModel>(response);
                                SelectedManufacturerItem = ManufacturerItems[0];
                            }
                            else
                            {
                                ManufacturerModel defaultItem = ManufacturerModel.DefaultValues();
                                response.Insert(0, defaultItem);
                                ManufacturerItems = new ObservableRangeCollection<ManufacturerModel>(response);
                                if (!IsAddEnabled && _medicalHistoryDetail != null && _medicalHistoryDetail.ManufacturerId > 0)
                                {
                                    SelectedManufacturerItem = ManufacturerItems.Where(x => x.ManufacturerId == _medicalHistoryDetail.ManufacturerId).FirstOrDefault();
                                }
                                else
                                {
                                    SelectedManufacturerItem = ManufacturerItems[0];
                                }
                            }
                        }
                        else
                        {
                            IsManufacturerAvailable = false;
                        }

                        if (!IsAddEnabled)
                        {
                            if (SelectedManufacturerItem == null || string.IsNullOrEmpty(SelectedManufacturerItem.ManufacturerId.ToString()))
                            {
                                if (_medicalHistoryDetail != null && _medicalHistoryDetail.ManufacturerId > 0)
                                {
                                    SelectedManufacturerItem = new ManufacturerModel
                                    {
                                        ManufacturerId = _medicalHistoryDetail.ManufacturerId,
                                        ManufacturerName = _medicalHistoryDetail.ManufacturerName
                                    };
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!_failedFunctionsList.Contains(2))
                        {
                            _failedFunctionsList.Add(2);
                        }
                        AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Manufacturers_Please_try_again, true);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - GetManufacturerAsync - Exception : " + ex.ToString());
                if (!_failedFunctionsList.Contains(2))
                {
                    _failedFunctionsList.Add(2);
                }
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Manufacturers_Please_try_again, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Reads both ids with .Value, so it relies on both selections having ids. The selection
        /// setters call it only when both are positive, and the retry path re-runs it with the
        /// current selections. Failure code 3 also sets IsProductAvailable false so validation does
        /// not demand a product.
        /// </summary>
        private async Task GetProductsAsync()
        {
            bool isConnected = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isConnected && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    VaccineProductParams productParams = new VaccineProductParams
                    {
                        VaccineId = SelectedVaccineItem.VaccineId.Value,
                        ManufacturerId = SelectedManufacturerItem.ManufacturerId.Value
                    };
                    var response = await new APIConnector().GetVaccineProductsAsync(productParams);
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsProductAvailable = true;
                            if (response.Count == 1 && IsAddEnabled)
                            {
                                ProductList = new ObservableRangeCollection<VaccineProductModel>(response);
                                SelectedProduct = ProductList[0];
                            }
                            else
                            {
                                VaccineProductModel defaultItem = VaccineProductModel.DefaultValues();
                                response.Insert(0, defaultItem);
                                ProductList = new ObservableRangeCollection<VaccineProductModel>(response);
                                // The stored product is restored only while the current vaccine
                                // and manufacturer still match the record. After the user changes
                                // either of them, the placeholder is chosen instead of carrying
                                // over a product from the old pair.
                                if (!IsAddEnabled && _medicalHistoryDetail != null && _medicalHistoryDetail.ProductId > 0
                                                && SelectedManufacturerItem != null && _medicalHistoryDetail.ManufacturerId == SelectedManufacturerItem.ManufacturerId
                                                && SelectedVaccineItem != null && SelectedVaccineItem.VaccineId == _medicalHistoryDetail.VaccineId)
                                {
                                    SelectedProduct = ProductList.Where(x => x.ProductId == _medicalHistoryDetail.ProductId).FirstOrDefault();
                                }
                                else
                                {
                                    SelectedProduct = ProductList[0];
                                }
                            }
                        }
                        else
                        {
                            IsProductAvailable = false;
                        }

                        if (!IsAddEnabled)
                        {
                            if (SelectedProduct == null || string.IsNullOrEmpty(SelectedProduct.ProductId.ToString()))
                            {
                                if (_medicalHistoryDetail != null && _medicalHistoryDetail.ProductId > 0
                                                && SelectedManufacturerItem != null && _medicalHistoryDetail.ManufacturerId == SelectedManufacturerItem.ManufacturerId
                                                && SelectedVaccineItem != null && SelectedVaccineItem.VaccineId == _medicalHistoryDetail.VaccineId)
                                {
                                    SelectedProduct = new VaccineProductModel
                                    {
                                        ProductId = _medicalHistoryDetail.ProductId,
                                        ProductName = _medicalHistoryDetail.ProductName
                                    };
                                }
                            }
                        }

                        // With no products for this pair, the selection is cleared, and through
                        // the SelectedProduct setter the dose picker is hidden as well.
                        if (response.Count == 0)
                        {
                            SelectedProduct = null;
                        }
                    }
                    else
                    {
                        IsProductAvailable = false;
                        if (!_failedFunctionsList.Contains(3))
                        {
                            _failedFunctionsList.Add(3);
                        }
                        AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Products_Please_try_again, true);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - GetProductsAsync - Exception : " + ex.ToString());
                IsProductAvailable = false;
                if (!_failedFunctionsList.Contains(3))
                {
                    _failedFunctionsList.Add(3);
                }
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Products_Please_try_again, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Lists the files already attached to the edited record, identified by its
        /// EmployeeVaccinationId and the signed-in user's id. A null response leaves the list
        /// unchanged without an alert; only an exception records code 4 and offers Retry.
        /// </summary>
        private async void GetDocumentsList()
        {
            bool isConnected = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isConnected && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    MedicalHistoryDocumentParams documentParams = new MedicalHistoryDocumentParams
                    {
                        Type = MedicalHistoryType.vaccination.ToString(),
                        EmployeeVaccinationId = _medicalHistoryDetail.EmployeeVaccinationId,
                        UserId = long.Parse(AdminSettings.User.UserId)
                    };

                    var response = await new APIConnector().GetMedicalHistoryDocumentsAsync(documentParams);
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            AttachedDocumentListVisibie = true;
                            AttachedDocumentsList = new ObservableRangeCollection<MHDocumentModel>(response);
                            // Each row is given 100 units, so 4 documents set the height to 400.
                            AttachedDocumentsListHeight = (response.Count * 100);
                        }
                        else
                        {
                            AttachedDocumentListVisibie = false;
                            AttachedDocumentsListHeight = 0;
                        }
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - GetDocumentsList - Exception : " + ex.ToString());
                if (!_failedFunctionsList.Contains(4))
                {
                    _failedFunctionsList.Add(4);
                }
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Documents_Please_try_again, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// For maxDosage 1 the list is just "1" and it is selected directly. For maxDosage 3 the
        /// list is Select, 1, 2, 3, and add mode selects Select, forcing the user to choose. In
        /// edit mode with the stored product, the stored dose string is matched; if it is missing,
        /// SelectedDose becomes null and validation will ask for a dose.
        /// </summary>
        private void SetDoseListValues(int maxDosage)
        {
            List<string> dosList = new List<string>();
            for (int i=1; i<=maxDosage; i++)
            {
                if (i == 1 && maxDosage > 1)
                {
                    dosList.Add(AppResources.Select);
                }
                dosList.Add(i.ToString());
            }
            DoseList = dosList;
            if (!IsAddEnabled && _medicalHistoryDetail != null && SelectedProduct != null && _medicalHistoryDetail.ProductId == SelectedProduct.ProductId)
            {
                SelectedDose = DoseList.Where(x => x.Equals(_medicalHistoryDetail.Dose.ToString())).FirstOrDefault();
            }
            else
            {
                SelectedDose = DoseList[0];
            }
        }

        /// <summary>
        /// Leaving with unsaved edit-mode changes asks for confirmation. The button order differs
        /// by platform: on iOS the accept button is Ignore, so true means leave, while elsewhere
        /// the accept button is cancel, so false means leave. In both cases only Ignore pops the
        /// page.
        /// </summary>
        public async void ExecuteOnMenuSelected()
        {
            if (IsUpdateEnable && !IsAddEnabled)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Changes_made_will_be_ignored_if_you_exist_this_page_without_submitting, AppResources.Ignore, AppResources.cancel))
                        {
                            await PopToPreviousPageAsync();
                        }
                    }
                    else
                    {
                        if (!await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Changes_made_will_be_ignored_if_you_exist_this_page_without_submitting, AppResources.cancel, AppResources.Ignore))
                        {
                            await PopToPreviousPageAsync();
                        }
                    }
                });
            }
            else
            {
                await PopToPreviousPageAsync();
            }
        }

        /// <summary>
        /// The busy flag set here is cleared either on a validation failure or in the finally block
        /// of the add or edit call. After FieldsNullCheck has passed, a visible dose picker cannot
        /// hold Select, so int.Parse receives a digit string.
        /// </summary>
        private async void ExecuteOnAddDetailsCommand(object obj)
        {
            IsPageBusy = true;
            if (!FieldsNullCheck())
            {
                IsPageBusy = false;
                return;
            }
            int? selectedDose = null;
            if (IsDoseAvailable && SelectedDose != null)
            {
                selectedDose = int.Parse(SelectedDose);
            }
            
            // The date is always sent as MM/dd/yyyy in the invariant culture, whatever the device
            // locale. An empty lot number is sent as null, while the clinic site is already
            // guaranteed non-empty by validation.
            AddEditMedicalHistoryModel addMedicalHistory = new AddEditMedicalHistoryModel
            {
                Type = MedicalHistoryType.vaccination.ToString(),
                VaccineId = SelectedVaccineItem == null ? null : SelectedVaccineItem.VaccineId,
                ManufacturerId = SelectedManufacturerItem == null ? null : SelectedManufacturerItem.ManufacturerId,
                ProductId = SelectedProduct == null ? null : SelectedProduct.ProductId,
                VaccinationDate = VaccinationDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                UserId = long.Parse(AdminSettings.User.UserId),
                LotNumber = !string.IsNullOrEmpty(LotNumber) ? LotNumber : null,
                HealthCareProfessionalOrClinicSite = HealthCareProfessionalOrClinicSite,
                Dose = selectedDose,
            };

            if (IsAddEnabled)
            {
                addMedicalHistory.CreatedBy = long.Parse(AdminSettings.User.UserId);
                await AddMedicalHistoryDetails(addMedicalHistory);
            }
            else
            {
                // Edit keeps the original CreatedBy and records the current user as ModifiedBy,
                // and EmployeeVaccinationId identifies the row to update.
                addMedicalHistory.ModifiedBy = long.Parse(AdminSettings.User.UserId);
                addMedicalHistory.EmployeeVaccinationId = _medicalHistoryDetail.EmployeeVaccinationId;
                addMedicalHistory.CreatedBy = _medicalHistoryDetail.CreatedBy;
                await EditMedicalHistoryDetails(addMedicalHistory);
            }
        }

        /// <summary>
        /// In add mode every attachment is new, so the whole AttachedDocumentsList is uploaded with
        /// the record, or null when there are none. The response pairs a success flag with a server
        /// message. Success uses the Alert title, which makes AlertOnMainThread close the page
        /// after OK, while Error keeps the form open for another try.
        /// </summary>
        private async Task AddMedicalHistoryDetails(AddEditMedicalHistoryModel addMedicalHistoryParams)
        {
            bool isConnected = true;
            try
            {
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isConnected && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    List<MHDocumentModel> mHDocumentModel = null;
                    if (AttachedDocumentsList != null && AttachedDocumentsList.Count > 0)
                    {
                        mHDocumentModel = AttachedDocumentsList.ToList();
                    }

                    var response = await new APIConnector().AddMedicalHistoryDetailsAync(mHDocumentModel, addMedicalHistoryParams);
                    if (response.Item1)
                    {
                        if (response.Item2 == "Success")
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Details_has_been_Added_successfully, false);
                        }
                        else
                        {
                            // A message other than the exact text Success is still a success, with
                            // the server text appended on a new line.
                            AlertOnMainThread(AppResources.Alert, AppResources.Details_has_been_Added_successfully + "\n" + response.Item2, false);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - AddMedicalHistoryDetails - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        private async Task EditMedicalHistoryDetails(AddEditMedicalHistoryModel addMedicalHistoryParams)
        {
            bool isConnected = true;
            try
            {
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isConnected && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // An empty list is turned into null, so the edit API receives null once every
                    // newly added file has been removed again.
                    if (NewDocumentsOnEdit != null && NewDocumentsOnEdit.Count == 0)
                    {
                        NewDocumentsOnEdit = null;
                    }
                    var response = await new APIConnector().EditMedicalHistoryDetailsAync(NewDocumentsOnEdit, addMedicalHistoryParams);
                    if (response.Item1)
                    {

                        if (response.Item2 == "Success")
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Details_updated_successfully, false);
                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Details_updated_successfully + "\n" + response.Item2, false);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - EditMedicalHistoryDetails - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Checks fields in form order and shows only the first problem. A list with no entries is
        /// skipped through its availability flag. An entry whose name equals the localized Select
        /// text counts as unselected. The date label still reading Select means the date was never
        /// picked. The clinic site is required and the lot number is optional. Errors use the Error
        /// title, so the page stays open.
        /// </summary>
        private bool FieldsNullCheck()
        {
            if (IsVaccineAvailable)
            {
                if (SelectedVaccineItem == null || SelectedVaccineItem.VaccineName.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Vaccine_item_is_required, false);
                    return false;
                }
            }

            if (IsManufacturerAvailable)
            {
                if (SelectedManufacturerItem == null || SelectedManufacturerItem.ManufacturerName.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Manufacturer_item_is_required, false);
                    return false;
                }
            }

            if (IsProductAvailable)
            {
                if (SelectedProduct == null || SelectedProduct.ProductName.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Product_name_is_required, false);
                    return false;
                }
            }

            if (IsDoseAvailable && DoseList != null && DoseList.Count > 0)
            {
                if (SelectedDose == null || SelectedDose.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Dose_is_required, false);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(VaccinationDatePickedLabel) || VaccinationDatePickedLabel.Equals(AppResources.Select))
            {
                AlertOnMainThread(AppResources.Error, AppResources.Vaccination_Date_is_required, false);
                return false;
            }

            if (string.IsNullOrEmpty(HealthCareProfessionalOrClinicSite))
            {
                AlertOnMainThread(AppResources.Error, AppResources.HealthCare_Professional_Or_Clinical_Site_is_required, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An item with a FileId lives on the server, so it is downloaded, saved through
        /// MedicalHistoryHelper, then opened. An item without one was picked in this session and is
        /// opened from its local path. The finally block always clears both the busy flag and the
        /// progress label.
        /// </summary>
        private async void ExecuteOnViewSelectedCommand(MHDocumentModel mHDocumentItem)
        {
            bool isConnected = true;
            try
            {
                IsPageBusy = true;

                if (mHDocumentItem.FileId.HasValue)
                {
                    IsIndicatorLabelVisible = true;
                    IndicatorLabel = AppResources.Downloading;
                    bool isServerReachable = await new APIConnector().IsServerReachable();
                    if (isConnected && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                    {
                        var response = await new MedicalHistoryHelper().DownloadMedicalHistoryDocument(mHDocumentItem);
                        if (response != null && response.Length > 0)
                        {
                            IndicatorLabel = AppResources.Opening;
                            string fullPath = MedicalHistoryHelper.SaveBytesToPath(response, mHDocumentItem.FileName);
                            await ViewDocumentFromPathAsync(fullPath, mHDocumentItem.FileName, mHDocumentItem.FileType);
                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_download_file_Please_try_again, false);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerReachable);
                    }
                }
                else
                {
                    await ViewDocumentFromPathAsync(mHDocumentItem.FilePath, mHDocumentItem.FileName, mHDocumentItem.FileType);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - ExecuteOnViewSelectedCommand - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Alert, AppResources.Error_occurred_while_downloading_the_file_Please_try_again, false);
            }
            finally
            {
                IsPageBusy = false;
                IsIndicatorLabelVisible = false;
            }
        }

        /// <summary>
        /// The part of the MIME type before the slash decides the viewer: "image/jpeg" gives
        /// "image", which opens the in-app ImageViewPage, while anything else goes to the
        /// view-or-share helper. Because these failure alerts use the Alert title, dismissing them
        /// also closes this page.
        /// </summary>
        private async Task ViewDocumentFromPathAsync(string filePath, string fileName, string fileType)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                if (fileType.Split('/')[0].Equals("image", StringComparison.InvariantCultureIgnoreCase))
                {
                    await PushPageAsync(new ImageViewPage(filePath));
                }
                else
                {
                    bool isOpened = await MedicalHistoryHelper.ViewOrShareDocument(filePath, fileName);
                    if (!isOpened)
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Error_occurred_while_opening_the_file_Please_try_again, false);
                    }
                }
            }
            else
            {
                AlertOnMainThread(AppResources.Alert, AppResources.Error_occurred_while_opening_the_file_Please_try_again, false);
            }
        }

        private async void ExecuteOnCancelCommand(object obj)
        {
            await PopToPreviousPageAsync();
        }

        private void ExecuteOnDosePickerCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker picker)
                {
                    picker.Focus();
                }
            }
        }

        /// <summary>
        /// Besides opening the picker, this writes the current date into the label. Tapping the
        /// picker therefore clears the Select placeholder even if the user keeps the default date,
        /// and that satisfies validation.
        /// </summary>
        private void ExecuteOnVaccinationDatePickerCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is DatePicker dataPicker)
                {
                    dataPicker.Focus();
                    VaccinationDatePickedLabel = UtilityHelper.DateTimeToStringFormatConvert(VaccinationDate);
                }
            }
        }

        private void ExecuteOnManufacturerPickerCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker picker)
                {
                    picker.Focus();
                }
            }
        }

        private void ExecuteOnVaccinePickerCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker picker)
                {
                    picker.Focus();
                }
            }
        }

        private void ExecuteOnProductPickerCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is Picker picker)
                {
                    picker.Focus();
                }
            }
        }

        /// <summary>
        /// A null action or the cancel text matches none of the branches, so nothing happens. Each
        /// branch checks permissions before opening its picker.
        /// </summary>
        private async void ExecuteOnUploadCommand(object obj)
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(null, AppResources.cancel, null, AppResources.Photos, AppResources.Camera, AppResources.Documents);
            if (action != null)
            {
                if (action.Equals(AppResources.Photos))
                {
                    await CheckGalleryPermissionAsync();
                }
                else if (action.Equals(AppResources.Camera))
                {
                    await CheckCameraPermissionAsync();
                }
                else if (action.Equals(AppResources.Documents))
                {
                    await CheckDocumentPermissionAsync();
                }
            }
        }

        /// <summary>
        /// The initial status check is overwritten by an explicit request, so the camera prompt is
        /// always requested. Granted or Unknown counts as allowed, and storage access is also
        /// required before capturing. On refusal the dialog's accept button is cancel, so a false
        /// answer (Allow Permission) leads to the iOS settings helper, Android app settings on
        /// major version 11 or above, or a fresh permission request.
        /// </summary>
        private async Task CheckCameraPermissionAsync()
        {
            try
            {
                Xamarin.Essentials.PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                status = await Permissions.RequestAsync<Permissions.Camera>();
                if (status == PermissionStatus.Granted || status == PermissionStatus.Unknown)
                {
                    if (await IsStoragePermissionGranted())
                    {
                        Console.WriteLine("CheckCameraPermissionAsync - User Approved");
                        ProcessOnCameraClick();
                    }
                    else
                    {
                        if (!await Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Storage_Permission_Required, AppResources.cancel, AppResources.Allow_Permission))
                        {
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                            }
                            else
                            {
                                if (DeviceInfo.Version.Major >= 11)
                                {
                                    DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                                }
                                else
                                {
                                    if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
                                    {
                                        await Permissions.RequestAsync<Permissions.Media>();
                                    }
                                    else
                                    {
                                        await Permissions.RequestAsync<Permissions.StorageRead>();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (!await Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Camera_Permission_Required, AppResources.cancel, AppResources.Allow_Permission))
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                        }
                        else
                        {
                            if (DeviceInfo.Version.Major >= 11)
                            {
                                DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                            }
                            else
                            {
                                if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
                                {
                                    await Permissions.RequestAsync<Permissions.Media>();
                                }
                                else
                                {
                                    await Permissions.RequestAsync<Permissions.StorageRead>();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - CheckCameraPermissionAsync - Exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// Android 13 and above checks the Media permission, and other versions check StorageRead.
        /// Granted or Unknown returns true at once. A Denied status on iOS returns false without
        /// asking again. Any other status triggers one request, whose result is judged by the same
        /// Granted-or-Unknown rule.
        /// </summary>
        public async Task<bool> IsStoragePermissionGranted()
        {
            PermissionStatus status = PermissionStatus.Denied;
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
            {
                status = await Permissions.CheckStatusAsync<Permissions.Media>();
            }
            else
            {
                status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            }
            if (status == PermissionStatus.Granted || status == PermissionStatus.Unknown)
            {
                return true;
            }
            else if (status == PermissionStatus.Denied && Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return false;
            }
            else
            {
                if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
                {
                    status = await Permissions.RequestAsync<Permissions.Media>();
                }
                else
                {
                    status = await Permissions.RequestAsync<Permissions.StorageRead>();
                }
                if (status == PermissionStatus.Granted || status == PermissionStatus.Unknown)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Same refusal handling as the camera path, but only storage access gates the gallery
        /// picker.
        /// </summary>
        private async Task CheckGalleryPermissionAsync()
        {
            try
            {
                if (await IsStoragePermissionGranted())
                {
                    Console.WriteLine("CheckGalleryStoragePermission - User Approved");                    
                    ProcessOnPhotosClick();
                }
                else
                {
                    if (!await Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Storage_Permission_Required, AppResources.cancel, AppResources.Allow_Permission))
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                        }
                        else
                        {
                            if (DeviceInfo.Version.Major >= 11)
                            {
                                DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                            }
                            else
                            {
                                if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
                                {
                                    await Permissions.RequestAsync<Permissions.Media>();
                                }
                                else
                                {
                                    await Permissions.RequestAsync<Permissions.StorageRead>();
                                }
                            }
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - CheckGalleryPermissionAsync - Exception : " + ex.ToString());
            }
        }

        private async Task CheckDocumentPermissionAsync()
        {
            try
            {
                if (await IsStoragePermissionGranted())
                {
                    Console.WriteLine("CheckDocumentPermissionAsync - User Approved");                    
                    ProcessOnDocumentsClick();
                }
                else
                {
                    if (!await Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Storage_Permission_Required, AppResources.cancel, AppResources.Allow_Permission))
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                        }
                        else
                        {
                            if (DeviceInfo.Version.Major >= 11)
                            {
                                DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                            }
                            else
                            {
                                if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
                                {
                                    await Permissions.RequestAsync<Permissions.Media>();
                                }
                                else
                                {
                                    await Permissions.RequestAsync<Permissions.StorageRead>();
                                }
                            }
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - CheckDocumentPermissionAsync - Exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// A file stored on the server in edit mode (FileId above 0) gets the permanent-delete
        /// wording and is removed through the API. A file without a FileId is removed from the
        /// lists only. If the server delete fails, the item stays listed. Afterwards the height is
        /// recomputed, the list is hidden when it becomes empty, and CheckDataUpdate may disable
        /// Update once no new documents remain.
        /// </summary>
        private async void ExecuteOnDeleteDocumentCommand(MHDocumentModel mHDocumentItem)
        {
            try
            {
                Console.WriteLine("ExecuteOnDeleteDocumentCommand file count - " + AttachedDocumentsList.Count);
                if (AttachedDocumentsList != null)
                {
                    bool delete = false;
                    if (!IsAddEnabled && mHDocumentItem.FileId > 0)
                    {
                        delete = await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Are_you_sure_you_want_to_permanently_delete_the_file, AppResources.Delete, AppResources.cancel);
                    }
                    else
                    {
                        delete = await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Are_you_sure_you_want_to_delete_the_file, AppResources.Delete, AppResources.cancel);
                    }

                    if (delete)
                    {
                        bool isFileDeleted = false;
                        if (!IsAddEnabled && mHDocumentItem.FileId > 0)
                        {
                            DeleteMedicalHistoryDetailParams deleteParams = new DeleteMedicalHistoryDetailParams
                            {
                                FileId = mHDocumentItem.FileId,
                                Type = MedicalHistoryType.document.ToString(),
                                ModifiedBy = long.Parse(AdminSettings.User.UserId),
                            };

                            isFileDeleted = await new MedicalHistoryHelper().DeleteDocumentAsync(deleteParams);
                        }

                        if (isFileDeleted || !mHDocumentItem.FileId.HasValue)
                        {
                            if (NewDocumentsOnEdit != null && NewDocumentsOnEdit.Count > 0)
                            {
                                // Removal matches the same instance, since DisplayFileResultAsync
                                // put one object into both lists.
                                NewDocumentsOnEdit.Remove(mHDocumentItem);
                            }
                            AttachedDocumentsList.Remove(mHDocumentItem);
                            if (AttachedDocumentsList != null && AttachedDocumentsList.Count > 0)
                            {
                                AttachedDocumentsListHeight = (AttachedDocumentsList.Count * 100);
                            }
                            else
                            {
                                AttachedDocumentsListHeight = 0;
                                AttachedDocumentListVisibie = false;
                            }
                            CheckDataUpdate();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - ExecuteOnDeleteDocumentCommand - Exception : " + ex.ToString());
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// The App flag is cleared before the picker opens. The result is handed off without
        /// awaiting, so the busy flag drops while the copy may still be running.
        /// </summary>
        private async void ProcessOnDocumentsClick()
        {
            try
            {
                IsPageBusy = true;
                (Application.Current as App).IsDefaultBackgroundCall = false;
                var result = await DocumentPicker.PickDocument();
                _ = DisplayFileResultAsync(result);
                IsPageBusy = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - ProcessOnDocumentsClick - Exception : " + ex.ToString());
            }
        }

        private async void ProcessOnCameraClick()
        {
            try
            {
                IsPageBusy = true;
                (Application.Current as App).IsDefaultBackgroundCall = false;
                
                // The capture is started through the main thread, and a null result ends up as the
                // attach-failed alert in DisplayFileResultAsync.
                FileResult result = await Device.InvokeOnMainThreadAsync(async () =>
                {
                    return await MediaPicker.CapturePhotoAsync();
                });
                
                _ = DisplayFileResultAsync(result);
            }
            catch (Exception ex)
            {
                Console.WriteLine("CapturePhotoAsync THREW: " + ex.Message);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        private async void ProcessOnPhotosClick()
        {
            try
            {
                IsPageBusy = true;
                (Application.Current as App).IsDefaultBackgroundCall = false;                
                var result = await DocumentPicker.PickGalleryImage();
                _ = DisplayFileResultAsync(result);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - ProcessOnPhotosClick - Exception : " + ex.ToString());
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// The picked file is copied into the cache directory under its own name. File.Create
        /// overwrites an earlier cached file with the same name. The document then points at the
        /// copy when it exists. A new collection is built from the old items plus this one and
        /// assigned as a whole. In edit mode the file is also tracked as new and Update is
        /// re-evaluated. A null result shows an Error alert and keeps the page open.
        /// </summary>
        private async Task DisplayFileResultAsync(FileResult fileResult)
        {
            if (fileResult != null)
            {
                MHDocumentModel mhDocument = new MHDocumentModel
                {
                    FileName = fileResult.FileName,
                    FilePath = fileResult.FullPath,
                    FileType = fileResult.ContentType,
                    IsUploaded = false
                };

                string newFile = Path.Combine(FileSystem.CacheDirectory, fileResult.FileName);
                using (var stream = await fileResult.OpenReadAsync())
                using (var newStream = File.Create(newFile))
                    await stream.CopyToAsync(newStream);


                var exists = File.Exists(newFile);
                if (exists)
                {
                    mhDocument.FilePath = newFile;
                }
                
                var itemList = AttachedDocumentsList == null ? new List<MHDocumentModel>() : AttachedDocumentsList.ToList();
                itemList.Add(mhDocument);                
                if (itemList.Count > 0)
                {
                    AttachedDocumentListVisibie = true;
                    AttachedDocumentsList = new ObservableRangeCollection<MHDocumentModel>(itemList);
                    AttachedDocumentsListHeight = (itemList.Count * 100);
                    if (!IsAddEnabled)
                    {
                        if (NewDocumentsOnEdit == null)
                        {
                            NewDocumentsOnEdit = new List<MHDocumentModel>();
                        }
                        NewDocumentsOnEdit.Add(mhDocument);
                        CheckDataUpdate();
                    }
                    MakeListViewVisible();
                }
                else
                {
                    AttachedDocumentListVisibie = false;
                    AttachedDocumentsListHeight = 0;
                }
            }
            else
            {
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_attach_the_document_Please_try_again, false);
            }
        }

        /// <summary>
        /// Scrolls only when this form's page is on top of the app navigation stack. Errors are
        /// logged and otherwise ignored.
        /// </summary>
        private void MakeListViewVisible()
        {
            try
            {
                var navPage = (Application.Current as App).AppNavPage;
                if(navPage != null)
                {
                    var vaccinationPage = navPage.Navigation.NavigationStack.LastOrDefault() as AddVaccinationDetailsPage;
                    if(vaccinationPage != null)
                    {
                        vaccinationPage.AnimateScrollView();
                    }
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - MakeListViewVisible - Exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// Single entry point for user messages, and it also controls navigation. While an alert is
        /// showing, further calls are dropped. Retry replays every recorded failure code, while
        /// cancel closes the page. For non-retry alerts, the offline message shows the connectivity
        /// alert and closes the page, the Alert title closes the page after OK, and any other title
        /// (Error) keeps the user on the form.
        /// </summary>
        private void AlertOnMainThread(string title, string message, bool isRetry, bool isServerReachable = true)
        {
            try
            {
                if (!_alertVisible)
                {
                    _alertVisible = true;
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        if (isRetry)
                        {
                            var answer = await Application.Current.MainPage.DisplayAlert(title, message, AppResources.Retry, AppResources.cancel);
                            _alertVisible = false;
                            if (answer)
                            {
                                if (_failedFunctionsList != null && _failedFunctionsList.Count > 0)
                                {
                                    // The loop runs over a copy because each code is removed from
                                    // the live list before its load is re-run. A load that fails
                                    // again re-adds its code, and since the flag was already reset
                                    // it can raise a fresh Retry alert.
                                    var tempList = _failedFunctionsList.ToList();
                                    foreach (var failedFunction in tempList)
                                    {
                                        _failedFunctionsList.Remove(failedFunction);
                                        switch (failedFunction)
                                        {
                                            case 1:
                                                await GetVaccineAsync();
                                                break;
                                            case 2:
                                                await GetManufacturerAsync();
                                                break;
                                            case 3:
                                                await GetProductsAsync();
                                                break;
                                            case 4:
                                                GetDocumentsList();
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                await PopToPreviousPageAsync();
                            }
                        }
                        else
                        {
                            if (message.Equals(AppResources.Your_internet_connection_offline))
                            {
                                ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                                _alertVisible = false;
                                await PopToPreviousPageAsync();
                            }
                            else
                            {
                                if (title.Equals(AppResources.Alert))
                                {
                                    await Application.Current.MainPage.DisplayAlert(title, message, "OK");
                                    _alertVisible = false;
                                    await PopToPreviousPageAsync();
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(title, message, "OK");
                                    _alertVisible = false;
                                }
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - AlertOnMainThread - Exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// Downloads by file name and path, writes the bytes into the pictures folder (replacing
        /// any file of the same name), then hands the file to the system launcher. An empty
        /// response shows the download alert instead.
        /// </summary>
        private async void FileDownload(MHDocumentModel mHDocumentItem)
        {
            bool isConnected = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isConnected && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var downloadParams = new DownloadMedicalHistoryDocumentParams
                    {
                        FileName = mHDocumentItem.FileName,
                        FilePath = mHDocumentItem.FilePath,
                        FileType = mHDocumentItem.FileType,
                        UserId = long.Parse(AdminSettings.User.UserId)
                    };

                    var response = await new APIConnector().DownloadMedicalHistoryDocumentAsync(downloadParams);
                    IsPageBusy = false;
                    if (response.Length > 0)
                    {
                        string path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                        string systemPath = global::System.IO.Path.Combine(path, mHDocumentItem.FileName);
                        if (System.IO.File.Exists(systemPath))
                        {
                            System.IO.File.Delete(systemPath);
                        }

                        using (var stream = new System.IO.FileStream(systemPath,
                        System.IO.FileMode.Create,
                        System.IO.FileAccess.Write))
                        {
                            stream.Write(response, 0, response.Length);
                        }

                        await Launcher.OpenAsync(new OpenFileRequest
                        {
                            File = new ReadOnlyFile(systemPath)
                        });
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_download_file_Please_try_again, false);
                    }

                }
                else
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Your_internet_connection_offline, false, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - FileDownload - Exception : " + ex.ToString());
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Pops only when this form's page is on top of the stack. This way a late alert, or one
        /// raised while ImageViewPage is showing, never pops some other page.
        /// </summary>
        private async Task PopToPreviousPageAsync()
        {
            try
            {
                var navPage = (Application.Current as App).AppNavPage;
                if (navPage != null && navPage.Navigation.NavigationStack.Count > 0 && navPage.Navigation.NavigationStack.LastOrDefault() is AddVaccinationDetailsPage)
                {
                    await navPage.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("AddVaccinationDetailsViewModel - PopToPreviousPageAsync - Exception : " + ex.ToString());
            }
        }

        #endregion
    }
}
