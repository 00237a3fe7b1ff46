/*
 * Backs the page that adds or edits an antibody titer test result in the signed-in user's medical
 * history. The constructor chooses the mode from whether a saved record is passed in. It then
 * loads testing purposes, result types, labs and, when editing, the stored documents on a
 * background task. Each failed loader records a numeric id in a shared list that the retry dialog
 * replays. Selection and date setters call CheckDataUpdate, so edit mode enables Update only after
 * a real change. Attachments pass permission checks and are copied to the cache. Submit validates
 * the choices and sends an add or an edit request, and AlertOnMainThread shows one dialog at a
 * time and decides whether the page closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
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
    /// The mode is fixed when the object is built. A null detail record means add mode and a
    /// non-null one means edit mode. Most branches below test IsAddEnabled rather than the record
    /// itself.
    /// </summary>
    public class AddAntibodyTiterViewModel : BaseViewModel
    {
        /// <summary>
        /// Every loader, the document viewer, the pickers and submit set this true and clear it in
        /// a finally block. The loaders run one after another, so between two of them it drops to
        /// false for a moment.
        /// </summary>
        private bool _isPageBusy;
        public bool IsPageBusy
        {
            get => _isPageBusy;
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged(nameof(IsPageBusy));
            }
        }

        /// <summary>
        /// Despite its name, this is the mode switch. It is true only in add mode, it is assigned
        /// only in the constructor, and the loaders, delete, upload, back and submit paths all
        /// branch on it.
        /// </summary>
        private bool _isAddEnabled;
        public bool IsAddEnabled
        {
            get => _isAddEnabled;
            set
            {
                _isAddEnabled = value;
                NotifyPropertyChanged(nameof(IsAddEnabled));
            }
        }

        private string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                _pageTitle = value;
                NotifyPropertyChanged(nameof(PageTitle));
            }

        }

        /// <summary>
        /// Besides labelling the button, CheckDataUpdate compares this text with
        /// AppResources.Update. While it is still null during construction, field changes cannot
        /// turn Update on.
        /// </summary>
        private string _submittBtnTitle;
        public string SubmittBtnTitle
        {
            get => _submittBtnTitle;
            set
            {
                _submittBtnTitle = value;
                NotifyPropertyChanged(nameof(SubmittBtnTitle));
            }
        }

        /// <summary>
        /// In add mode this is set true once and stays true. In edit mode it starts false and
        /// CheckDataUpdate recomputes it after each change. ExecuteOnMenuSelected reads it to
        /// decide whether to warn about unsaved edits.
        /// </summary>
        private bool _isUpdateEnable;
        public bool IsUpdateEnable
        {
            get => _isUpdateEnable;
            set
            {
                _isUpdateEnable = value;
                NotifyPropertyChanged(nameof(IsUpdateEnable));
            }
        }
        /// <summary>
        /// Holds both stored documents and new picks made on this page. Stored documents carry a
        /// FileId. New picks have no FileId and their FilePath points into the cache.
        /// DisplayFileResultAsync replaces the whole collection instead of adding to it.
        /// </summary>
        private ObservableRangeCollection<MHDocumentModel> _attachedDocumentsList;
        public ObservableRangeCollection<MHDocumentModel> AttachedDocumentsList
        {
            get => _attachedDocumentsList;
            set
            {
                _attachedDocumentsList = value;
                NotifyPropertyChanged(nameof(AttachedDocumentsList));
            }
        }
        /// <summary>
        /// Each row counts as 100 units, so three documents give 300 and an empty list gives 0.
        /// Every path that changes AttachedDocumentsList recomputes this value together with the
        /// visibility flag.
        /// </summary>
        private double _attachedDocumentsListHeight;
        public double AttachedDocumentsListHeight
        {
            get => _attachedDocumentsListHeight;
            set
            {
                _attachedDocumentsListHeight = value;
                NotifyPropertyChanged(nameof(AttachedDocumentsListHeight));
            }
        }

        private bool _attachedDocumentListVisibie;
        public bool AttachedDocumentListVisibie
        {
            get => _attachedDocumentListVisibie;
            set
            {
                _attachedDocumentListVisibie = value;
                NotifyPropertyChanged(nameof(AttachedDocumentListVisibie));
            }
        }

        /// <summary>
        /// FirstName, LastName and DateOfBirth are copied once from AdminSettings.User in the
        /// constructor and are only displayed. None of them is sent with the submit request.
        /// </summary>
        private string _firstName;
        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                NotifyPropertyChanged(nameof(FirstName));
            }
        }

        private string _lastName;
        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                NotifyPropertyChanged(nameof(LastName));
            }
        }

        private string _dateOfBirth;
        public string DateOfBirth
        {
            get => _dateOfBirth;
            set
            {
                _dateOfBirth = value;
                NotifyPropertyChanged(nameof(DateOfBirth));
            }
        }

        /// <summary>
        /// Becomes true only when the stored date of birth is not DateTime.MinValue, which the
        /// constructor treats as no date of birth.
        /// </summary>
        private bool _isDOBAvailable;
        public bool IsDOBAvailable
        {
            get => _isDOBAvailable;
            set
            {
                _isDOBAvailable = value;
                NotifyPropertyChanged(nameof(IsDOBAvailable));
            }
        }

        /// <summary>
        /// This label also acts as the has-a-date flag. It holds AppResources.Select until a date
        /// is set in edit mode or the date picker is opened, and CheckFieldsNull rejects that
        /// value.
        /// </summary>
        private string _testDatePickedLabel;
        public string TestDatePickedLabel
        {
            get => _testDatePickedLabel;
            set
            {
                _testDatePickedLabel = value;
                NotifyPropertyChanged(nameof(TestDatePickedLabel));
            }

        }

        /// <summary>
        /// The value is stored first, then CheckDataUpdate runs, then the label is reformatted
        /// through its own setter, which raises the change notification. The constructor assigns
        /// this before it overwrites the label with Select, so add mode opens with Select showing.
        /// </summary>
        private DateTime _datePickedTestDate;
        public DateTime DatePickedTestDate
        {
            set
            {
                _datePickedTestDate = value;
                CheckDataUpdate();
                TestDatePickedLabel = UtilityHelper.DateTimeToStringFormatConvert(_datePickedTestDate);
            }
            get => _datePickedTestDate;
        }

        /// <summary>
        /// MinTestDate and MaxTestDate bound the date picker. The minimum is fixed, and the maximum
        /// is the moment the page was built.
        /// </summary>
        private DateTime _minTestDate;
        public DateTime MinTestDate
        {
            set
            {
                _minTestDate = value;
                NotifyPropertyChanged(nameof(MinTestDate));
            }
            get => _minTestDate;
        }

        private DateTime _maxTestDate;
        public DateTime MaxTestDate
        {
            set
            {
                _maxTestDate = value;
                NotifyPropertyChanged(nameof(MaxTestDate));
            }
            get => _maxTestDate;
        }

        /// <summary>
        /// This list usually begins with the placeholder from DefaultValues. The one exception is
        /// add mode with a single option from the server: the list is then just that option, and it
        /// is preselected.
        /// </summary>
        private ObservableRangeCollection<AntiBodyTiterTestingPurposeModel> _testingPurposeItems;
        public ObservableRangeCollection<AntiBodyTiterTestingPurposeModel> TestingPurposeItems
        {
            get => _testingPurposeItems;
            set
            {
                _testingPurposeItems = value;
                NotifyPropertyChanged(nameof(TestingPurposeItems));
            }
        }

        /// <summary>
        /// The field is stored before CheckDataUpdate runs, so the check sees the new choice.
        /// SelectedResult and SelectedLab follow the same order.
        /// </summary>
        private AntiBodyTiterTestingPurposeModel _selectedTestingPurposeType;
        public AntiBodyTiterTestingPurposeModel SelectedTestingPurposeType
        {
            get => _selectedTestingPurposeType;
            set
            {
                _selectedTestingPurposeType = value;
                CheckDataUpdate();
                NotifyPropertyChanged(nameof(SelectedTestingPurposeType));
            }
        }

        private ObservableRangeCollection<AntibodyTiterResultModel> _resultItems;
        public ObservableRangeCollection<AntibodyTiterResultModel> ResultItems
        {
            get => _resultItems;
            set
            {
                _resultItems = value;
                NotifyPropertyChanged(nameof(ResultItems));
            }
        }

        private AntibodyTiterResultModel _selectedResult;
        public AntibodyTiterResultModel SelectedResult
        {
            get => _selectedResult;
            set
            {
                _selectedResult = value;
                CheckDataUpdate();
                NotifyPropertyChanged(nameof(SelectedResult));
            }
        }

        /// <summary>
        /// Unlike the other two lookups, labs get no placeholder entry. The list holds only what
        /// the server returned.
        /// </summary>
        private ObservableRangeCollection<VendorModel> _labItems;
        public ObservableRangeCollection<VendorModel> LabItems
        {
            get => _labItems;
            set
            {
                _labItems = value;
                NotifyPropertyChanged(nameof(LabItems));
            }
        }

        /// <summary>
        /// In add mode this can stay null when no lab is named Self-Reported, and CheckFieldsNull
        /// then asks for a lab.
        /// </summary>
        private VendorModel _selectedLab;
        public VendorModel SelectedLab
        {
            get => _selectedLab;
            set
            {
                _selectedLab = value;
                CheckDataUpdate();
                NotifyPropertyChanged(nameof(SelectedLab));
            }
        }

        /// <summary>
        /// The indicator label is shown only while a stored document is downloaded and opened. It
        /// reads Downloading, then Opening, and the finally block of ExecuteOnViewSelectedCommand
        /// hides it.
        /// </summary>
        private bool _isIndicatorLabelVisible;
        public bool IsIndicatorLabelVisible
        {
            get => _isIndicatorLabelVisible;
            set
            {
                _isIndicatorLabelVisible = value;
                NotifyPropertyChanged(nameof(IsIndicatorLabelVisible));
            }
        }

        private string _indicatorLabel;
        public string IndicatorLabel
        {
            get => _indicatorLabel;
            set
            {
                _indicatorLabel = value;
                NotifyPropertyChanged(nameof(IndicatorLabel));
            }
        }

        /// <summary>
        /// This flag and the two below are set true only when the server returned at least one
        /// item. When one is false, CheckFieldsNull skips the matching required check, so an empty
        /// lookup never blocks submit.
        /// </summary>
        private bool _isResultsAvailable;
        public bool IsResultsAvailable
        {
            get => _isResultsAvailable;
            set
            {
                _isResultsAvailable = value;
                NotifyPropertyChanged(nameof(IsResultsAvailable));
            }
        }

        private bool _isLabListsAvailable;
        public bool IsLabListsAvailable
        {
            get => _isLabListsAvailable;
            set
            {
                _isLabListsAvailable = value;
                NotifyPropertyChanged(nameof(IsLabListsAvailable));
            }
        }

        private bool _isTestTypesAvailable;
        public bool IsTestTypesAvailable
        {
            get => _isTestTypesAvailable;
            set
            {
                _isTestTypesAvailable = value;
                NotifyPropertyChanged(nameof(IsTestTypesAvailable));
            }
        }

        /// <summary>
        /// The picker commands receive the picker control itself as their parameter and only focus
        /// it.
        /// </summary>
        public ICommand TestTypePickerCommand { get; private set; }
        public ICommand TestDatePickerCommand { get; private set; }
        public ICommand ResultPickerCommand { get; private set; }
        public ICommand LabPickerCommand { get; private set; }

        /// <summary>
        /// UploadCommand opens the source chooser. DeleteDocumentCommand and ItemSelectedCommand
        /// receive the tapped MHDocumentModel row.
        /// </summary>
        public ICommand UploadCommand { get; private set; }
        public ICommand OnCancelCommand { get; private set; }
        public ICommand SubmitCommand { get; private set; }
        public ICommand DeleteDocumentCommand { get; private set; }



        /// <summary>
        /// OnMenuSelected is the back/menu action that may warn about unsaved edits.
        /// ItemSelectedCommand opens a document.
        /// </summary>
        public ICommand OnMenuSelected { get; private set; }
        public ICommand ItemSelectedCommand { get; private set; }

        /// <summary>
        /// Set while a dialog from AlertOnMainThread is pending or showing. Any other alert
        /// requested in that time is dropped, not queued.
        /// </summary>
        private bool _alertVisible;
        /// <summary>
        /// Ids of loaders that failed and can be retried: 1 is test types, 2 is result types, 3 is
        /// labs and 4 is documents. Each id is added at most once. The retry path removes an id
        /// before it reruns that loader.
        /// </summary>
        private List<int> _failedFunctionsList;
        /// <summary>
        /// The saved record being edited, or null in add mode. Edit-mode paths read it without a
        /// null check because IsAddEnabled false implies it was given.
        /// </summary>
        private MedicalHistoryDetailModel _medicalHistoryDetail;
        /// <summary>
        /// Filled only in edit mode and null until the first pick. It holds just the documents
        /// picked during this edit, so EditMedicalHistoryDetails uploads only those, while add mode
        /// sends the whole AttachedDocumentsList.
        /// </summary>
        public List<MHDocumentModel> NewDocumentsOnEdit;

        public AddAntibodyTiterViewModel(MedicalHistoryDetailModel medicalHistoryDetails)
        {
            // The record is stored before any setter runs. The setters called later in the
            // constructor therefore already see edit mode when CheckDataUpdate runs.
            _medicalHistoryDetail = medicalHistoryDetails;
            IsIndicatorLabelVisible = false;
            IsPageBusy = true;
            IsDOBAvailable = false;
            AttachedDocumentListVisibie = false;
            TestTypePickerCommand = new Command(ExecuteTestTypePickerCommand);
            TestDatePickerCommand = new Command(ExecuteTestDatePickerCommand);
            ResultPickerCommand = new Command(ExecuteResultPickerCommand);
            LabPickerCommand = new Command(ExecuteLabPickerCommand);
            UploadCommand = new Command(ExecuteUploadCommand);
            OnCancelCommand = new Command(ExecuteOnCancelCommand);
            SubmitCommand = new Command(ExecuteSubmitCommand);
            OnMenuSelected = new Command(ExecuteOnMenuSelected);
            ItemSelectedCommand = new Command<MHDocumentModel>((MHDocumentModel item) => ExecuteOnViewSelectedCommand(item));
            DeleteDocumentCommand = new Command<MHDocumentModel>((MHDocumentModel item) => ExecuteOnDeleteDocumentCommand(item));
            // This assignment already runs CheckDataUpdate. In edit mode SubmittBtnTitle is still
            // null at this point, so the date comparison cannot enable Update yet.
            DatePickedTestDate = DateTime.Now;
            MaxTestDate = DateTime.Now;
            // The string is parsed with the device culture. Both of its first two parts are 01, so
            // it gives the same day whether the culture puts the month or the day first.
            MinTestDate = DateTime.Parse("01/01/2020");
            FirstName = AdminSettings.User.FirstName;
            LastName = AdminSettings.User.LastName;
            // Overwrites the date text set two lines up, so add mode shows Select until the picker
            // is opened. Edit mode sets the date again below, which replaces Select with the saved
            // date.
            TestDatePickedLabel = AppResources.Select;
            // DateTime.MinValue marks an unset date of birth. Any other value is shown as
            // month/day/year.
            if (!AdminSettings.User.DOB.Equals(DateTime.MinValue))
            {
                IsDOBAvailable = true;
                DateOfBirth = AdminSettings.User.DOB.ToString("MM/dd/yyyy");
            }

            if (_medicalHistoryDetail != null)
            {
                IsAddEnabled = false;
                // Update starts disabled in edit mode. The saved test date is assigned before the
                // button title becomes Update, so this CheckDataUpdate pass cannot enable it
                // either. Only later changes by the user or by the loaders can.
                IsUpdateEnable = false;
                PageTitle = AppResources.Edit_Antibody_Titer_Test_Result;
                DatePickedTestDate = Convert.ToDateTime(_medicalHistoryDetail.TestDate);
                SubmittBtnTitle = AppResources.Update;
            }
            else
            {
                // Add mode always allows submit. Its readiness is decided by CheckFieldsNull when
                // the button is pressed, not by this flag.
                IsUpdateEnable = true;
                IsAddEnabled = true;
                PageTitle = AppResources.Add_Antibody_Titer_Test_Result;
                SubmittBtnTitle = AppResources.Add;
            }
            _failedFunctionsList = new List<int>();
            // The lookups start on a thread-pool task and the constructor does not wait for them.
            // Selections arrive as each loader finishes, and dialogs reach the UI thread through
            // AlertOnMainThread.
            System.Threading.Tasks.Task.Run(async () => await CallAntibodyTiterApis());
        }

        /// <summary>
        /// Runs the loaders strictly in sequence: test types, results, labs, then documents in edit
        /// mode only. Each loader checks connectivity again on its own. If this first check fails,
        /// no loader runs and the offline alert closes the page.
        /// </summary>
        private async System.Threading.Tasks.Task CallAntibodyTiterApis()
        {
            var _internetConnectionStatus = true;
            var _isServerReachable = await new APIConnector().IsServerReachable();
            if (_internetConnectionStatus && _isServerReachable && ConnectivityCheck.DoIHaveInternet())
            {
                await GetTestTypeAsync();
                await GetResultTypeAsync();
                await GetLabListAsync();
                if (!IsAddEnabled)
                {
                    await GetDocumentsList();
                }
            }
            else
            {
                AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, _isServerReachable);
            }
        }

        /// <summary>
        /// Recomputes IsUpdateEnable in edit mode only. It turns true as soon as the result,
        /// testing purpose, test date or lab differs from the saved record, or a document was added
        /// during this edit. Setters call it on every change, including the initial assignments
        /// made while the lookups load.
        /// </summary>
        private void CheckDataUpdate()
        {
            if (_medicalHistoryDetail != null)
            {
                // Cleared first so each pass starts from "no change". Only the first differing
                // field below sets it back to true and returns.
                IsUpdateEnable = false;
                // A saved id of 0 means the record had no result and is not compared. A null
                // selection, as while the lookups are still loading, is skipped too.
                if (_medicalHistoryDetail.ResultId != 0 &&
                    SelectedResult != null && !_medicalHistoryDetail.ResultId.Equals(SelectedResult.ResultId))
                {
                    // Requiring the Update title keeps the passes made inside the constructor,
                    // before the title is assigned, from enabling Update. Only this and the next
                    // three field checks have this guard.
                    if (SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                    {
                        IsUpdateEnable = true;
                        return;
                    }
                }

                if (_medicalHistoryDetail.TestTypeId != 0 &&
                    SelectedTestingPurposeType != null && !_medicalHistoryDetail.TestTypeId.Equals(SelectedTestingPurposeType.TestingPurposeID))
                {
                    if (SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                    {
                        IsUpdateEnable = true;
                        return;
                    }
                }

                // Only the calendar day is compared. A saved date at 09:00 and a picked date at
                // 15:30 on the same day count as equal, so the time that DateTime.Now carries
                // never counts as a change.
                if (!_medicalHistoryDetail.TestDate.Date.Equals(DatePickedTestDate.Date))
                {
                    if (SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                    {
                        IsUpdateEnable = true;
                        return;
                    }
                }

                // The saved lab id is compared with VendorID. A saved id of 0 or a null selection
                // skips the check, as for the result above.
                if (_medicalHistoryDetail.LabId != 0 &&
                    SelectedLab != null && _medicalHistoryDetail.LabId != SelectedLab.VendorID)
                {
                    if (SubmittBtnTitle != null && SubmittBtnTitle.Equals(AppResources.Update))
                    {
                        IsUpdateEnable = true;
                        return;
                    }
                }

                // New documents enable Update even without the title check.
                // ExecuteOnDeleteDocumentCommand reruns this method, so removing the last new pick
                // disables Update when nothing else differs.
                if (NewDocumentsOnEdit != null && NewDocumentsOnEdit.Count > 0)
                {
                    IsUpdateEnable = true;
                    return;
                }
            }


        }

        /// <summary>
        /// Fills TestingPurposeItems and chooses the initial selection. In edit mode it falls back
        /// to the saved record's values when no entry matches. A null response or an exception
        /// queues retry id 1.
        /// </summary>
        private async System.Threading.Tasks.Task GetTestTypeAsync()
        {
            var _internetConnectionStatus = true;
            try
            {
                IsPageBusy = true;
                var _isServerReachable = await new APIConnector().IsServerReachable();
                if (_internetConnectionStatus && _isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await new APIConnector().GetAntiBodyTestingPurposeAync();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsTestTypesAvailable = true;
                            // A single option in add mode is selected outright, with no
                            // placeholder, so the user never has to pick it. Edit mode always goes
                            // to the else branch so the saved id can be looked up.
                            if (response.Count == 1 && IsAddEnabled)
                            {
                                TestingPurposeItems = new ObservableRangeCollection<AntiBodyTiterTestingPurposeModel>(response);
                                SelectedTestingPurposeType = TestingPurposeItems[0];
                            }
                            else
                            {
                                var defaultVal = AntiBodyTiterTestingPurposeModel.DefaultValues();
                                // The DefaultValues entry goes in at index 0, ahead of the
                                // server's options, so index 0 below refers to it.
                                response.Insert(0, defaultVal);
                                TestingPurposeItems = new ObservableRangeCollection<AntiBodyTiterTestingPurposeModel>(response);
                                // FirstOrDefault gives null when the saved id is not in the list.
                                // The fallback after this block then fills the selection.
                                if (!IsAddEnabled && _medicalHistoryDetail != null && _medicalHistoryDetail.TestTypeId > 0)
                                {
                                    SelectedTestingPurposeType = TestingPurposeItems
                                        .Where(x => x.TestingPurposeID == _medicalHistoryDetail.TestTypeId)
                                        .FirstOrDefault();
                                }
                                else
                                {
                                    // In add mode with several options, this selects the
                                    // placeholder and leaves the real choice to the user.
                                    SelectedTestingPurposeType = TestingPurposeItems[0];
                                }
                            }
                        }
                        else
                        {
                            IsTestTypesAvailable = false;
                        }

                        if (!IsAddEnabled)
                        {
                            if (SelectedTestingPurposeType == null || string.IsNullOrEmpty(SelectedTestingPurposeType.TestingPurposeID.ToString()))
                            {
                                if (_medicalHistoryDetail != null && _medicalHistoryDetail.TestTypeId > 0)
                                {
                                    SelectedTestingPurposeType = new AntiBodyTiterTestingPurposeModel
                                    {
                                        TestingPurposeID = _medicalHistoryDetail.TestTypeId,
                                        TestingPurposeTitle = _medicalHistoryDetail.TestType,
                                    };
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null response counts as a fetch failure. Id 1 is queued and a retry
                        // dialog is shown; choosing cancel there closes the page.
                        if (!_failedFunctionsList.Contains(1))
                            _failedFunctionsList.Add(1);
                        AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Test_Types_Please_try_again, true);
                    }
                }
                else
                {
                    // When offline, no retry id is queued. The connectivity alert is shown and the
                    // page closes.
                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, _isServerReachable);
                }
            }
            catch (Exception e)
            {
                // An exception is reported to App Center and then handled like a null response: id
                // 1 is queued and a retry is offered.
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - GetTestTypeAsync - Exception : " + e.ToString());
                if (!_failedFunctionsList.Contains(1))
                    _failedFunctionsList.Add(1);
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Test_Types_Please_try_again, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Loads ResultItems with the same rules as the test types. Add mode with a single option
        /// selects it without a placeholder; otherwise the placeholder comes first, edit mode
        /// matches the saved ResultId and falls back to the record's values, and failures queue id
        /// 2.
        /// </summary>
        private async System.Threading.Tasks.Task GetResultTypeAsync()
        {
            var _internetConnectionStatus = true;
            try
            {
                IsPageBusy = true;
                var _isServerReachable = await new APIConnector().IsServerReachable();
                if (_internetConnectionStatus && _isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await new APIConnector().GetAntibodyTiterResultTypesAsync();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsResultsAvailable = true;
                            // A single result type in add mode is selected outright. Every other
                            // case gets the DefaultValues placeholder at index 0.
                            if (response.Count == 1 && IsAddEnabled)
                            {
                                ResultItems = new ObservableRangeCollection<AntibodyTiterResultModel>(response);
                                SelectedResult = ResultItems[0];
                            }
                            else
                            {
                                var defaultVal = AntibodyTiterResultModel.DefaultValues();
                                response.Insert(0, defaultVal);
                                ResultItems = new ObservableRangeCollection<AntibodyTiterResultModel>(response);
                                if (!IsAddEnabled && _medicalHistoryDetail != null && _medicalHistoryDetail.ResultId > 0)
                                {

                                    // FirstOrDefault gives null when the saved ResultId is
                                    // missing, which triggers the fallback below.
                                    SelectedResult = ResultItems
                                        .Where(x => x.ResultId == _medicalHistoryDetail.ResultId)
                                        .FirstOrDefault();
                                }
                                else
                                {
                                    SelectedResult = ResultItems[0];
                                }
                            }
                        }
                        else
                        {
                            IsResultsAvailable = false;
                        }

                        if (!IsAddEnabled)
                        {
                            // The fallback selection uses the saved ResultId and the result name
                            // stored on the record, and is not added to ResultItems.
                            if (SelectedResult == null || string.IsNullOrEmpty(SelectedResult.ResultId.ToString()))
                            {
                                if (_medicalHistoryDetail != null && _medicalHistoryDetail.ResultId > 0)
                                {
                                    SelectedResult = new AntibodyTiterResultModel()
                                    {
                                        ResultId = _medicalHistoryDetail.ResultId,
                                        ResultName = _medicalHistoryDetail.Result,
                                    };
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null response queues id 2 and offers a retry. Cancel on that dialog
                        // closes the page.
                        if (!_failedFunctionsList.Contains(2))
                            _failedFunctionsList.Add(2);
                        AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Results_Please_try_again, true);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, _isServerReachable);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - GetResultTypeAsync - Exception : " + e.ToString());
                if (!_failedFunctionsList.Contains(2))
                    _failedFunctionsList.Add(2);
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Results_Please_try_again, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Loads LabItems and picks the initial lab. It differs from the other lookups in two ways:
        /// no placeholder is inserted, and add mode chooses a lab by name. Failures queue id 3.
        /// </summary>
        private async System.Threading.Tasks.Task GetLabListAsync()
        {
            var _internetConnectionStatus = true;
            try
            {
                IsPageBusy = true;
                var _isServerReachable = await new APIConnector().IsServerReachable();
                if (_internetConnectionStatus && _isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await new APIConnector().GetLabListAync();
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            IsLabListsAvailable = true;
                            LabItems = new ObservableRangeCollection<VendorModel>(response);
                            if (IsAddEnabled)
                            {
                                // Add mode preselects the lab whose name is Self-Reported,
                                // ignoring case. If none has that name, SelectedLab stays null and
                                // CheckFieldsNull will ask the user for a lab.
                                SelectedLab = LabItems
                                    .Where(x => x.VendorName.Equals("Self-Reported",
                                        StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                            }
                            else if (_medicalHistoryDetail != null && _medicalHistoryDetail.LabId > 0)
                            {
                                // Edit mode with a saved lab id selects the matching vendor. No
                                // match gives null, which the fallback below covers.
                                SelectedLab = LabItems
                                    .Where(x => x.VendorID == _medicalHistoryDetail.LabId).FirstOrDefault();
                            }
                            else
                            {
                                // Reached only in edit mode when the record has no lab id. The
                                // first real lab in the list is then selected.
                                SelectedLab = LabItems[0];
                            }
                        }
                        else
                        {
                            IsLabListsAvailable = false;
                        }

                        if (!IsAddEnabled)
                        {
                            // The fallback uses the saved LabId and LabName from the record, so a
                            // lab that has dropped out of the list can still be resubmitted
                            // unchanged.
                            if (SelectedLab == null || string.IsNullOrEmpty(SelectedLab.VendorID.ToString()))
                            {
                                if (_medicalHistoryDetail != null && _medicalHistoryDetail.LabId > 0)
                                {
                                    SelectedLab = new VendorModel
                                    {
                                        VendorID = _medicalHistoryDetail.LabId,
                                        VendorName = _medicalHistoryDetail.LabName,
                                    };
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null lab response queues id 3 and offers a retry.
                        if (!_failedFunctionsList.Contains(3))
                            _failedFunctionsList.Add(3);
                        AlertOnMainThread(AppResources.Alert,
                            AppResources.Unable_to_fetch_the_list_of_labs_Please_try_again, true);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, _isServerReachable);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - GetLabListAsync - Exception : " + e.ToString());
                if (!_failedFunctionsList.Contains(3))
                    _failedFunctionsList.Add(3);
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_the_list_of_labs_Please_try_again, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Runs only in edit mode. It fetches the documents stored with the record and shows them
        /// with their computed list height.
        /// </summary>
        private async System.Threading.Tasks.Task GetDocumentsList()
        {
            var _internetConnectionStatus = true;
            try
            {
                IsPageBusy = true;
                var _isServerReachable = await new APIConnector().IsServerReachable();
                if (_internetConnectionStatus && _isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // AntiBodyTiterResultId comes from the saved record, which exists because this
                    // loader runs only in edit mode. long.Parse throws on a non-numeric user id,
                    // and that lands in the catch below.
                    var param = new MedicalHistoryDocumentParams()
                    {
                        Type = MedicalHistoryType.antibodytitertest.ToString(),
                        AntiBodyTiterResultId = _medicalHistoryDetail.AntiBodyTiterResultId,
                        UserId = long.Parse(AdminSettings.User.UserId),
                    };
                    var response = await new APIConnector().GetMedicalHistoryDocumentsAsync(param);
                    // A null response leaves the list unchanged. Unlike the lookups, it neither
                    // queues a retry nor shows an alert.
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            AttachedDocumentListVisibie = true;
                            AttachedDocumentsList = new ObservableRangeCollection<MHDocumentModel>(response);
                            // The height is 100 per row, so two documents give 200.
                            AttachedDocumentsListHeight = response.Count * 100;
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
                    AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, _isServerReachable);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - GetDocumentsList - Exception : " + e.ToString());
                // Only an exception queues retry id 4 for the documents.
                if (!_failedFunctionsList.Contains(4))
                    _failedFunctionsList.Add(4);
                AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_fetch_Documents_Please_try_again, true);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Opens a tapped document in one of two ways. A document with a FileId is stored on the
        /// server, so it is downloaded, saved locally and shown. A document without one is a pick
        /// made on this page, and it is shown from its cached FilePath.
        /// </summary>
        private async void ExecuteOnViewSelectedCommand(MHDocumentModel mHDocumentItem)
        {
            var _internetConnectionStatus = true;
            try
            {
                IsPageBusy = true;
                if (mHDocumentItem.FileId != null)
                {
                    IsIndicatorLabelVisible = true;
                    IndicatorLabel = AppResources.Downloading;
                    var _isServerReachable = await new APIConnector().IsServerReachable();
                    if (_internetConnectionStatus && _isServerReachable && ConnectivityCheck.DoIHaveInternet())
                    {
                        byte[] data = await new MedicalHistoryHelper().DownloadMedicalHistoryDocument(mHDocumentItem);
                        // A null or empty download shows an Alert-titled message.
                        // AlertOnMainThread closes the page after an Alert-titled message, so a
                        // failed download also leaves the page.
                        if (data != null && data.Length > 0)
                        {
                            IndicatorLabel = AppResources.Opening;
                            // The bytes are written to a local path named after the document, and
                            // that path is then passed to the shared viewer.
                            string localFilePath = MedicalHistoryHelper.SaveBytesToPath(data, mHDocumentItem.FileName);
                            await ViewDocumentFromPathAsync(localFilePath, mHDocumentItem.FileName, mHDocumentItem.FileType);
                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Unable_to_download_file_Please_try_again, false);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Your_internet_connection_offline, false, _isServerReachable);
                    }
                }
                else
                {
                    await ViewDocumentFromPathAsync(mHDocumentItem.FilePath, mHDocumentItem.FileName, mHDocumentItem.FileType);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - ExecuteOnViewSelectedCommand - Exception : " + e.ToString());
                AlertOnMainThread(AppResources.Alert, AppResources.Error_occurred_while_downloading_the_file_Please_try_again, false);
            }
            finally
            {
                // Both the busy state and the indicator are cleared whatever happened, including
                // when the viewer was never reached.
                IsPageBusy = false;
                IsIndicatorLabelVisible = false;
            }
        }

        /// <summary>
        /// Sends images to an in-app page and every other type to the platform view-or-share
        /// helper. An empty path or a false status from the helper shows the open-failed alert,
        /// which also closes the page.
        /// </summary>
        private async System.Threading.Tasks.Task ViewDocumentFromPathAsync(string filePath, string fileName, string fileType)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                // The first segment of the MIME type picks the viewer. "image/png" splits into
                // "image" and "png" and opens in ImageViewPage, while "application/pdf" goes to
                // ViewOrShareDocument.
                var mimeTypeParts = fileType.Split('/');
                if (mimeTypeParts[0].Equals("image", StringComparison.InvariantCultureIgnoreCase))
                {
                    await PushPageAsync(new ImageViewPage(filePath));
                }
                else
                {
                    var status = await MedicalHistoryHelper.ViewOrShareDocument(filePath, fileName);
                    if (!status)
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

        /// <summary>
        /// The back/menu action. It warns only when an edit has pending changes, and otherwise
        /// leaves at once.
        /// </summary>
        public async void ExecuteOnMenuSelected()
        {
            // Add mode keeps IsUpdateEnable true, but the IsAddEnabled test excludes it, so
            // leaving an add page never prompts.
            if (IsUpdateEnable && !IsAddEnabled)
            {
                // The dialog is dispatched to the UI thread and the method returns straight away.
                // The page is popped later, from inside the dialog callback.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // On iOS, Ignore is the accept button, so a true result means leave. On other
                    // platforms the buttons are swapped and a false result (Ignore) means leave.
                    // On both, only Ignore pops the page.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                            AppResources.Changes_made_will_be_ignored_if_you_exist_this_page_without_submitting,
                            AppResources.Ignore, AppResources.cancel))

                        {
                            await PopToPreviousPageAsync();
                        }
                    }
                    else
                    {
                        if (!await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                            AppResources.Changes_made_will_be_ignored_if_you_exist_this_page_without_submitting,
                            AppResources.cancel, AppResources.Ignore))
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
        /// Focusing the control passed as the command parameter opens its native picker. Any other
        /// kind of parameter is ignored.
        /// </summary>
        private void ExecuteTestTypePickerCommand(object obj)
        {
            var picker = obj as Picker;
            if (picker != null)
            {
                picker.Focus();
            }
        }

        /// <summary>
        /// Opening the date picker also writes the current DatePickedTestDate into the label. The
        /// label then leaves Select, and CheckFieldsNull accepts the date even if the picker is
        /// closed without a change.
        /// </summary>
        private void ExecuteTestDatePickerCommand(object obj)
        {
            var picker = obj as DatePicker;
            if (picker != null)
            {
                picker.Focus();
                TestDatePickedLabel =
                    UtilityHelper.DateTimeToStringFormatConvert(DatePickedTestDate);
            }
        }

        private void ExecuteResultPickerCommand(object obj)
        {
            var picker = obj as Picker;
            if (picker != null)
            {
                picker.Focus();
            }
        }

        private void ExecuteLabPickerCommand(object obj)
        {
            var picker = obj as Picker;
            if (picker != null)
            {
                picker.Focus();
            }
        }

        /// <summary>
        /// DisplayActionSheet returns the text of the tapped button, which is matched against the
        /// same resource strings. Cancel or a dismissal matches no branch, so nothing happens.
        /// </summary>
        private async void ExecuteUploadCommand(object obj)
        {
            var action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(null,
                                   AppResources.cancel, null, new string[] { AppResources.Photos, AppResources.Camera, AppResources.Documents });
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
        /// Checks camera permission and then storage permission before the camera opens. When
        /// either is refused, a dialog offers to send the user to settings or to ask again. Errors
        /// are reported and swallowed.
        /// </summary>
        private async System.Threading.Tasks.Task CheckCameraPermissionAsync()
        {
            try
            {

                PermissionStatus camerastatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
                // The checked status is overwritten by RequestAsync. That call shows a prompt only
                // when the platform still allows one; otherwise it returns the current status.
                camerastatus = await Permissions.RequestAsync<Permissions.Camera>();
                // Unknown is accepted along with Granted, here and in the storage check, so only a
                // definite refusal stops the capture.
                if (camerastatus == PermissionStatus.Granted ||
                    camerastatus == PermissionStatus.Unknown)
                {


                    // Capture goes ahead only when storage access also passes, so a refused
                    // storage permission blocks the camera even if the camera itself was allowed.
                    if (await IsStoragePermissionGranted())
                    {
                        System.Console.WriteLine("CheckCameraPermissionAsync - User Approved");
                        ProcessOnCameraClick();
                    }
                    else
                    {
                        // DisplayAlert returns true for its accept button, which here is Cancel. A
                        // false result means Allow Permission was tapped, and the branches below
                        // then open settings or ask again.
                        if (!await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Warning,
                                AppResources.Storage_Permission_Required, AppResources.cancel,
                                AppResources.Allow_Permission))
                        {

                            // iOS calls the INotificationStatusCheck service's
                            // OpenNetworkSettings. Other platforms with a major OS version of 11
                            // or above open the app settings through IAppSettingsHelper. Below
                            // that, the storage read permission is requested again.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                DependencyService.Get<INotificationStatusCheck>()
                                    .OpenNetworkSettings();
                            }
                            else if (DeviceInfo.Version.Major >= 11)
                            {
                                DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                            }
                            else if (Device.RuntimePlatform == Device.Android &&
                                     DeviceInfo.Version.Major >= 13)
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
                else
                {
                    // This is the camera-refused path and uses the same button layout: Allow
                    // Permission gives false, and the same settings or request branches follow.
                    if (!await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Camera_Permission_Required,
                            AppResources.cancel, AppResources.Allow_Permission))
                    {

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                        }
                        else if (DeviceInfo.Version.Major >= 11)
                        {
                            DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                        }
                        else if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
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
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - CheckCameraPermissionAsync - Exception : " + e.ToString());
            }
        }
        /// <summary>
        /// Android 13 and later check the Media permission; every other platform and version checks
        /// StorageRead. Granted or Unknown passes at once. A denial on iOS returns false without
        /// prompting, since iOS does not prompt again. Otherwise the permission is requested and
        /// the answer decides. For example, Android 12 with a denied status requests StorageRead
        /// and returns true only if the user grants it.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> IsStoragePermissionGranted()
        {
            PermissionStatus storagestatus = PermissionStatus.Denied;
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
            {
                storagestatus = await Permissions.CheckStatusAsync<Permissions.Media>();

            }
            else
            {
                storagestatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            }
            if (storagestatus == PermissionStatus.Granted || storagestatus == PermissionStatus.Unknown)
            {
                return true;
            }
            if (storagestatus == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                return false;

            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
            {
                storagestatus = await Permissions.RequestAsync<Permissions.Media>();

            }
            else
            {
                storagestatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            if (storagestatus == PermissionStatus.Granted ||
                storagestatus == PermissionStatus.Unknown)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Gallery and document picks need only storage access. After a refusal they offer the same
        /// settings or request branches as the camera path.
        /// </summary>
        private async System.Threading.Tasks.Task CheckGalleryPermissionAsync()
        {
            try
            {


                if (await IsStoragePermissionGranted())
                {
                    System.Console.WriteLine("CheckGalleryStoragePermission - User Approved");

                    ProcessOnPhotosClick();
                }
                else
                {
                    // Accept is Cancel here too, so a false result (Allow Permission) leads to the
                    // settings or request branches.
                    if (!await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Warning,
                            AppResources.Storage_Permission_Required, AppResources.cancel,
                            AppResources.Allow_Permission))
                    {

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                        }
                        else if (DeviceInfo.Version.Major >= 11)
                        {
                            DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                        }
                        else if (Device.RuntimePlatform == Device.Android &&
                                 DeviceInfo.Version.Major >= 13)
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
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - CheckGalleryPermissionAsync - Exception : " + e.ToString());
            }
        }

        /// <summary>
        /// Same flow as the gallery check, except that it ends in the document picker.
        /// </summary>
        private async System.Threading.Tasks.Task CheckDocumentPermissionAsync()
        {
            try
            {

                if (await IsStoragePermissionGranted())
                {
                    System.Console.WriteLine("CheckDocumentPermissionAsync - User Approved");
                    ProcessOnDocumentsClick();
                }
                else
                {
                    // Tapping Allow Permission gives false and opens settings or asks again, as in
                    // the other permission checks.
                    if (!await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Warning,
                            AppResources.Storage_Permission_Required, AppResources.cancel,
                            AppResources.Allow_Permission))
                    {

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            DependencyService.Get<INotificationStatusCheck>().OpenNetworkSettings();
                        }
                        else if (DeviceInfo.Version.Major >= 11)
                        {
                            DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
                        }
                        else if (Device.RuntimePlatform == Device.Android &&
                                 DeviceInfo.Version.Major >= 13)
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
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - CheckDocumentPermissionAsync - Exception : " + e.ToString());
            }
        }

        /// <summary>
        /// Runs the document picker and hands the result to DisplayFileResultAsync. A null result
        /// there shows the failed-to-attach error.
        /// </summary>
        private async void ProcessOnDocumentsClick()
        {
            try
            {
                IsPageBusy = true;
                ((App)Xamarin.Forms.Application.Current).IsDefaultBackgroundCall = false;
                var fileResult = await DocumentPicker.PickDocument();

                DisplayFileResultAsync(fileResult);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("CapturePhotoAsync THREW: " + ex.Message);
            }
            finally
            {
                IsPageBusy = false;
            }
        }
        /// <summary>
        /// Takes a photo and attaches it like any other pick. A cancelled capture gives a null
        /// result, which DisplayFileResultAsync turns into the failed-to-attach error.
        /// </summary>
        private async void ProcessOnCameraClick()
        {
            try
            {
                IsPageBusy = true;
                ((App)Xamarin.Forms.Application.Current).IsDefaultBackgroundCall = false;
                // CapturePhotoAsync is started through InvokeOnMainThreadAsync, so the camera UI
                // is presented from the UI thread even when this runs elsewhere.
                var fileResult = await Device.InvokeOnMainThreadAsync(async () =>
                {
                    return await MediaPicker.CapturePhotoAsync();
                });
                DisplayFileResultAsync(fileResult);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - ProcessOnCameraClick - Exception : " + e.ToString());
            }
            finally
            {
                IsPageBusy = false;
            }
        }
        /// <summary>
        /// Picks an image from the gallery and attaches it through the same DisplayFileResultAsync
        /// path as the camera and document picks.
        /// </summary>
        private async void ProcessOnPhotosClick()
        {
            try
            {
                IsPageBusy = true;
                ((App)Xamarin.Forms.Application.Current).IsDefaultBackgroundCall = false;
                var fileResult = await DocumentPicker.PickGalleryImage();

                DisplayFileResultAsync(fileResult);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - ProcessOnPhotosClick - Exception : " + e.ToString());
            }
            finally
            { IsPageBusy = false; }
        }

        /// <summary>
        /// Deletes a row after confirmation. Edit mode removes stored files on the server first,
        /// while a pick made on this page is just dropped from the lists.
        /// </summary>
        private async void ExecuteOnDeleteDocumentCommand(MHDocumentModel mHDocumentItem)
        {
            System.Console.WriteLine("ExecuteOnDeleteDocumentCommand file count - " + AttachedDocumentsList.Count.ToString());
            if (AttachedDocumentsList != null)
            {
                var confirmDelete = false;
                // A stored file in edit mode gets the permanent-deletion warning. Picks made on
                // this page, and any document in add mode, get the plain prompt.
                if (!IsAddEnabled && mHDocumentItem.FileId > 0)
                {
                    confirmDelete = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                        AppResources.Are_you_sure_you_want_to_permanently_delete_the_file,
                        AppResources.Delete, AppResources.cancel);
                }
                else
                {
                    confirmDelete = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                        AppResources.Are_you_sure_you_want_to_delete_the_file,
                        AppResources.Delete, AppResources.cancel);
                }
                if (confirmDelete)
                {
                    var status = false;
                    // Only edit mode calls the server, and only for a stored FileId. In add mode
                    // status stays false, so a row is removed only when its FileId is null, which
                    // holds for every pick made on this page.
                    if (!IsAddEnabled)
                    {
                        if (mHDocumentItem.FileId != null && mHDocumentItem.FileId > 0)
                        {
                            var documentParams = new DeleteMedicalHistoryDetailParams()
                            {
                                FileId = mHDocumentItem.FileId,
                                Type = MedicalHistoryType.document.ToString(),
                                ModifiedBy = long.Parse(AdminSettings.User.UserId),
                            };
                            status = await new MedicalHistoryHelper().DeleteDocumentAsync(documentParams);
                        }
                    }
                    // A row is removed after a successful server delete, or when it is a local
                    // pick. If the server delete fails, the row stays in the list.
                    if (status || mHDocumentItem.FileId == null)
                    {
                        if (NewDocumentsOnEdit != null && NewDocumentsOnEdit.Count > 0)
                        {
                            // Keeps NewDocumentsOnEdit in step with the visible list, so
                            // EditMedicalHistoryDetails will not upload a pick that was removed.
                            NewDocumentsOnEdit.Remove(mHDocumentItem);
                        }
                        AttachedDocumentsList.Remove(mHDocumentItem);
                        if (AttachedDocumentsList != null && AttachedDocumentsList.Count > 0)
                        {
                            // Two rows left give a height of 200. With no rows left, the list is
                            // hidden.
                            AttachedDocumentsListHeight = (AttachedDocumentsList.Count) * 100;
                        }
                        else
                        {
                            AttachedDocumentsListHeight = 0;
                            AttachedDocumentListVisibie = false;
                        }
                        // Rechecks for changes. In edit mode, removing the last new pick can turn
                        // Update off again.
                        CheckDataUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Turns a picker result into a local document row, adds it to the attached list and, in
        /// edit mode, records it as a new document for the edit request. A null result shows an
        /// Error-titled alert, so the page stays open.
        /// </summary>
        private async System.Threading.Tasks.Task DisplayFileResultAsync(FileResult fileResult)
        {
            if (fileResult != null)
            {
                // FileId is left unset and IsUploaded is false. The view and delete paths treat a
                // null FileId as a pick that exists only on the device.
                var mhDocument = new MHDocumentModel()
                {
                    FileName = fileResult.FileName,
                    FilePath = fileResult.FullPath,
                    FileType = fileResult.ContentType,
                    IsUploaded = false,
                };
                // The pick is copied into the cache directory under its own file name, so a later
                // pick with the same name replaces the earlier copy. File.Create truncates any
                // existing file, so no bytes from the old one remain.
                var newFile = System.IO.Path.Combine(FileSystem.CacheDirectory, fileResult.FileName);
                using (var stream = await fileResult.OpenReadAsync())
                using (var newStream = System.IO.File.Create(newFile))
                    await stream.CopyToAsync(newStream);
                // If the cache copy cannot be found, the row keeps the picker's FullPath.
                if (System.IO.File.Exists(newFile))
                {
                    mhDocument.FilePath = newFile;
                }
                // A fresh list is built and wrapped in a new collection, so the view receives a
                // replaced AttachedDocumentsList. With two rows attached and one added, the height
                // becomes 300.
                var attachedMHDocumentTemp = AttachedDocumentsList == null ? new List<MHDocumentModel>() : AttachedDocumentsList.ToList();
                attachedMHDocumentTemp.Add(mhDocument);
                if (attachedMHDocumentTemp.Count > 0)
                {
                    AttachedDocumentListVisibie = true;
                    AttachedDocumentsList = new ObservableRangeCollection<MHDocumentModel>(attachedMHDocumentTemp);

                    AttachedDocumentsListHeight = (attachedMHDocumentTemp.Count) * 100;
                    // Edit mode records the pick in NewDocumentsOnEdit, creating that list on the
                    // first pick. CheckDataUpdate then turns Update on because the list is no
                    // longer empty.
                    if (!IsAddEnabled)
                    {
                        if(NewDocumentsOnEdit == null)
                            NewDocumentsOnEdit = new List<MHDocumentModel>();
                        NewDocumentsOnEdit.Add(mhDocument);
                        CheckDataUpdate();
                    }
                    // Scrolls the page so the grown list comes into view.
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
        /// Scrolls only when an AddAntibodyTiterPage is on top of the app's navigation stack;
        /// otherwise it does nothing. Errors are reported and swallowed.
        /// </summary>
        private void MakeListViewVisible()
        {
            try
            {
                var navPage = ((App)Xamarin.Forms.Application.Current).AppNavPage;
                if (navPage != null)
                {
                    if (navPage.Navigation.NavigationStack.LastOrDefault() is AddAntibodyTiterPage currentPage)
                    {
                        currentPage.AnimateScrollView();
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - MakeListViewVisible - Exception : " + e.ToString());
            }
        }

        /// <summary>
        /// Leaves straight away, without the unsaved-changes prompt that OnMenuSelected shows.
        /// </summary>
        private async void ExecuteOnCancelCommand(object obj)
        {
            await PopToPreviousPageAsync();
        }

        /// <summary>
        /// Validates the form, builds the request from the current selections and sends it as an
        /// add or an edit. The busy flag is cleared here only on a validation failure; the add and
        /// edit methods clear it in their finally blocks.
        /// </summary>
        private async void ExecuteSubmitCommand(object obj)
        {
            IsPageBusy = true;
            if (CheckFieldsNull())
            {
                // TestDate is sent as MM/dd/yyyy with the invariant culture, so month and day keep
                // that order on any device. The ?. operators send null ids and names when the
                // matching lookup came back empty and was skipped by validation.
                var addMedicalHistoryParams = new AddEditMedicalHistoryModel()
                {
                    UserId = long.Parse(AdminSettings.User.UserId),
                    TestDate = DatePickedTestDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                    ResultId = SelectedResult?.ResultId,
                    Result = SelectedResult?.ResultName,
                    LabId = SelectedLab?.VendorID,
                    LabName = SelectedLab?.VendorName,
                    Type = MedicalHistoryType.antibodytitertest.ToString(),
                    TestTypeId = SelectedTestingPurposeType?.TestingPurposeID,
                };
                // Add mode marks the current user as creator and sends every attached document.
                if (IsAddEnabled)
                {
                    addMedicalHistoryParams.CreatedBy = long.Parse(AdminSettings.User.UserId);
                    await AddMedicalHistoryDetails(addMedicalHistoryParams);
                }
                else
                {
                    // Edit mode keeps the record's original creator and marks the current user as
                    // modifier. AntiBodyTiterResultId identifies which stored result is changed.
                    addMedicalHistoryParams.CreatedBy = _medicalHistoryDetail.CreatedBy;
                    addMedicalHistoryParams.ModifiedBy = long.Parse(AdminSettings.User.UserId);
                    addMedicalHistoryParams.AntiBodyTiterResultId = _medicalHistoryDetail.AntiBodyTiterResultId;
                    await EditMedicalHistoryDetails(addMedicalHistoryParams);
                }
            }
            else
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Checks run in form order and stop at the first problem, so only one error shows at a
        /// time. Each uses the Error title, which leaves the page open. A fallback selection built
        /// from the saved record passes, because its title comes from the record.
        /// </summary>
        private bool CheckFieldsNull()
        {
            if (IsTestTypesAvailable)
            {
                if (SelectedTestingPurposeType == null || SelectedTestingPurposeType.TestingPurposeTitle
                    .Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Test_Type_is_required, false);
                    return false;
                }
            }
            // The date is judged by its label. Select means no date was set and the picker was
            // never opened.
            if (string.IsNullOrEmpty(TestDatePickedLabel) || TestDatePickedLabel.Equals(AppResources.Select))
            {
                AlertOnMainThread(AppResources.Error, AppResources.Test_Date_is_required, false);
                return false;
            }
            if (IsResultsAvailable)
            {
                // The result check compares ResultName, while the lab check below compares
                // VendorName, each against the Select text.
                if (SelectedResult == null || SelectedResult.ResultName.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Result_is_required, false);
                    return false;
                }
            }
            if (IsLabListsAvailable)
            {
                if (SelectedLab == null || SelectedLab.VendorName.Equals(AppResources.Select))
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Lab_Name_is_required, false);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends a new record with all attached documents. On success it closes the page through an
        /// Alert-titled message; a failure shows an Error-titled message and keeps the form.
        /// </summary>
        private async System.Threading.Tasks.Task AddMedicalHistoryDetails(AddEditMedicalHistoryModel
            addMedicalHistoryParams)
        {
            var _internetConnectionStatus = true;
            try
            {
                var _isServerReachable = await new APIConnector().IsServerReachable();
                if (_internetConnectionStatus && _isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // documentData stays null when nothing is attached, so the API receives null
                    // rather than an empty list.
                    List<MHDocumentModel> documentData = null;
                    if (AttachedDocumentsList != null && AttachedDocumentsList.Count > 0)
                    {
                        documentData = AttachedDocumentsList.ToList();
                    }
                    var response = await new APIConnector().AddMedicalHistoryDetailsAync(documentData, addMedicalHistoryParams);
                    // baseModelStatus decides success. Any message other than "Success" is added
                    // under the success text. Both outcomes use the Alert title, so
                    // AlertOnMainThread closes the page after OK.
                    if (response.baseModelStatus)
                    {
                        if (response.responseMsg == "Success")
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Details_has_been_Added_successfully, false);
                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Details_has_been_Added_successfully + "\n" + response.responseMsg, false);
                        }
                    }
                    else
                    {
                        // A failed save uses the Error title, so the page stays open and the user
                        // can submit again.
                        AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Your_internet_connection_offline, false, _isServerReachable);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - AddMedicalHistoryDetails - Exception : " + e.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Sends the changed fields together with only the documents picked during this edit. The
        /// success and failure handling matches AddMedicalHistoryDetails.
        /// </summary>
        private async System.Threading.Tasks.Task EditMedicalHistoryDetails(AddEditMedicalHistoryModel
            addMedicalHistoryParams)
        {
            var _internetConnectionStatus = true;
            try
            {
                var _isServerReachable = await new APIConnector().IsServerReachable();
                if (_internetConnectionStatus && _isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // An empty list is turned into null, matching the add path, where null stands
                    // for no documents.
                    if(NewDocumentsOnEdit != null && NewDocumentsOnEdit.Count == 0)
                        NewDocumentsOnEdit = null;
                    var response = await new APIConnector().EditMedicalHistoryDetailsAync(NewDocumentsOnEdit, addMedicalHistoryParams);
                    if (response.baseModelStatus)
                    {
                        if (response.responseMsg == "Success")
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Details_updated_successfully, false);
                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Alert, AppResources.Details_updated_successfully + "\n" + response.responseMsg, false);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Your_internet_connection_offline, false, _isServerReachable);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - EditMedicalHistoryDetails - Exception : " + e.ToString());
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_save_details_Please_try_again, false);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// The one place that shows dialogs. It runs them on the UI thread and picks the follow-up
        /// from the arguments: a retry dialog reruns the queued loaders, the offline message and
        /// Alert-titled messages close the page, and any other title only shows the message.
        /// </summary>
        private void AlertOnMainThread(string title, string message, bool isRetry, bool isServerReachable = true)
        {
            try
            {
                // Only one dialog at a time. If the test type and lab fetches both fail, only the
                // first retry dialog appears, but both ids are queued and one Retry reruns both.
                if (!_alertVisible)
                {
                    // The flag is set before the dialog is dispatched, so a call that arrives
                    // before the dialog appears is already blocked.
                    _alertVisible = true;
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        if (isRetry)
                        {
                            var result = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message,
                            AppResources.Retry, AppResources.cancel);
                            // The flag is cleared before the loaders rerun, so a loader that fails
                            // again can show the next retry dialog.
                            _alertVisible = false;
                            if (result)
                            {
                                if (_failedFunctionsList != null && _failedFunctionsList.Count > 0)
                                {
                                    // Loops over a copy and removes each id before its loader
                                    // runs. A loader that fails again re-adds its own id. With ids
                                    // {1, 3}, the test types reload first and then the labs.
                                    var failedAPIs = _failedFunctionsList.ToList();
                                    foreach (var item in failedAPIs)
                                    {
                                        _failedFunctionsList.Remove(item);
                                        switch (item)
                                        {
                                            case 1:
                                                await GetTestTypeAsync();
                                                break;
                                            case 2:
                                                await GetResultTypeAsync();
                                                break;
                                            case 3:
                                                await GetLabListAsync();
                                                break;
                                            case 4:
                                                await GetDocumentsList();
                                                break;

                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Cancel on a retry dialog gives up on the page.
                                await PopToPreviousPageAsync();
                            }
                        }
                        else if (message.Equals(AppResources.Your_internet_connection_offline))
                        {
                            ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                            _alertVisible = false;
                            await PopToPreviousPageAsync();
                        }
                        else if (title.Equals(AppResources.Alert))
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, "OK");
                            _alertVisible = false;
                            await PopToPreviousPageAsync();
                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, "OK");
                            _alertVisible = false;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - AlertOnMainThread - Exception : " + e.ToString());
            }
        }

        /// <summary>
        /// Pops only when an AddAntibodyTiterPage is on top of the app's navigation stack. A second
        /// call, for example a back tap after a success alert, therefore cannot pop the page
        /// beneath it. Errors are reported and swallowed.
        /// </summary>
        private async System.Threading.Tasks.Task PopToPreviousPageAsync()
        {
            try
            {
                var navPage = ((App)Xamarin.Forms.Application.Current).AppNavPage;
                if (navPage != null)
                {
                    if (navPage.Navigation.NavigationStack.Count > 0)
                    {
                        if (navPage.Navigation.NavigationStack.LastOrDefault() is AddAntibodyTiterPage)
                        {
                            await navPage.Navigation.PopAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine("AddAntibodyTiterViewModel - PopToPreviousPageAsync - Exception : " + e.ToString());
            }
        }
    }
}
