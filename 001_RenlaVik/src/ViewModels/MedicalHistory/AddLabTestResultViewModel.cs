/*
 * Drives a form for adding or editing one lab test result; a null record given to the constructor
 * means add mode. The constructor starts a background load of the picker lists, a
 * document-required flag and, when editing, the stored documents. The loaders fill their lists,
 * pick a default or stored value, and on failure join a list that a Retry alert replays. Selection
 * and document changes call CheckDataUpdate to decide whether Update is enabled. Submit validates
 * the picks and sends a create or update request; AlertOnMainThread shows one alert at a time and
 * may then close the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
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
using static Microsoft.AppCenter.Analytics.Analytics;
using static Xamarin.Essentials.Permissions;
using static Xamarin.Forms.Application;

namespace RenlaVik.ViewModels.MedicalHistory
{
    /// <summary>
    /// Holds all form state as notifying properties bound by the page. The stored record in
    /// _medicalHistoryDetail and the IsAddEnabled flag together decide the add-versus-edit branches
    /// below: a null record means add mode, and any record means edit mode.
    /// </summary>
    public class AddLabTestResultViewModel : BaseViewModel
    {
        #region Private Variables
        private bool _isPageBusy;
        private ObservableRangeCollection<MHDocumentModel> _attachedDocumentsList;
        private bool _attachedDocumentListVisibie;
        private double _attachedDocumentsListHeight;
        private string _firstName;
        private string _lastName;
        private string _dateOfBirth;
        private bool _isDOBAvailable;
        private string _testDatePickedLabel;
        private DateTime _datePickedTestDate;
        private DateTime _minTestDate;
        private DateTime _maxTestDate;
        private ObservableRangeCollection<TestTypeModel> _testTypeItems;
        private TestTypeModel _selectedTestType;
        private ObservableRangeCollection<AntibodyTiterResultModel> _resultItems;
        private ObservableRangeCollection<VendorModel> _labItems;
        private VendorModel _selectedLab;
        private AntibodyTiterResultModel _selectedResult;
        private bool _isAddEnabled;
        private string _pageTitle;
        private bool _isUpdateEnable;
        private string _submittBtnTitle;
        private bool _isIndicatorLabelVisible;
        private string _indicatorLabel;
        private bool _isResultsAvailable;
        private bool _isLabListsAvailable;
        private bool _isTestTypesAvailable;
        private bool _isDocumentRequired;
        /// <summary>
        /// Set before an alert is queued and cleared once the user dismisses it. While it is true,
        /// AlertOnMainThread drops further alerts, so of several failures in a row only the first
        /// is shown.
        /// </summary>
        private bool _alertVisible;
        /// <summary>
        /// Holds distinct ErrorType entries for loaders that failed; the Contains checks keep each
        /// value at most once. A Retry alert empties it by rerunning the loader behind each entry.
        /// </summary>
        private List<ErrorType> _failedFunctionsList;

        /// <summary>
        /// Documents picked during this session, tracked in edit mode only.
        /// EditMedicalHistoryDetails sends just these, and a non-empty list is enough on its own
        /// for CheckDataUpdate to enable Update. As a public field it raises no change
        /// notification.
        /// </summary>
        public List<MHDocumentModel> NewDocumentsOnEdit;
        /// <summary>
        /// The record being edited, or null in add mode. Its ids, test date and lab are the
        /// baseline CheckDataUpdate compares against, and its TestResultId and CreatedBy are copied
        /// into update requests.
        /// </summary>
        private MedicalHistoryDetailModel _medicalHistoryDetail;

        #endregion

        #region Properties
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

        /// <summary>
        /// Height reserved for the attached-documents list, set as item count times a per-item
        /// size: 100 after loading or deleting, 120 after adding a file. For example, three loaded
        /// documents give 300 and adding a fourth gives 480.
        /// </summary>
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

        /// <summary>
        /// Shown only when IsDOBAvailable is true; the constructor fills it as month/day/year text
        /// from the signed-in user's settings.
        /// </summary>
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

        /// <summary>
        /// Text shown for the test date and also the value Submit sends as TestDate. It holds the
        /// Select resource text until a date is applied, and validation treats that text as a
        /// missing date.
        /// </summary>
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
        /// Setting the date reruns CheckDataUpdate and rewrites TestDatePickedLabel through
        /// UtilityHelper, so the visible label and the submitted text follow the picked value. The
        /// setter raises no change event for this property itself; the view is updated through the
        /// label's notification.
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
                CheckDataUpdate();
                TestDatePickedLabel = UtilityHelper.DateTimeToStringFormatConvert(_datePickedTestDate);
            }
        }

        public DateTime MinTestDate
        {
            get
            {
                return _minTestDate;
            }
            set
            {
                _minTestDate = value;
                NotifyPropertyChanged("MinTestDate");
            }
        }

        public DateTime MaxTestDate
        {
            get
            {
                return _maxTestDate;
            }
            set
            {
                _maxTestDate = value;
                NotifyPropertyChanged("MaxTestDate");
            }
        }

        public ObservableRangeCollection<TestTypeModel> TestTypeItems
        {
            get
            {
                return _testTypeItems;
            }
            set
            {
                _testTypeItems = value;
                NotifyPropertyChanged("TestTypeItems");
            }
        }

        /// <summary>
        /// Each selection setter calls CheckDataUpdate before notifying, so in edit mode the Update
        /// button reacts to every assignment, including those the loaders make while filling lists.
        /// </summary>
        public TestTypeModel SelectedTestType
        {
            get
            {
                return _selectedTestType;
            }
            set
            {
                _selectedTestType = value;
                CheckDataUpdate();
                NotifyPropertyChanged("SelectedTestType");
            }
        }

        public ObservableRangeCollection<AntibodyTiterResultModel> ResultItems
        {
            get
            {
                return _resultItems;
            }
            set
            {
                _resultItems = value;
                NotifyPropertyChanged("ResultItems");
            }
        }

        public ObservableRangeCollection<VendorModel> LabItems
        {
            get
            {
                return _labItems;
            }
            set
            {
                _labItems = value;
                NotifyPropertyChanged("LabItems");
            }
        }

        public VendorModel SelectedLab
        {
            get
            {
                return _selectedLab;
            }
            set
            {
                _selectedLab = value;
                CheckDataUpdate();
                NotifyPropertyChanged("SelectedLab");
            }
        }

        public AntibodyTiterResultModel SelectedResult
        {
            get
            {
                return _selectedResult;
            }
            set
            {
                _selectedResult = value;
                CheckDataUpdate();
                NotifyPropertyChanged("SelectedResult");
            }
        }

        /// <summary>
        /// True only in add mode, set by UpdateUIForAddOrUpdate. The loaders, delete, upload, back
        /// navigation and submit branch on this flag.
        /// </summary>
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

        /// <summary>
        /// Enables the submit button. It is true from the start in add mode; in edit mode
        /// CheckDataUpdate recomputes it, and ExecuteOnMenuSelected reads it to decide whether to
        /// warn about unsaved changes.
        /// </summary>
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

        /// <summary>
        /// Besides labelling the button, this text is compared with the Update resource inside
        /// CheckDataUpdate, so its field comparisons count only once UpdateUIForAddOrUpdate has set
        /// the title.
        /// </summary>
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

        /// <summary>
        /// These availability flags turn true when the service returns a non-empty list and false
        /// when it returns an empty one; they stay false if the fetch failed. Validation skips a
        /// picker whose flag is false.
        /// </summary>
        public bool IsResultsAvailable
        {
            get
            {
                return _isResultsAvailable;
            }
            set
            {
                _isResultsAvailable = value;
                NotifyPropertyChanged("IsResultsAvailable");
            }
        }

        public bool IsLabListsAvailable
        {
            get
            {
                return _isLabListsAvailable;
            }
            set
            {
                _isLabListsAvailable = value;
                NotifyPropertyChanged("IsLabListsAvailable");
            }
        }

        public bool IsTestTypesAvailable
        {
            get
            {
                return _isTestTypesAvailable;
            }
            set
            {
                _isTestTypesAvailable = value;
                NotifyPropertyChanged("IsTestTypesAvailable");
            }
        }

        /// <summary>
        /// Filled from the service during loading and left false if the server could not be
        /// reached. When true, submit refuses to continue until at least one document is attached.
        /// </summary>
        public bool IsDocumentRequired
        {
            get
            {
                return _isDocumentRequired;
            }
            set
            {
                _isDocumentRequired = value;
                NotifyPropertyChanged("IsDocumentRequired");
            }
        }
        #endregion

        #region Command creation
        /// <summary>
        /// The picker commands receive the bound control as their parameter and focus it, which
        /// opens it.
        /// </summary>
        public ICommand TestTypePickerCommand { get; private set; }
        public ICommand TestDatePickerCommand { get; private set; }
        public ICommand ResultPickerCommand { get; private set; }
        public ICommand LabPickerCommand { get; private set; }
        public ICommand UploadCommand { get; private set; }
        public ICommand OnCancelCommand { get; private set; }
        public ICommand SubmitCommand { get; private set; }

        /// <summary>
        /// The delete and item-selected commands take the tapped document model; OnMenuSelected
        /// handles leaving the page.
        /// </summary>
        public ICommand DeleteDocumentCommand { get; private set; }
        public ICommand ItemSelectedCommand { get; private set; }
        public ICommand OnMenuSelected { get; private set; }
        #endregion

        /// <summary>
        /// Names each loader that can be replayed from a Retry alert; AlertOnMainThread maps each
        /// value back to its Get method.
        /// </summary>
        private enum ErrorType
        {
            TestType,
            ResultType,
            LabList,
            DocumentList,
            DocumentRequiredStatus

        }

        #region Constructor
        /// <summary>
        /// Passing null opens the form in add mode. A record opens it in edit mode, with that
        /// record's values preselected once loading finishes.
        /// </summary>
        public AddLabTestResultViewModel(MedicalHistoryDetailModel medicalHistoryDetails)
        {
            _medicalHistoryDetail = medicalHistoryDetails;

            // The page stays busy until CallLabTestResultApis completes its load sequence or an
            // alert replay finishes.
            IsPageBusy = true;
            IsIndicatorLabelVisible = false;
            IsDOBAvailable = false;
            IsDocumentRequired = false;
            TestTypePickerCommand = new Command(ExecuteTestTypePickerCommand);
            TestDatePickerCommand = new Command(ExecuteTestDatePickerCommand);
            ResultPickerCommand = new Command(ExecuteResultPickerCommand);
            LabPickerCommand = new Command(ExecuteLabPickerCommand);

            UploadCommand = new Command(ExecuteUploadCommand);

            OnCancelCommand = new Command(ExecuteOnCancelCommand);
            SubmitCommand = new Command(ExecuteSubmitCommand);

            OnMenuSelected = new Command(ExecuteOnMenuSelected);

            DeleteDocumentCommand = new Command<MHDocumentModel>((item) => { ExecuteOnDeleteDocumentCommand(item); });
            ItemSelectedCommand = new Command<MHDocumentModel>((item) => { ExecuteOnViewSelectedCommand(item); });


            // This assignment runs the setter, which writes a formatted label. The Select
            // assignment below then overwrites that label, so a new entry starts with no date
            // chosen even though the picker holds today.
            DatePickedTestDate = DateTime.Now;
            MaxTestDate = DateTime.Now;
            // Earliest selectable test date, parsed from fixed text with the current culture's
            // date format; the latest is now.
            MinTestDate = DateTime.Parse("01/01/2020");

            FirstName = AdminSettings.User.FirstName;
            LastName = AdminSettings.User.LastName;
            TestDatePickedLabel = AppResources.Select;

            // DateTime.MinValue in the user settings means no birth date is stored, so the field
            // stays hidden.
            if (!AdminSettings.User.DOB.Equals(DateTime.MinValue))
            {
                IsDOBAvailable = true;
                DateOfBirth = AdminSettings.User.DOB.ToString("MM/dd/yyyy");
            }


            // Created before the background load starts, because the loaders add their failures to
            // it.
            _failedFunctionsList = new List<ErrorType>();
            // In edit mode this sets the stored test date, which also replaces the Select label
            // with the formatted date. IsUpdateEnable ends false, so Update stays disabled until a
            // change is made.
            UpdateUIForAddOrUpdate();

            AttachedDocumentListVisibie = false;
            AttachedDocumentsListHeight = 0;

            // The load runs on a worker thread without being awaited, so the constructor returns
            // at once and the bound properties change from that thread as results arrive.
            Task.Run(async () =>
            {
                await CallLabTestResultApis();
            });


        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Chooses the title, button text and flags by mode. In add mode both flags start true. In
        /// edit mode both start false, so Update stays disabled until CheckDataUpdate sees a
        /// difference.
        /// </summary>
        private void UpdateUIForAddOrUpdate()
        {
            if (_medicalHistoryDetail != null)
            {
                IsAddEnabled = false;
                IsUpdateEnable = false;
                PageTitle = AppResources.Edit_Lab_Test_result;
                // Convert.ToDateTime returns the stored test date, and the setter formats it into
                // TestDatePickedLabel.
                DatePickedTestDate = Convert.ToDateTime(_medicalHistoryDetail.TestDate);
                SubmittBtnTitle = AppResources.Update;
            }
            else
            {
                IsUpdateEnable = true;
                IsAddEnabled = true;
                PageTitle = AppResources.Add_Lab_Test_Result;
                SubmittBtnTitle = AppResources.Add;
            }


        }

        /// <summary>
        /// Runs the loaders one after another, so later ones see the IsAddEnabled value and the
        /// selections set earlier. Documents load only in edit mode. IsPageBusy clears after the
        /// last step even when a step reported a failure, because each loader catches its own
        /// exceptions and shows its own alert.
        /// </summary>
        private async Task CallLabTestResultApis()
        {
            try
            {
                // Both a server reachability check and a device connectivity check must pass.
                // Either failure shows the offline alert, which closes the page.
                bool isServerRecheable = await new APIConnector().IsServerReachable();
                if (isServerRecheable)
                {
                    if (ConnectivityCheck.DoIHaveInternet())
                    {
                        
                        await GetTestTypeAsync();
                        await GetResultTypeAsync();
                        await GetLabListAsync();
                        await GetDocumentRequiredStatusAsync();
                        if (!IsAddEnabled)
                        {
                            await GetDocumentsList();
                           
                        }

                        IsPageBusy = false;
                        

                    }
                    else
                    {
                        // isServerRecheable is passed through to
                        // ConnectivityCheck.DisplayNoConnectivityAlert when the alert is shown.
                        AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);
                    }

                }
                else
                {

                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);

                }
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Works out IsUpdateEnable in edit mode. It starts as false and turns true if the result,
        /// test type, test date or lab differs from the stored record, or if new documents were added.
        /// In add mode the method does nothing.
        /// </summary>
        private void CheckDataUpdate()
        {
            if (_medicalHistoryDetail != null)
            {
                IsUpdateEnable = false;
                // Each comparison also requires SubmittBtnTitle to equal the Update text, so
                // assignments made before UpdateUIForAddOrUpdate sets the title are not treated as
                // edits. A stored id of 0 turns that field's comparison off. Example: stored
                // ResultId 4 and a picked result with ResultId 6 enables Update. The else-if chain
                // stops at the first difference.
                if (_medicalHistoryDetail.ResultId != 0 && SelectedResult != null &&
                   !(_medicalHistoryDetail.ResultId).Equals(SelectedResult.ResultId) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                {
                    IsUpdateEnable = true;
                }
                else if (_medicalHistoryDetail.TestTypeId != 0 && SelectedTestType != null &&
                    !(_medicalHistoryDetail.TestTypeId).Equals(SelectedTestType.TestTypeId) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                {
                    IsUpdateEnable = true;
                }
                else if (!(_medicalHistoryDetail.TestDate).Date.Equals(DatePickedTestDate.Date) && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                {
                    IsUpdateEnable = true;
                }
                else if (_medicalHistoryDetail.LabId != 0 && SelectedLab != null &&
                    _medicalHistoryDetail.LabId != SelectedLab.VendorID && SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                {
                    IsUpdateEnable = true;
                }
                else if (NewDocumentsOnEdit != null && NewDocumentsOnEdit.Count > 0)
                {
                    IsUpdateEnable = true;
                }
            }
        }

        #region Fetch LOV - Data from Services

        /// <summary>
        /// Fills TestTypeItems. A null list from the service counts as a failed fetch and queues a
        /// Retry alert. An empty list only marks test types as unavailable, so validation ignores
        /// them.
        /// </summary>
        private async Task GetTestTypeAsync()
        {
            try
            {
                IsPageBusy = true;

                bool isServerRecheable = await new APIConnector().IsServerReachable();
                if (isServerRecheable)
                {
                    if (ConnectivityCheck.DoIHaveInternet())
                    {
                        List<TestTypeModel> originalList = await new APIConnector().GetAllTestTypesAync();
                        if (originalList != null)
                        {
                            if (originalList.Count > 0)
                            {
                                IsTestTypesAvailable = true;

                                // With exactly one type in add mode there is nothing to choose, so
                                // it is selected directly and the Select placeholder is not
                                // inserted. The early return also skips the edit-mode block below,
                                // which add mode does not use.
                                if (originalList.Count == 1 && IsAddEnabled)
                                {
                                    TestTypeItems = new ObservableRangeCollection<TestTypeModel>(originalList);
                                    SelectedTestType = TestTypeItems[0];
                                    return;
                                }


                                // Otherwise TestTypeModel.DefaultValues is placed at index 0, and
                                // that entry is the default selection. For example, a service list
                                // with types 3 and 5 becomes three items with the placeholder
                                // first.
                                TestTypeModel testTypePickerDefaultValue = TestTypeModel.DefaultValues();
                                originalList.Insert(0, testTypePickerDefaultValue);

                                TestTypeItems = new ObservableRangeCollection<TestTypeModel>(originalList);
                                if (!IsAddEnabled && _medicalHistoryDetail != null && _medicalHistoryDetail.TestTypeId > 0)
                                {
                                    // FirstOrDefault yields null when the stored TestTypeId is not
                                    // in the fetched list; the block below handles that case.
                                    SelectedTestType = TestTypeItems.Where(x => x.TestTypeId == _medicalHistoryDetail.TestTypeId).FirstOrDefault();
                                }
                                else
                                {
                                    SelectedTestType = TestTypeItems[0];
                                }

                            }
                            else
                            {
                                IsTestTypesAvailable = false;
                            }

                            // When editing and nothing matched, a model is built from the stored
                            // id and title, so the picker still shows the record's value. For
                            // example, a stored TestTypeId of 7 missing from the list gives a
                            // selection with id 7 and the stored name.
                            if (!IsAddEnabled)
                            {
                                if (SelectedTestType == null || string.IsNullOrEmpty(SelectedTestType.TestTypeId.ToString()))
                                {
                                    if (_medicalHistoryDetail != null && _medicalHistoryDetail.TestTypeId > 0)
                                    {
                                        SelectedTestType = new TestTypeModel
                                        {
                                            TestTypeId = _medicalHistoryDetail.TestTypeId,
                                            TestTypeTitle = _medicalHistoryDetail.TestType
                                        };
                                    }
                                }
                            }


                        }
                        else
                        {
                            // Here a null list is treated as a failed fetch. Recording TestType
                            // lets the Retry alert call this method again.
                            if (!_failedFunctionsList.Contains(ErrorType.TestType))
                            {
                                _failedFunctionsList.Add(ErrorType.TestType);
                            }

                            // isRetry true offers Retry and Cancel. Retry replays the failed
                            // loaders, and Cancel leaves the page.
                            AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Test_Types_Please_try_again, true, true);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);
                    }

                }
                else
                {

                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);

                }
            }
            catch (Exception ex)
            {
                // Any exception, including those from the connectivity helpers, is reported to
                // AppCenter crash tracking and the console, then handled like a null list: queued
                // for retry and shown with a Retry alert.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - GetTestTypeAsync - Exception : " + ex.ToString());
                if (!_failedFunctionsList.Contains(ErrorType.TestType))
                {
                    _failedFunctionsList.Add(ErrorType.TestType);
                }

                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Test_Types_Please_try_again, true, true);
            }
        }

        /// <summary>
        /// Follows the same flow as GetTestTypeAsync for result types. A null list queues a retry,
        /// an empty list turns off the requirement, and a single item in add mode is auto-selected.
        /// Otherwise a placeholder leads the list and, when editing, the stored ResultId is
        /// preselected.
        /// </summary>
        private async Task GetResultTypeAsync()
        {
            try
            {
                IsPageBusy = true;

                bool isServerRecheable = await new APIConnector().IsServerReachable();
                if (isServerRecheable)
                {
                    if (ConnectivityCheck.DoIHaveInternet())
                    {
                        List<AntibodyTiterResultModel> originalList = await new APIConnector().GetLabTestingResultTypesAync();

                        if (originalList != null)
                        {
                            if (originalList.Count > 0)
                            {
                                IsResultsAvailable = true;

                                if (originalList.Count == 1 && IsAddEnabled)
                                {
                                    ResultItems = new ObservableRangeCollection<AntibodyTiterResultModel>(originalList);
                                    SelectedResult = ResultItems[0];
                                    return;
                                }

                                AntibodyTiterResultModel resultPickerDefaultValue = AntibodyTiterResultModel.DefaultValues();
                                originalList.Insert(0, resultPickerDefaultValue);

                                ResultItems = new ObservableRangeCollection<AntibodyTiterResultModel>(originalList);
                                if (!IsAddEnabled && _medicalHistoryDetail != null && _medicalHistoryDetail.ResultId > 0)
                                {
                                    SelectedResult = ResultItems.Where(x => x.ResultId == _medicalHistoryDetail.ResultId).FirstOrDefault();
                                }
                                else
                                {
                                    SelectedResult = ResultItems[0];
                                }
                            }
                            else
                            {
                                IsResultsAvailable = false;
                            }

                            if (!IsAddEnabled)
                            {
                                // When editing and the fetched results have no match, the
                                // selection is built from the stored ResultId and Result text.
                                if (SelectedResult == null || string.IsNullOrEmpty(SelectedResult.ResultId.ToString()))
                                {
                                    if (_medicalHistoryDetail != null && _medicalHistoryDetail.ResultId > 0)
                                    {
                                        SelectedResult = new AntibodyTiterResultModel
                                        {
                                            ResultId = _medicalHistoryDetail.ResultId,
                                            ResultName = _medicalHistoryDetail.Result
                                        };
                                    }
                                }
                            }

                        }
                        else
                        {
                            if (!_failedFunctionsList.Contains(ErrorType.ResultType))
                            {
                                _failedFunctionsList.Add(ErrorType.ResultType);
                            }
                            AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Results_Please_try_again, true, true);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);
                    }

                }
                else
                {

                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);

                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - GetResultTypeAsync - Exception : " + ex.ToString());
                if (!_failedFunctionsList.Contains(ErrorType.ResultType))
                {
                    _failedFunctionsList.Add(ErrorType.ResultType);
                }
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Results_Please_try_again, true, true);
            }
        }

        /// <summary>
        /// Unlike the other pickers, the lab list gets no placeholder entry, so a named lab or the
        /// first entry is selected rather than Select text.
        /// </summary>
        private async Task GetLabListAsync()
        {
            try
            {
                IsPageBusy = true;

                bool isServerRecheable = await new APIConnector().IsServerReachable();
                if (isServerRecheable)
                {
                    if (ConnectivityCheck.DoIHaveInternet())
                    {
                        List<VendorModel> originalList = await new APIConnector().GetLabListAync();

                        if (originalList != null)
                        {
                            if (originalList.Count > 0)
                            {
                                IsLabListsAvailable = true;
                                LabItems = new ObservableRangeCollection<VendorModel>(originalList);

                                if (IsAddEnabled)
                                {
                                    // In add mode the default lab is the one whose name equals the
                                    // literal "Self-Reported", ignoring case. If none matches,
                                    // SelectedLab is null and validation reports the lab as
                                    // required.
                                    SelectedLab = LabItems.Where(x => x.VendorName.Equals("Self-Reported", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                                }
                                else
                                {
                                    // When editing with a stored LabId, the matching vendor is
                                    // selected; without a stored id, the first lab is chosen.
                                    if (_medicalHistoryDetail != null && _medicalHistoryDetail.LabId > 0)
                                    {
                                        SelectedLab = LabItems.Where(x => x.VendorID == _medicalHistoryDetail.LabId).FirstOrDefault();
                                    }
                                    else
                                    {
                                        SelectedLab = LabItems[0];
                                    }
                                }

                            }
                            else
                            {
                                IsLabListsAvailable = false;
                            }

                            if (!IsAddEnabled)
                            {
                                // When editing and the stored LabId is missing from the list, a
                                // VendorModel is built from the stored id and lab name.
                                if (SelectedLab == null || string.IsNullOrEmpty(SelectedLab.VendorID.ToString()))
                                {
                                    if (_medicalHistoryDetail != null && _medicalHistoryDetail.LabId > 0)
                                    {
                                        SelectedLab = new VendorModel
                                        {
                                            VendorID = _medicalHistoryDetail.LabId,
                                            VendorName = _medicalHistoryDetail.LabName
                                        };
                                    }
                                }
                            }


                        }
                        else
                        {
                            if (!_failedFunctionsList.Contains(ErrorType.LabList))
                            {
                                _failedFunctionsList.Add(ErrorType.LabList);
                            }

                            AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_the_list_of_labs_Please_try_again, true, true);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);
                    }

                }
                else
                {

                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);

                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - GetLabListAsync - Exception : " + ex.ToString());
                if (!_failedFunctionsList.Contains(ErrorType.LabList))
                {
                    _failedFunctionsList.Add(ErrorType.LabList);
                }
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_the_list_of_labs_Please_try_again, true, true);
            }
        }

        /// <summary>
        /// Called only in edit mode, since it reads _medicalHistoryDetail.TestResultId. It requests
        /// the testing-type documents for this record and the signed-in user. A null response
        /// leaves the list as it was and shows no alert.
        /// </summary>
        private async Task GetDocumentsList()
        {
            try
            {
                IsPageBusy = true;

                bool isServerRecheable = await new APIConnector().IsServerReachable();
                if (isServerRecheable)
                {
                    if (ConnectivityCheck.DoIHaveInternet())
                    {
                        // The UserId setting is text parsed with long.Parse. A non-numeric value
                        // throws and lands in the catch below, which queues DocumentList for
                        // retry.
                        var param = new MedicalHistoryDocumentParams
                        {
                            Type = MedicalHistoryType.testing.ToString(),
                            TestResultId = _medicalHistoryDetail.TestResultId,
                            UserId = long.Parse(AdminSettings.User.UserId)
                        };

                        List<MHDocumentModel> originalList = await new APIConnector().GetMedicalHistoryDocumentsAsync(param);

                        if (originalList != null)
                        {
                            if (originalList.Count > 0)
                            {
                                AttachedDocumentListVisibie = true;
                                AttachedDocumentsList = new ObservableRangeCollection<MHDocumentModel>(originalList);
                                // Each loaded document reserves 100 units of height, so two
                                // documents give 200.
                                AttachedDocumentsListHeight = originalList.Count * 100;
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
                        AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);
                    }

                }
                else
                {

                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);

                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - GetDocumentsList - Exception : " + ex.ToString());
                if (!_failedFunctionsList.Contains(ErrorType.DocumentList))
                {
                    _failedFunctionsList.Add(ErrorType.DocumentList);
                }
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Documents_Please_try_again, true, true);
            }
        }
        /// <summary>
        /// Unlike the other loaders, it shows no alert when offline: IsDocumentRequired keeps its
        /// current value, false from the constructor. Only an exception queues a retry.
        /// </summary>
        private async Task GetDocumentRequiredStatusAsync()
        {
            try
            {
                IsPageBusy = true;

                bool isServerRecheable = await new APIConnector().IsServerReachable();
                if (isServerRecheable)
                {
                    if (ConnectivityCheck.DoIHaveInternet())
                    {
                        IsDocumentRequired = await new APIConnector().GetLabTestingUploadRequiredStatusAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - GetDocumentRequiredStatusAsync - Exception : " + ex.ToString());
                if (!_failedFunctionsList.Contains(ErrorType.DocumentRequiredStatus))
                {
                    _failedFunctionsList.Add(ErrorType.DocumentRequiredStatus);
                }
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_user_status_information, true, true);
            }
        }
        #endregion

        /// <summary>
        /// When editing with unsaved changes, it asks for confirmation before leaving; otherwise it
        /// pops the page at once. In add mode IsAddEnabled is true, so it never asks.
        /// </summary>
        public async void ExecuteOnMenuSelected()
        {
            if (IsUpdateEnable && !IsAddEnabled)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The button order differs by platform. On iOS the accept button is Ignore, so
                    // true means leave. Elsewhere the accept button is cancel, so false means
                    // leave. Both branches pop only when Ignore was pressed.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        var isConfirmed = await Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Changes_made_will_be_ignored_if_you_exist_this_page_without_submitting, AppResources.Ignore, AppResources.cancel);
                        if (isConfirmed)
                        {
                            await PopToPreviousPageAsync();
                        }
                    }
                    else
                    {
                        var isConfirmed = await Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Changes_made_will_be_ignored_if_you_exist_this_page_without_submitting, AppResources.cancel, AppResources.Ignore);
                        if (!isConfirmed)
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
        /// The command parameter is expected to be the Picker; the as cast turns any other object
        /// into null, and then nothing happens.
        /// </summary>
        private void ExecuteTestTypePickerCommand(object obj)
        {
            if (obj != null)
            {
                (obj as Picker)?.Focus();
            }
        }

        /// <summary>
        /// Opens a tapped document. A FileId marks a file already stored on the server, which is
        /// downloaded, saved locally and then opened. A file without one was picked in this session
        /// and opens from its local path.
        /// </summary>
        private async void ExecuteOnViewSelectedCommand(MHDocumentModel mHDocumentItem)
        {
            try
            {
                IsPageBusy = true;

                if (mHDocumentItem.FileId.HasValue)
                {
                    IsIndicatorLabelVisible = true;
                    IndicatorLabel = AppResources.Downloading;
                    bool isServerRecheable = await new APIConnector().IsServerReachable();
                    if (isServerRecheable)
                    {
                        if (ConnectivityCheck.DoIHaveInternet())
                        {
                            byte[] documentByte = await new MedicalHistoryHelper().DownloadMedicalHistoryDocument(mHDocumentItem);
                            // Null or empty bytes count as a failed download. The Alert title
                            // makes AlertOnMainThread close the page after the user dismisses the
                            // message.
                            if (documentByte != null && documentByte.Length > 0)
                            {
                                IndicatorLabel = AppResources.Opening;
                                // The path returned by MedicalHistoryHelper.SaveBytesToPath is the
                                // one handed to the viewer.
                                string path = MedicalHistoryHelper.SaveBytesToPath(documentByte, mHDocumentItem.FileName);

                                await ViewDocumentFromPathAsync(path, mHDocumentItem.FileName, mHDocumentItem.FileType);
                            }
                            else
                            {
                                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_download_file_Please_try_again, false, true);
                            }

                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);

                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, isServerRecheable);

                    }
                }
                else
                {
                    // Local files need no connectivity checks, so they skip the indicator and open
                    // directly.
                    await ViewDocumentFromPathAsync(mHDocumentItem.FilePath, mHDocumentItem.FileName, mHDocumentItem.FileType);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - ExecuteOnViewSelectedCommand - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Alert, AppResources.Error_occurred_while_downloading_the_file_Please_try_again, false, true);
            }
            finally
            {
                // Clears both busy indicators whether the download succeeded, failed or threw.
                IsPageBusy = false;
                IsIndicatorLabelVisible = false;
            }

        }
        /// <summary>
        /// Picks the viewer from the MIME-style FileType. The part before the first slash, such as
        /// "image" from "image/jpeg", opens the in-app ImageViewPage. Anything else, such as
        /// "application/pdf", goes to MedicalHistoryHelper.ViewOrShareDocument.
        /// </summary>
        private async Task ViewDocumentFromPathAsync(string filePath, string fileName, string fileType)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                string[] splittedType = fileType.Split('/');
                if (splittedType[0].Equals("image", StringComparison.InvariantCultureIgnoreCase))
                {
                    await PushPageAsync(new ImageViewPage(filePath));
                }
                else
                {
                    bool isSuccess = await MedicalHistoryHelper.ViewOrShareDocument(filePath, fileName);
                    if (!isSuccess)
                    {
                        // These error alerts use the Alert title, so AlertOnMainThread pops this
                        // page once they are dismissed.
                        AlertOnMainThread(AppResources.Alert, AppResources.Error_occurred_while_opening_the_file_Please_try_again, false, true);
                    }

                }
            }
            else
            {
                AlertOnMainThread(AppResources.Alert, AppResources.Error_occurred_while_opening_the_file_Please_try_again, false, true);
            }
        }
        /// <summary>
        /// Focusing the DatePicker opens it. The label is then refreshed from the current
        /// DatePickedTestDate, so Select is replaced even if the user keeps the preselected date.
        /// </summary>
        private void ExecuteTestDatePickerCommand(object obj)
        {
            if (obj != null)
            {
                (obj as DatePicker)?.Focus();
                TestDatePickedLabel = UtilityHelper.DateTimeToStringFormatConvert(DatePickedTestDate);
            }
        }
        private void ExecuteResultPickerCommand(object obj)
        {
            if (obj != null)
            {
                (obj as Picker)?.Focus();
            }
        }

        private void ExecuteLabPickerCommand(object obj)

        {
            if (obj != null)
            {
                (obj as Picker)?.Focus();
            }
        }

        private async void ExecuteUploadCommand(object obj)
        {
            // Offers Photos, Camera and Documents. A null result or the cancel text matches none
            // of them, so nothing runs.
            string action = await Current.MainPage.DisplayActionSheet(null, AppResources.cancel, null, AppResources.Photos, AppResources.Camera, AppResources.Documents);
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
        /// Capturing a photo needs both camera and storage or media access. The status check is
        /// followed by a request regardless of its result, and Granted or Unknown both count as
        /// allowed.
        /// </summary>
        private async Task CheckCameraPermissionAsync()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                status = await Permissions.RequestAsync<Permissions.Camera>();
                if (status == Xamarin.Essentials.PermissionStatus.Granted || status == Xamarin.Essentials.PermissionStatus.Unknown)
                {
                    var storage = await IsStoragePermissionGranted();
                    if (storage)
                    {
                        System.Console.WriteLine("CheckCameraPermissionAsync - User Approved");
                        ProcessOnCameraClick();
                    }
                    else
                    {
                        // DisplayAlert returns true for its accept button, which here is labelled
                        // cancel, so false means the user chose Allow Permission and is sent on to
                        // the settings steps below.
                        bool isCancelled = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Storage_Permission_Required, AppResources.cancel, AppResources.Allow_Permission);
                        if (!isCancelled)
                        {
                            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                            {
                                // On iOS this calls OpenNetworkSettings on the
                                // INotificationStatusCheck dependency service.
                                Xamarin.Forms.DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                            }
                            else
                            {
                                // On Android from major version 11, the app settings page opens
                                // through IAppSettingsHelper; lower versions request the
                                // permission again in place.
                                if (DeviceInfo.Version.Major >= 11)
                                {
                                    Xamarin.Forms.DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                                }
                                else
                                {
                                    if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
                                        await Permissions.RequestAsync<Permissions.Media>();
                                    else
                                        await Permissions.RequestAsync<Permissions.StorageRead>();

                               }

                            }
                        }
                    }

                }
                else
                {
                    // The camera permission was refused, so the same settings prompt is shown with
                    // the camera message.
                    bool isCancelled = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Camera_Permission_Required, AppResources.cancel, AppResources.Allow_Permission);
                    if (!isCancelled)
                    {
                        if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        {
                            Xamarin.Forms.DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                        }
                        else
                        {
                            if (DeviceInfo.Version.Major >= 11)
                            {
                                Xamarin.Forms.DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                            }
                            else
                            {
                                if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
                                    await Permissions.RequestAsync<Permissions.Media>();
                                else
                                    await Permissions.RequestAsync<Permissions.StorageRead>();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                System.Console.WriteLine("AddLabTestResultViewModel - CheckCameraPermissionAsync - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_attach_the_document_Please_try_again, false, true);
            }
        }

        /// <summary>
        /// Picks the permission type by platform and version: Android 13 and later check Media, and
        /// everything else checks StorageRead. Granted or Unknown returns true at once.
        /// </summary>
        public async Task<bool> IsStoragePermissionGranted()
        {
            var status = Xamarin.Essentials.PermissionStatus.Denied;
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
            {
                status = await Permissions.CheckStatusAsync<Permissions.Media>();
            }
            else
            {
                status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            }
            if(status == Xamarin.Essentials.PermissionStatus.Granted || status == Xamarin.Essentials.PermissionStatus.Unknown)
            {
                return true;
            }
            else
            {
                // A denial on iOS returns false without asking again. Other platforms and other
                // states get one runtime request, and its outcome decides the result using the
                // same Granted-or-Unknown rule.
                if(status == Xamarin.Essentials.PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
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
                   
                    if (status == Xamarin.Essentials.PermissionStatus.Granted || status == Xamarin.Essentials.PermissionStatus.Unknown)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                 
            }
        }
        /// <summary>
        /// The gallery path needs only storage or media access before opening the image picker. A
        /// refusal shows the same settings prompt as the camera path.
        /// </summary>
        private async Task CheckGalleryPermissionAsync()
        {
            try
            {
                var storage = await IsStoragePermissionGranted();
                if (storage)
                {
                    System.Console.WriteLine("CheckGalleryStoragePermission - User Approved");
                    ProcessOnPhotosClick();
                }
                else
                {
                    bool isCancelled = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Storage_Permission_Required, AppResources.cancel, AppResources.Allow_Permission);
                    if (!isCancelled)
                    {
                        if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        {
                            Xamarin.Forms.DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                        }
                        else
                        {
                            if (DeviceInfo.Version.Major >= 11)
                            {
                                Xamarin.Forms.DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                            }
                            else
                            {
                                if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
                                    await Permissions.RequestAsync<Permissions.Media>();
                                else
                                     await Permissions.RequestAsync<Permissions.StorageRead>();
                            }
                            


                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                System.Console.WriteLine("AddLabTestResultViewModel - CheckGalleryPermissionAsync - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_attach_the_document_Please_try_again, false, true);
            }
        }

        /// <summary>
        /// The document path follows the same permission flow as the gallery and then opens the
        /// document picker.
        /// </summary>
        private async Task CheckDocumentPermissionAsync()
        {
            try
            {
                
                var storage = await IsStoragePermissionGranted();
                if (storage)
                {
                    System.Console.WriteLine("CheckDocumentPermissionAsync - User Approved");
                    ProcessOnDocumentsClick();
                }
                else
                {
                    bool isCancelled = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Storage_Permission_Required, AppResources.cancel, AppResources.Allow_Permission);
                    if (!isCancelled)
                    {
                        if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        {
                            Xamarin.Forms.DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                        }
                        else
                        {
                            if (DeviceInfo.Version.Major >= 11)
                            {
                                Xamarin.Forms.DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                            }
                            else
                            {
                                if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
                                    await Permissions.RequestAsync<Permissions.Media>();
                                else
                                     await Permissions.RequestAsync<Permissions.StorageRead>();
                            }
                            


                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                System.Console.WriteLine("AddLabTestResultViewModel - CheckDocumentPermissionAsync - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_attach_the_document_Please_try_again, false, true);
            }
        }

        /// <summary>
        /// Clears the IsDefaultBackgroundCall flag on the App before the picker opens, then hands
        /// the result to DisplayFileResultAsync, which reports a null result as an attach failure.
        /// </summary>
        private async void ProcessOnDocumentsClick()
        {
            try
            {


                IsPageBusy = true;
                ((App)Xamarin.Forms.Application.Current).IsDefaultBackgroundCall = false;
                FileResult result = await DocumentPicker.PickDocument();

                DisplayFileResultAsync(result);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - ProcessOnDocumentsClick - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_attach_the_document_Please_try_again, false, true);
            }
            finally
            {
                IsPageBusy = false;

            }
        }

        private async void ProcessOnCameraClick()
        {
            try
            {
                IsPageBusy = true;
                ((App)Xamarin.Forms.Application.Current).IsDefaultBackgroundCall = false;
                // The capture is invoked on the main thread through
                // Device.InvokeOnMainThreadAsync, and ConfigureAwait(true) resumes on the captured
                // context.
                FileResult photo = await Device.InvokeOnMainThreadAsync(async () => await MediaPicker.CapturePhotoAsync()).ConfigureAwait(true);

                DisplayFileResultAsync(photo);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - ProcessOnCameraClick - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_attach_the_document_Please_try_again, false, true);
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
                ((App)Xamarin.Forms.Application.Current).IsDefaultBackgroundCall = false;

                // The gallery image comes from DocumentPicker.PickGalleryImage and goes through
                // the same attach step as documents and photos.
                FileResult result = await DocumentPicker.PickGalleryImage();

                DisplayFileResultAsync(result);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - ProcessOnPhotosClick - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_attach_the_document_Please_try_again, false, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }
        /// <summary>
        /// Deletes a listed document. Server files (FileId set) in edit mode get a permanent-delete
        /// warning and a server delete call. Local files only leave the lists after a plain
        /// confirmation.
        /// </summary>
        private async void ExecuteOnDeleteDocumentCommand(MHDocumentModel mHDocumentItem)
        {
            try
            {
                System.Console.WriteLine("ExecuteOnDeleteDocumentCommand file count - " + AttachedDocumentsList.Count.ToString());
                if (AttachedDocumentsList != null)
                {
                    bool isDeleteConfirmed = false;
                    if(!IsAddEnabled && mHDocumentItem.FileId.HasValue)
                    {
                        isDeleteConfirmed = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Are_you_sure_you_want_to_permanently_delete_the_file, AppResources.Delete, AppResources.cancel);
                    }
                    else
                    {
                        isDeleteConfirmed = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Are_you_sure_you_want_to_delete_the_file, AppResources.Delete, AppResources.cancel);
                    }
                    if (isDeleteConfirmed)
                    {
                        bool isSuccess = false;
                        // A server delete is sent only for a positive FileId, with the document
                        // type and the current user as modifier.
                        if (!IsAddEnabled && mHDocumentItem.FileId.HasValue && mHDocumentItem.FileId.GetValueOrDefault() > 0)
                        {

                            var param = new DeleteMedicalHistoryDetailParams
                            {
                                FileId = mHDocumentItem.FileId,
                                Type = MedicalHistoryType.document.ToString(),
                                ModifiedBy = long.Parse(AdminSettings.User.UserId)
                            };

                            isSuccess = await new MedicalHistoryHelper().DeleteDocumentAsync(param);
                        }

                        // The item leaves the view when the server reported success or the file
                        // was never uploaded. A failed server delete keeps it listed.
                        if (isSuccess || !mHDocumentItem.FileId.HasValue)
                        {
                            if (NewDocumentsOnEdit != null && NewDocumentsOnEdit.Count > 0)
                            {
                                NewDocumentsOnEdit.Remove(mHDocumentItem);
                            }
                            AttachedDocumentsList.Remove(mHDocumentItem);
                            if (AttachedDocumentsList != null && AttachedDocumentsList.Count > 0)
                            {
                                // Height is recomputed at 100 per remaining item, so two items
                                // left give 200. An empty list hides the section.
                                AttachedDocumentsListHeight = AttachedDocumentsList.Count * 100;
                            }
                            else
                            {
                                AttachedDocumentsListHeight = 0;
                                AttachedDocumentListVisibie = false;
                            }

                            // Rechecks edits, so deleting the only new document in edit mode, with
                            // no field changes, turns Update off again.
                            CheckDataUpdate();
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                System.Console.WriteLine("AddLabTestResultViewModel - ExecuteOnDeleteDocumentCommand - Exception : " + ex.ToString());

            }
            finally
            {
                IsPageBusy = false;
            }

        }

        /// <summary>
        /// Turns a picked FileResult into an unsent MHDocumentModel without a FileId, which later
        /// makes viewing and deleting treat it as local. A null result shows an attach-failure
        /// alert with the Error title, which leaves the page open.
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

                // The content is copied into the app cache directory under the same file name;
                // File.Create replaces any file already there with that name.
                string newFile = Path.Combine(FileSystem.CacheDirectory, fileResult.FileName);
                using (var stream = await fileResult.OpenReadAsync())
                using (var newStream = File.Create(newFile))
                    await stream.CopyToAsync(newStream);

                // When the cache copy exists, its path replaces the one the picker returned.
                if (File.Exists(newFile))
                {
                    mhDocument.FilePath = newFile;
                }

                // The collection is rebuilt from a copy plus the new item and assigned as a new
                // instance, so the property setter notifies the view. For example, two existing
                // documents become three, with a height of 3 × 120 = 360.
                List<MHDocumentModel> mhDocumentList = AttachedDocumentsList == null ? new List<MHDocumentModel>() : AttachedDocumentsList.ToList();
                mhDocumentList.Add(mhDocument);

                if (mhDocumentList.Count > 0)
                {
                    AttachedDocumentListVisibie = true;
                    AttachedDocumentsList = new ObservableRangeCollection<MHDocumentModel>(mhDocumentList);
                    AttachedDocumentsListHeight = mhDocumentList.Count * 120;

                    // In edit mode the file is also tracked as new, so EditMedicalHistoryDetails
                    // uploads it and CheckDataUpdate can enable Update.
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
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_attach_the_document_Please_try_again, false, true);
            }
        }
        /// <summary>
        /// Looks at the top page of the App's navigation stack and asks it to animate its scroll
        /// view only when it is an AddLabTestResultPage. Failures are logged and otherwise ignored.
        /// </summary>
        private void MakeListViewVisible()
        {
            try
            {
                NavigationPage navigationPage = ((App)Current).AppNavPage;
                if (navigationPage != null)
                {
                    Page page = navigationPage.Navigation.NavigationStack.LastOrDefault();
                    if (page is AddLabTestResultPage obj)
                    {
                        obj.AnimateScrollView();
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                System.Console.WriteLine("AddLabTestResultViewModel - MakeListViewVisible - Exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// Cancel leaves through PopToPreviousPageAsync without the unsaved-changes prompt that the
        /// menu path shows.
        /// </summary>
        private async void ExecuteOnCancelCommand(object obj)
        {
            await PopToPreviousPageAsync();
        }
        /// <summary>
        /// Marks the page busy first. A failed validation clears the flag and returns, with the
        /// validation alert already queued.
        /// </summary>
        private async void ExecuteSubmitCommand(object obj)
        {
            IsPageBusy = true;

            if (!ValidateRequiredValuesForUpload())
            {
                IsPageBusy = false;
                return;
            }

            // TestDate is sent as the formatted label text, not a DateTime. The null-conditional
            // reads leave ids and names null for an empty selection, which passes validation only
            // when that picker's availability flag is false.
            AddEditMedicalHistoryModel medicalHistoryParams = new AddEditMedicalHistoryModel
            {
                UserId = long.Parse(AdminSettings.User.UserId),
                TestDate = TestDatePickedLabel,
                ResultId = SelectedResult?.ResultId,
                Result = SelectedResult?.ResultName,
                LabId = SelectedLab?.VendorID,
                LabName = SelectedLab?.VendorName,
                Type = MedicalHistoryType.testing.ToString(),
                TestTypeId = SelectedTestType?.TestTypeId,
            };

            // Add mode records the current user as creator. Edit mode keeps the record's creator,
            // adds the current user as modifier, and includes the record's TestResultId to
            // identify the entry.
            if (IsAddEnabled)
            {
                medicalHistoryParams.CreatedBy = long.Parse(AdminSettings.User.UserId);

                await AddMedicalHistoryDetails(medicalHistoryParams);
            }
            else
            {
                medicalHistoryParams.ModifiedBy = long.Parse(AdminSettings.User.UserId);
                medicalHistoryParams.TestResultId = _medicalHistoryDetail.TestResultId;
                medicalHistoryParams.CreatedBy = _medicalHistoryDetail.CreatedBy;
                await EditMedicalHistoryDetails(medicalHistoryParams);
            }
        }
        private async Task AddMedicalHistoryDetails(AddEditMedicalHistoryModel addMedicalHistoryParams)
        {
            try
            {
                bool isServerRecheable = await new APIConnector().IsServerReachable();

                if (isServerRecheable)
                {
                    if (ConnectivityCheck.DoIHaveInternet())
                    {
                        // All attached documents go with a new entry. With none attached, null is
                        // passed instead of an empty list.
                        List<MHDocumentModel> documentsToSubmit = null;
                        if (AttachedDocumentsList != null && AttachedDocumentsList.Count > 0)
                        {
                            documentsToSubmit = AttachedDocumentsList.ToList();
                        }

                        var (value,message) = await new APIConnector().AddMedicalHistoryDetailsAync(documentsToSubmit, addMedicalHistoryParams);

                        if (value)
                        {
                            // The service returns a success flag and a message. Only the exact
                            // text "Success" shows the plain confirmation; any other text is
                            // appended on a new line. Because the title is Alert, dismissing the
                            // confirmation pops the page.
                            if (message == "Success")
                            {
                                AlertOnMainThread(AppResources.Alert, AppResources.Details_has_been_Added_successfully, false, true);
                            }
                            else
                            {
                                AlertOnMainThread(AppResources.Alert, AppResources.Details_has_been_Added_successfully + "\n" + message, false, true);

                            }
                            
                        }
                        else
                        {
                            // The Error title keeps the page open, so the user can submit again.
                            AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false, true);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Your_internet_connection_offline, false, isServerRecheable);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Your_internet_connection_offline, false, isServerRecheable);

                }

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - AddMedicalHistoryDetails - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false, true);
            }
            finally
            {
                IsPageBusy = false;
            }

        }
        private async Task EditMedicalHistoryDetails(AddEditMedicalHistoryModel editMedicalHistoryParams)
        {
            try
            {
                bool isServerRecheable = await new APIConnector().IsServerReachable();
                if (isServerRecheable)
                {
                    if (ConnectivityCheck.DoIHaveInternet())
                    {
                        // An empty NewDocumentsOnEdit becomes null, so the update call receives
                        // null when no files were added. Documents loaded from the server are not
                        // in this list and are not sent again.
                        if(NewDocumentsOnEdit != null && NewDocumentsOnEdit.Count == 0)
                        {
                            NewDocumentsOnEdit = null;
                        }
                        var (value, message) = await new APIConnector().EditMedicalHistoryDetailsAync(NewDocumentsOnEdit, editMedicalHistoryParams);
                        if (value)
                        {
                            // As with adding, any message other than "Success" is shown under the
                            // confirmation, and the Alert title closes the page afterwards.
                            if (message == "Success")
                            {
                                AlertOnMainThread(AppResources.Alert, AppResources.Details_updated_successfully, false, true);
                            }
                            else
                            {
                                AlertOnMainThread(AppResources.Alert, AppResources.Details_updated_successfully + "\n" + message, false, true);

                            }

                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false, true);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Your_internet_connection_offline, false, isServerRecheable);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Your_internet_connection_offline, false, isServerRecheable);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - EditMedicalHistoryDetails - Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: test type, date, result, lab,
        /// then documents. Each failure shows one Error alert that leaves the page open. A picker
        /// whose list came back empty or never loaded is skipped; for example, with a result picked
        /// but the lab still null, only the lab message appears.
        /// </summary>
        private bool ValidateRequiredValuesForUpload()
        {
            if (IsTestTypesAvailable)
            {
                // The placeholder is recognised by its title matching AppResources.Select.
                if (SelectedTestType == null || SelectedTestType.TestTypeTitle.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Test_Type_is_required, false, true);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(TestDatePickedLabel) || TestDatePickedLabel.Equals(AppResources.Select))
            {
                AlertOnMainThread(AppResources.Error, AppResources.Test_Date_is_required, false, true);
                return false;
            }
            if (IsResultsAvailable)
            {
                if (SelectedResult == null || SelectedResult.ResultName.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Result_is_required, false, true);
                    return false;
                }
            }
            if (IsLabListsAvailable)
            {
                if (SelectedLab == null || SelectedLab.VendorName.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Lab_Name_is_required, false, true);
                    return false;
                }
            }

            // The document rule counts every listed document, stored or new, so an edit of a
            // record with earlier uploads passes without adding files.
            if (IsDocumentRequired)
            {
                if (AttachedDocumentsList == null || AttachedDocumentsList.Count == 0)
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Please_attach_a_document, false, true);
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Shows one alert on the main thread and drops the call entirely if another is already
        /// showing. With isRetry it offers Retry, which replays the queued loaders, or Cancel,
        /// which leaves the page. Otherwise the offline message uses ConnectivityCheck's own alert
        /// and leaves, Alert-titled messages leave after OK, and all others just close.
        /// </summary>
        private void AlertOnMainThread(string title, string message, bool isRetry, bool isServerReachable = true)
        {
            try
            {
                if (!_alertVisible)
                {
                    // Set on the calling thread before queuing, so a second failure during loading
                    // sees it and is suppressed. If test types and labs both fail, only the
                    // test-type Retry alert appears, but both entries are in the list and both are
                    // replayed.
                    _alertVisible = true;
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        if (isRetry)
                        {
                            
                            bool retry = await Current.MainPage.DisplayAlert(title, message, AppResources.Retry, AppResources.cancel);
                            // Cleared before the replay, so a loader that fails again can raise a
                            // fresh Retry alert.
                            _alertVisible = false;
                            if (retry)
                            {
                                if (_failedFunctionsList != null && _failedFunctionsList.Count > 0)
                                {
                                    // Iterates over a copy because entries are removed during the
                                    // loop. Removing each entry before its rerun lets a repeated
                                    // failure add it back.
                                    foreach (ErrorType failedFunction in _failedFunctionsList.ToList())
                                    {
                                        _failedFunctionsList.Remove(failedFunction);
                                        switch (failedFunction)
                                        {
                                            case ErrorType.TestType:
                                                await GetTestTypeAsync();
                                                break;
                                            case ErrorType.ResultType:
                                                await GetResultTypeAsync();
                                                break;
                                            case ErrorType.LabList:
                                                await GetLabListAsync();
                                                break;
                                            case ErrorType.DocumentList:
                                                await GetDocumentsList();
                                                break;
                                            case ErrorType.DocumentRequiredStatus:
                                                await GetDocumentRequiredStatusAsync();
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    // Busy is cleared after the replay, just as
                                    // CallLabTestResultApis clears it after the first load.
                                    IsPageBusy = false;
                                }
                            }
                            else
                            {
                                await PopToPreviousPageAsync();
                            }
                        }
                        else
                        {
                            // The offline text is matched by value, so any caller passing that
                            // message gets the connectivity alert and the page close, whatever the
                            // title.
                            if (message.Equals(AppResources.Your_internet_connection_offline))
                            {
                                ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                                _alertVisible = false;
                                await PopToPreviousPageAsync();
                            }
                            else if (title.Equals(AppResources.Alert))
                            {
                                await Current.MainPage.DisplayAlert(title, message, "OK");
                                _alertVisible = false;
                                await PopToPreviousPageAsync();
                            }
                            else
                            {
                                await Current.MainPage.DisplayAlert(title, message, "OK");
                                _alertVisible = false;

                            }

                        }
                    
                    });
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("AddLabTestResultViewModel - AlertOnMainThread - Exception : " + ex.ToString());
            }

        }
        /// <summary>
        /// Pops only when the top of the App's navigation stack is an AddLabTestResultPage, so
        /// repeated calls from several alerts cannot pop the page beneath it. Exceptions are
        /// logged.
        /// </summary>
        private async Task PopToPreviousPageAsync()
        {
            try
            {
                NavigationPage navigationPage = ((App)Current).AppNavPage;
                if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 0 && navigationPage.Navigation.NavigationStack.LastOrDefault() is AddLabTestResultPage)
                {
                    await navigationPage.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                System.Console.WriteLine("AddLabTestResultViewModel - PopToPreviousPageAsync - Exception : " + ex.ToString());
            }
        }
        #endregion
    }
}
