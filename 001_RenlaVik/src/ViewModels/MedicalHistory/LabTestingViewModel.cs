/*
 * Loads, shows, opens and deletes the lab test result records behind a medical history list page,
 * using MedicalHistoryType.testing and TestResultId. The page calls ReloadLabResultData, which
 * resets the flags and starts FetchLabTestResultListAsync. That method checks that the server and
 * the internet can be reached before requesting the details, then fills LabTestDisplayedList and
 * toggles between the list and a no-results warning. Edit and view-documents push pages for the
 * tapped item. Delete confirms with the user, removes the record through MedicalHistoryHelper and
 * starts a reload. IsPageBusy is shared by loading and deleting.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views.MedicalHistory;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.MedicalHistory
{
    public class LabTestingViewModel : BaseViewModel
    {
        private bool _isPageBusy;
        /// <summary>
        /// The list stays null before the first non-empty result and returns to null after an empty
        /// one. That null state is what makes the fetch show the busy indicator.
        /// </summary>
        private List<MedicalHistoryDetailModel> _labTestDisplayedList;       
        private bool _labTestListVisible;
        private bool _noResultsWarningVisible;
        private bool _isEditDeleteVisble;

        /// <summary>
        /// These setters always assign and notify, with no equality check, so every write refreshes
        /// the bound view.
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
        public List<MedicalHistoryDetailModel> LabTestDisplayedList
        {
            get
            {
                return _labTestDisplayedList;
            }

            set
            {
                _labTestDisplayedList = value;
                NotifyPropertyChanged(nameof(LabTestDisplayedList));
            }
        }
        
        public bool LabTestListVisible
        {
            get
            {
                return _labTestListVisible;
            }
            set
            {
                _labTestListVisible = value;
                NotifyPropertyChanged(nameof(LabTestListVisible));
            }
        }

        public bool NoResultsWarningVisible
        {
            get
            {
                return _noResultsWarningVisible;
            }
            set
            {
                _noResultsWarningVisible = value;
                NotifyPropertyChanged(nameof(NoResultsWarningVisible));
            }
        }

        public bool IsEditDeleteVisble
        {
            get
            {
                return _isEditDeleteVisble;
            }
            set
            {
                _isEditDeleteVisble = value;
                NotifyPropertyChanged(nameof(IsEditDeleteVisble));
            }
        }
        public ICommand EditDetailsCommand { get; private set; }
        public ICommand ViewDocumentsCommand { get; private set; }
        public ICommand DeleteDetailsCommand { get; private set; }

        /// <summary>
        /// The view supplies the row's MedicalHistoryDetailModel as the command parameter, and each
        /// typed command hands it straight to its handler.
        /// </summary>
        public LabTestingViewModel()
        {
            EditDetailsCommand = new Command<MedicalHistoryDetailModel>((item) =>
            {
                ExecuteOnEditDetailsCommand(item);
            });
            ViewDocumentsCommand = new Command<MedicalHistoryDetailModel>((item) =>
            {
                ExecuteViewDocumentsCommand(item);
            });
            DeleteDetailsCommand = new Command<MedicalHistoryDetailModel>((item) =>
            {
                ExecuteOnDeleteDetailsCommand(item);
            });
        }
      
        /// <summary>
        /// The flags are set optimistically before the fetch. The fetch is async void and not
        /// awaited, so this method returns before the data arrives.
        /// </summary>
        public void ReloadLabResultData()
        {
            NoResultsWarningVisible = false;
            LabTestListVisible= true;
            FetchLabTestResultListAsync();
        }

        public async void FetchLabTestResultListAsync()
        {
            bool isAllGood = true;
            try
            {
                // A null list means a first load, and only that case turns on the busy indicator.
                // Refreshes keep the old rows on screen.
                if (LabTestDisplayedList == null)
                {
                    IsPageBusy = true;
                }

                APIConnector apiConnectorInstance = new APIConnector();
                var isServerReachable = await apiConnectorInstance.IsServerReachable();

                // Both the server reachability result and the device's internet state must be true
                // before the testing details are requested. If either is false, the offline alert
                // is raised instead.
                if (isAllGood && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await apiConnectorInstance.GetMedicalHistoryDetailsAsync(MedicalHistoryType.testing);
                    // A non-empty response is displayed and the method returns early, with finally
                    // still clearing IsPageBusy. An empty response nulls the list before falling
                    // through. A null response falls through and leaves the old rows hidden.
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            NoResultsWarningVisible = false;
                            LabTestListVisible= true;
                            LabTestDisplayedList = response;
                            return;
                        }
                        else
                        {
                            LabTestDisplayedList = null;
                        }
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
                // This is the shared fallback for empty, null and offline results: the warning is
                // shown and the list hidden.
                NoResultsWarningVisible = true;
                LabTestListVisible = false;
            }
            catch (Exception ex)
            {
                // Exceptions are logged to the console, tracked with App Center, and leave the
                // page showing the warning.
                Console.WriteLine(" - AntibodyTiterViewModel  : FetchAntibodyTiterListAsync error : " + ex.ToString());
                Crashes.TrackError(ex);
                NoResultsWarningVisible = true;
                LabTestListVisible = false;
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// The alert is forwarded to the MedicalHistoryViewModel bound to the top page of the app's
        /// navigation page. If there is no such page or binding context, nothing is shown.
        /// </summary>
        private void AlertOnMainThread(string message, bool isServerReachable)
        {
            var page = ((App)Application.Current).AppNavPage;

            if (page != null)
            {
                // For a stack of two pages, topIndex is 1, so index 1 gives the top page.
                int topIndex = page.Navigation.NavigationStack.Count - 1;
                if (page.Navigation.NavigationStack.Count > topIndex)
                {
                    var topPage = page.Navigation.NavigationStack[topIndex];
                    var medicalHistoryViewModel = topPage.BindingContext as MedicalHistoryViewModel;

                    if (medicalHistoryViewModel != null)
                    {
                        medicalHistoryViewModel.AlertOnMainThread(message, isServerReachable);
                    }
                }
            }
        }

        private async void ExecuteOnDeleteDetailsCommand(MedicalHistoryDetailModel medicalHistoryDetail)
        {
            bool response = await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Are_you_sure_you_want_to_permanently_delete_the_Item, AppResources.Delete, AppResources.cancel);
            // Nothing happens unless the user presses Delete in the confirmation dialog.
            if (response)
            {
                try
                {
                    IsPageBusy = true;

                    // The delete is keyed by the test result id and the testing type name.
                    // ModifiedBy comes from parsing the signed-in user's id string, so a
                    // non-numeric id throws into the catch before any request.
                    var deleteInput = new DeleteMedicalHistoryDetailParams()
                    {
                        TestResultId = medicalHistoryDetail.TestResultId,
                        Type = MedicalHistoryType.testing.ToString(),
                        ModifiedBy = long.Parse(AdminSettings.User.UserId)
                    };

                    var deleteResponse = await new MedicalHistoryHelper().DeleteDocumentAsync(deleteInput);

                    // The reload is fired without awaiting, so IsPageBusy is cleared in finally
                    // before the new list arrives. If the delete fails, the displayed rows stay
                    // unchanged.
                    if (deleteResponse)
                    {
                        FetchLabTestResultListAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Errors, including a null item, are only tracked in App Center, and no
                    // message reaches the user.
                    Crashes.TrackError(ex);
                }
                finally
                {
                    IsPageBusy = false;
                }
            }
        }

        private async void ExecuteViewDocumentsCommand(MedicalHistoryDetailModel medicalHistoryDetail)
        {
            // The documents page opens only for a non-null item with a positive TestResultId.
            if (medicalHistoryDetail != null)
            {
                if (medicalHistoryDetail.TestResultId > 0)
                {
                    await PushPageAsync(new MedicalHistoryDocumentsPage(medicalHistoryDetail.TestResultId, MedicalHistoryType.testing));
                }
            }
        }

        private async void ExecuteOnEditDetailsCommand(MedicalHistoryDetailModel medicalHistoryDetail)
        {
            // AddLabTestResultPage is pushed with the tapped record passed in, without checking it
            // for null.
            await PushPageAsync(new AddLabTestResultPage(medicalHistoryDetail));            
        }
    }
}
