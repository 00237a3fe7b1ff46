using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.MedicalHistory
{
    /// <summary>
    /// The documents of one medical history record: listed from the server, opened (downloaded,
    /// then shown in the app if an image, else handed to another app) and deleted.
    /// </summary>
    public class MedicalHistoryDocumentsViewModel : BaseViewModel
    {
        #region Private Variables

        private readonly long _itemId;
        private readonly MedicalHistoryType _medicalHistoryType;
        private bool _isPageBusy;
        private List<MHDocumentModel> _displayDocuments;
        private bool _documentsListViewVisible;
        private string _indicatorLabel;
        private bool _isIndicatorLabelVisible;

        #endregion

        #region Public Properties

        public bool IsPageBusy
        {
            get { return _isPageBusy; }
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        public List<MHDocumentModel> DisplayDocuments
        {
            get { return _displayDocuments; }
            set
            {
                _displayDocuments = value;
                NotifyPropertyChanged("DisplayDocuments");
            }
        }

        /// <summary>
        /// False shows the Nothing to show notice instead of the list.
        /// </summary>
        public bool DocumentsListViewVisible
        {
            get { return _documentsListViewVisible; }
            set
            {
                _documentsListViewVisible = value;
                NotifyPropertyChanged("DocumentsListViewVisible");
            }
        }

        public string IndicatorLabel
        {
            get { return _indicatorLabel; }
            set
            {
                _indicatorLabel = value;
                NotifyPropertyChanged("IndicatorLabel");
            }
        }

        public bool IsIndicatorLabelVisible
        {
            get { return _isIndicatorLabelVisible; }
            set
            {
                _isIndicatorLabelVisible = value;
                NotifyPropertyChanged("IsIndicatorLabelVisible");
            }
        }

        public ICommand ItemSelectedCommand { get; private set; }
        public ICommand DeleteDocumentCommand { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// itemId is the record's id of its type (vaccination, antibody titer or lab test).
        /// </summary>
        public MedicalHistoryDocumentsViewModel(long itemId, MedicalHistoryType medicalHistoryType)
        {
            _itemId = itemId;
            _medicalHistoryType = medicalHistoryType;
            ItemSelectedCommand = new Command<MHDocumentModel>((item) => ExecuteOnItemSelectedCommand(item));
            DeleteDocumentCommand = new Command<MHDocumentModel>((item) => ExecuteOnDeleteDocumentCommand(item));
            // The list starts visible so no notice flashes before the first load finishes.
            DocumentsListViewVisible = true;
            // The task is discarded because LoadDocumentsAsync handles its own errors and clears
            // the busy flag itself.
            _ = LoadDocumentsAsync();
        }

        #endregion

        #region Methods

        private async Task LoadDocumentsAsync()
        {
            try
            {
                IsPageBusy = true;
                var apiConnector = new APIConnector();
                bool isServerReachable = await apiConnector.IsServerReachable();
                if (isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var documentParams = new MedicalHistoryDocumentParams
                    {
                        Type = _medicalHistoryType.ToString(),
                        UserId = long.Parse(AdminSettings.User.UserId)
                    };
                    // The item id goes into the field matching the record type. Any type other
                    // than vaccination or antibody titer counts as a lab test result.
                    if (_medicalHistoryType == MedicalHistoryType.vaccination)
                    {
                        documentParams.EmployeeVaccinationId = _itemId;
                    }
                    else if (_medicalHistoryType == MedicalHistoryType.antibodytitertest)
                    {
                        documentParams.AntiBodyTiterResultId = _itemId;
                    }
                    else
                    {
                        documentParams.TestResultId = _itemId;
                    }

                    var documents = await apiConnector.GetMedicalHistoryDocumentsAsync(documentParams);
                    if (documents == null)
                    {
                        AlertOnMainThread(AppResources.Unable_to_fetch_Documents_Please_try_again);
                    }
                    // Null documents are still assigned, which clears the list after the failure
                    // alert.
                    DisplayDocuments = documents;
                    // Both null and empty lists show the Nothing to show notice.
                    DocumentsListViewVisible = documents != null && documents.Count > 0;
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MedicalHistoryDocumentsViewModel - LoadDocumentsAsync error : " + ex.ToString());
                Crashes.TrackError(ex);
                // A parse failure of the user id also lands here and hides the list.
                DocumentsListViewVisible = false;
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Downloads the document into the cache folder and opens it: an image in the app's image
        /// page, anything else with the app the system picks.
        /// </summary>
        private async void ExecuteOnItemSelectedCommand(MHDocumentModel document)
        {
            if (document == null)
            {
                return;
            }
            try
            {
                IsPageBusy = true;
                IsIndicatorLabelVisible = true;
                IndicatorLabel = AppResources.Downloading;
                var fileBytes = await new MedicalHistoryHelper().DownloadMedicalHistoryDocument(document);
                if (fileBytes == null)
                {
                    AlertOnMainThread(AppResources.Unable_to_download_file_Please_try_again);
                    // The finally block still clears the busy flag and the indicator after this
                    // early return.
                    return;
                }

                IndicatorLabel = AppResources.Opening;
                string filePath = MedicalHistoryHelper.SaveBytesToPath(fileBytes, document.FileName);
                // An empty path means saving to the cache failed, so nothing is opened.
                if (string.IsNullOrEmpty(filePath))
                {
                    AlertOnMainThread(AppResources.Error_occurred_while_opening_the_file_Please_try_again);
                }
                else if (!string.IsNullOrEmpty(document.FileType) && document.FileType.StartsWith("image/", StringComparison.InvariantCultureIgnoreCase))
                {
                    await PushPageAsync(new ImageViewPage(filePath));
                }
                else if (!await MedicalHistoryHelper.ViewOrShareDocument(filePath, document.FileName))
                {
                    AlertOnMainThread(AppResources.Error_occurred_while_opening_the_file_Please_try_again);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Any exception, including one from saving or opening, is reported to the user as
                // a download error.
                AlertOnMainThread(AppResources.Error_occurred_while_downloading_the_file_Please_try_again);
            }
            finally
            {
                IsPageBusy = false;
                IsIndicatorLabelVisible = false;
            }
        }

        /// <summary>
        /// Deletes the document on the server once the user confirms, then lists the rest.
        /// </summary>
        private async void ExecuteOnDeleteDocumentCommand(MHDocumentModel document)
        {
            if (document == null)
            {
                return;
            }
            try
            {
                // Cancel or dismiss returns before any request is made.
                bool delete = await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Are_you_sure_you_want_to_permanently_delete_the_file, AppResources.Delete, AppResources.cancel);
                if (!delete)
                {
                    return;
                }
                // Busy is set only after confirmation, so no spinner shows behind the dialog.
                IsPageBusy = true;
                // The delete type is always document, whatever the record's own type is.
                var deleteParams = new DeleteMedicalHistoryDetailParams
                {
                    FileId = document.FileId,
                    Type = MedicalHistoryType.document.ToString(),
                    ModifiedBy = long.Parse(AdminSettings.User.UserId)
                };
                // The helper shows the failure alert itself.
                if (await new MedicalHistoryHelper().DeleteDocumentAsync(deleteParams))
                {
                    // Reloading sets and clears the busy flag itself. The finally block below
                    // clears it again.
                    await LoadDocumentsAsync();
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

        private void AlertOnMainThread(string message)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
            });
        }

        #endregion
    }
}
