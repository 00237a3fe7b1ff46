using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Testing
{
    /// <summary>
    /// The user's test results, loaded from the server a page at a time, and the document of a
    /// result, downloaded and opened on request.
    /// </summary>
    public class TestResultsViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Number of results loaded so far, which is also the offset of the next page.
        /// </summary>
        public int _testResultOffset = 0;
        /// <summary>
        /// Page size. A page shorter than this ends the paging.
        /// </summary>
        private int _testResultLimit = 20;
        /// <summary>
        /// Set when a page came back shorter than the limit: there is nothing more to load until
        /// the next reload.
        /// </summary>
        private bool _lastPageLoaded;
        private List<TestingResultModel> _testingResultList;
        private ObservableRangeCollection<TestingResultModel> _testingResultDisplayList;
        private bool _testingResultListVisible;
        private bool _noResultsWarningVisible;
        private bool _isPageBusy;
        private bool _isIndicatorLabelVisible;
        private string _indicatorLabel;

        #endregion

        #region Properties

        public ObservableRangeCollection<TestingResultModel> TestingResultDisplayList
        {
            get { return _testingResultDisplayList; }
            set
            {
                _testingResultDisplayList = value;
                NotifyPropertyChanged("TestingResultDisplayList");
            }
        }

        public bool TestingResultListVisible
        {
            get { return _testingResultListVisible; }
            set
            {
                _testingResultListVisible = value;
                NotifyPropertyChanged("TestingResultListVisible");
            }
        }

        public bool NoResultsWarningVisible
        {
            get { return _noResultsWarningVisible; }
            set
            {
                _noResultsWarningVisible = value;
                NotifyPropertyChanged("NoResultsWarningVisible");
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

        public bool IsIndicatorLabelVisible
        {
            get { return _isIndicatorLabelVisible; }
            set
            {
                _isIndicatorLabelVisible = value;
                NotifyPropertyChanged("IsIndicatorLabelVisible");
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

        #endregion

        #region Methods

        /// <summary>
        /// Loads the results again from the first one.
        /// </summary>
        public void ReloadTestResultData()
        {
            // Resetting the offset makes the next page the first one, which replaces the list. The
            // old list stays shown until then, and because it is not cleared, the busy indicator
            // does not show on a reload.
            _testResultOffset = 0;
            _lastPageLoaded = false;
            NoResultsWarningVisible = false;
            LoadTestingResultsListAsync();
        }

        /// <summary>
        /// Loads the page of results after those already loaded. The first page replaces the
        /// list; the busy indicator shows only while nothing is listed yet.
        /// </summary>
        public async Task LoadTestingResultsListAsync()
        {
            try
            {
                // Only the very first load shows the busy indicator. After the last page, further
                // calls return at once. The finally block still clears the busy flag, but the
                // visibility flags keep their last values.
                if (_testingResultList == null)
                {
                    IsPageBusy = true;
                }
                else if (_lastPageLoaded)
                {
                    return;
                }
                // The reachability result is passed to the offline alert so it can tell a server
                // problem from a lost connection.
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    TestingResultsParams testingResultsParams = new TestingResultsParams
                    {
                        EmployerId = AdminSettings.User.EmployerId,
                        EmployerName = AdminSettings.User.Employer,
                        UserName = AdminSettings.User.UserName,
                        UserId = AdminSettings.User.UserId,
                        Offset = _testResultOffset.ToString(),
                        Limit = _testResultLimit.ToString()
                    };
                    List<TestingResultModel> results = await new APIConnector().GetTestingResultsAsync(testingResultsParams);
                    // On a null answer nothing changes, and the offset stays, so the next call
                    // asks for the same page again.
                    if (results != null)
                    {
                        // With a limit of 20, a page of 7 is the last. A full page of 20 leaves
                        // paging open, so one more request follows and may come back empty.
                        _lastPageLoaded = results.Count < _testResultLimit;
                        // An offset of 0 means this is the first page, either on the first load or
                        // after a reload.
                        if (_testResultOffset == 0)
                        {
                            _testingResultList = results;
                        }
                        else
                        {
                            _testingResultList.AddRange(results);
                        }
                        // A new collection replaces the display list each time, and its setter
                        // notifies the binding.
                        TestingResultDisplayList = new ObservableRangeCollection<TestingResultModel>(_testingResultList);
                        // The offset follows the list's count. After pages of 20 and 20 it is 40.
                        _testResultOffset = _testingResultList.Count;
                    }
                }
                else
                {
                    // When offline, the list keeps what was loaded before.
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
                // The warning shows only when nothing at all is listed.
                bool hasResults = _testingResultList != null && _testingResultList.Count > 0;
                NoResultsWarningVisible = !hasResults;
                TestingResultListVisible = hasResults;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Any failure shows the warning and hides the list, even when results are already
                // loaded.
                NoResultsWarningVisible = true;
                TestingResultListVisible = false;
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Downloads the result's document (a PDF) into the cache folder and opens it with the
        /// device's viewer. Results without a document are ignored.
        /// </summary>
        public async Task OpenTestResultDocumentAsync(TestingResultModel testingResult)
        {
            // Results without a document return before any indicator is set.
            if (testingResult == null || !testingResult.DownloadTestResultPdf)
            {
                return;
            }
            try
            {
                IsPageBusy = true;
                IsIndicatorLabelVisible = true;
                IndicatorLabel = AppResources.Downloading;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    TestingResulstDownloadParams downloadParams = new TestingResulstDownloadParams
                    {
                        UserName = AdminSettings.User.UserName,
                        UserID = AdminSettings.User.UserId,
                        EmployerId = AdminSettings.User.EmployerId,
                        TestResultID = testingResult.TestResultID,
                        VendorName = testingResult.VendorName
                    };
                    byte[] document = await new APIConnector().DownloadTestingResultDocumentAsync(downloadParams);
                    // An empty byte array counts as a failed download.
                    if (document != null && document.Length > 0)
                    {
                        IndicatorLabel = AppResources.Opening;
                        // A given result always gets the same file name.
                        string fileName = "TestResult_" + testingResult.TestResultID + ".pdf";
                        string path = MedicalHistoryHelper.SaveTestResultBytesToPath(document, fileName);
                        // A save that returns no path and a viewer that reports failure both show
                        // the same alert.
                        if (path == null || !await MedicalHistoryHelper.ViewOrShareDocument(path, fileName))
                        {
                            AlertOnMainThread(AppResources.Error_occurred_while_opening_the_file_Please_try_again, true);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Unable_to_download_file_Please_try_again, true);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                AlertOnMainThread(AppResources.Error_occurred_while_downloading_the_file_Please_try_again, true);
            }
            finally
            {
                // These run on every path after the indicators were set, including alerts and
                // exceptions.
                IsPageBusy = false;
                IsIndicatorLabelVisible = false;
            }
        }

        /// <summary>
        /// The alert is shown by the testing page at the top of the navigation stack; nothing is
        /// shown when another page is on top.
        /// </summary>
        private void AlertOnMainThread(string message, bool isServerReachable)
        {
            // The cast throws when the current application is not App. The exception is not caught
            // here.
            NavigationPage navPage = ((App)Application.Current).AppNavPage;
            if (navPage != null && navPage.Navigation.NavigationStack.Count > 0)
            {
                // The top page is the last entry of the navigation stack.
                Page topPage = navPage.Navigation.NavigationStack[navPage.Navigation.NavigationStack.Count - 1];
                // When the top page is bound to anything else, the message is dropped.
                if (topPage.BindingContext is TestingViewModel testingViewModel)
                {
                    testingViewModel.AlertOnMainThread(message, isServerReachable);
                }
            }
        }

        #endregion
    }
}
