/*
 * Loads a paged list of tests from the server and exposes it, along with a busy flag, list
 * visibility and an empty-result warning, as bindable properties. ReloadContents resets the paging
 * state and starts FetchNewTestDataAsync. That method checks server reachability and the device
 * connection, then requests the page at ListOffset with ListLimit items. It either replaces or
 * appends to NewTestingList, then rebuilds NewTestingDisplayedList and moves ListOffset forward. A
 * short page sets lastItemLessThanLimit, which stops further fetches until ReloadContents clears
 * it. Offline alerts are passed to the TestingViewModel of the top page on the app navigation
 * stack.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Testing
{
    public class TakeNewTestViewModel : BaseViewModel 
    {
        private bool _isPageBusy = false;
        private List<AddedTestModel> _newTestingList;
        private ObservableRangeCollection<AddedTestModel> _newTestingDisplayedList;
        private bool _testingListVisible;
        private bool _noResultsWarningVisible;
        /// <summary>
        /// ListLimit is the page size sent to the server, and ListOffset is the count of items
        /// already loaded, which becomes the offset of the next request.
        /// </summary>
        public int ListLimit = 30;
        public int ListOffset = 0;
        /// <summary>
        /// Becomes true once a response holds fewer than ListLimit items, meaning there is no
        /// further page; while it is set and a list already exists, FetchNewTestDataAsync returns
        /// before calling the server.
        /// </summary>
        private bool lastItemLessThanLimit;

        public bool IsPageBusy
        {
            get => _isPageBusy; set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        public List<AddedTestModel> NewTestingList
        {
            get => _newTestingList; set
            {
                _newTestingList = value;
                NotifyPropertyChanged("NewTestingList");
            }
        }

        public ObservableRangeCollection<AddedTestModel> NewTestingDisplayedList
        {
            get => _newTestingDisplayedList; set
            {
                _newTestingDisplayedList = value;
                NotifyPropertyChanged("NewTestingDisplayedList");
            }
        }

        public bool TestingListVisible
        {
            get => _testingListVisible; set
            {
                _testingListVisible = value;
                NotifyPropertyChanged("TestingListVisible");
            }
        }

        public bool NoResultsWarningVisible
        {
            get => _noResultsWarningVisible; set
            {
                _noResultsWarningVisible = value;
                NotifyPropertyChanged("NoResultsWarningVisible");
            }
        }

        public TakeNewTestViewModel()
        {
        }

        /// <summary>
        /// Zero restarts paging from the first page, so the next result replaces the list; any
        /// other value keeps the offset, so the next page is appended. The end-of-list flag must be
        /// cleared here, otherwise the early return in FetchNewTestDataAsync would skip the
        /// request.
        /// </summary>
        public void ReloadContents(int ShouldReloadTakeNewTest)
        {
            if (ShouldReloadTakeNewTest == 0)
            {
                ListOffset = 0;
            }
            lastItemLessThanLimit = false;
            NoResultsWarningVisible = false;
            FetchNewTestDataAsync();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its exceptions; every failure is
        /// handled in the catch, which hides the list and shows the warning.
        /// </summary>
        public async void FetchNewTestDataAsync()
        {

            bool flag = true;
            try
            {
                // The busy indicator is raised only for the first load, while no list exists yet;
                // later pages load without it, and the finally block clears it in every path,
                // including the early return.
                if (NewTestingList == null)
                {
                    IsPageBusy = true;
                }
                else {
                    if (lastItemLessThanLimit)
                    {
                        // No Need to try loading data as last attempt of loading result less than the limit
                        return;
                    }
                }
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (flag && isServerReachable)
                {
                    if (ConnectivityCheck.DoIHaveInternet())
                    {
                        TestingListParams testingListParams = new TestingListParams
                        {
                            EmployerId = long.Parse(AdminSettings.User.EmployerId),
                            Offset = ListOffset.ToString(),
                            Limit = ListLimit.ToString(),
                            Role = AdminSettings.User.RoleName,
                            UserId = long.Parse(AdminSettings.User.UserId)
                        };

                        List<AddedTestModel> newTestingList = await new APIConnector().GetTestingListBearerAuthAsync(testingListParams);

                        if (newTestingList != null)
                        {

                            // For example, with ListLimit 30, a response of 12 items marks the
                            // end, while exactly 30 items allows one more request, which may come
                            // back empty.
                            if (newTestingList.Count < ListLimit)
                            {
                                lastItemLessThanLimit = true;
                            }
                            if (newTestingList.Count > 0)
                            {
                                // At offset zero the old list is dropped, so the fresh first page
                                // replaces it instead of being added after it.
                                if (ListOffset == 0)
                                {
                                    // Should clear to avoid duplicate while tab select 
                                    NewTestingList = null;
                                }
                                if (NewTestingList == null || NewTestingList.Count == 0)
                                {
                                    NewTestingList = newTestingList;
                                }
                                else
                                {
                                    // Append to existing list
                                    NewTestingList.AddRange(newTestingList);
                                }
                                // A new collection is built on each load so the binding receives a
                                // property change. ListOffset then becomes the total count, for
                                // example 30 existing items plus 12 new ones gives 42.
                                NewTestingDisplayedList = new ObservableRangeCollection<AddedTestModel>(NewTestingList);
                                 ListOffset = NewTestingList.Count;
                            }
                        }

                        // An empty or null response leaves an already loaded list in place and
                        // visible; the warning appears only when nothing has ever been loaded.
                        if (NewTestingList == null || NewTestingList.Count == 0)
                        {
                            NoResultsWarningVisible = true;
                            TestingListVisible = false;
                        }
                        else
                        {
                            TestingListVisible = true;
                        }
                    }
                    else {
                        AlertOnMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                        NoResultsWarningVisible = true;
                        TestingListVisible = false;
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                    NoResultsWarningVisible = true;
                    TestingListVisible = false;
                }

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("ObraVoAppNotification - NotificationsViewModel : SetDatasToListViewAsync error : " + ex.ToString());
                Crashes.TrackError(ex);
                NoResultsWarningVisible = true;
                TestingListVisible = false;
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Shows the alert through the view model of the top page on the app navigation page; if
        /// there is no navigation page, or the top page is bound to another type, no alert is
        /// shown.
        /// </summary>
        private void AlertOnMainThread(string message, bool isServerReachable)
        {
            NavigationPage navPage = ((App)Application.Current).AppNavPage;
            if (navPage != null)
            {
                // The index is used only after the stack is checked to be non-empty.
                int topIndex = navPage.Navigation.NavigationStack.Count - 1; // get the top most index

                if (navPage != null && navPage.Navigation.NavigationStack.Count > 0)
                {
                    TestingViewModel topPageVM = navPage.Navigation.NavigationStack[topIndex].BindingContext as TestingViewModel;
                    if (topPageVM != null)
                    {
                        topPageVM.AlertOnMainThread(message, isServerReachable);
                    }
                }
            }
        } // End of AlertOnMainThread
    }
}
