/*
 * Loads vaccination medical-history records from the server for a list screen and switches between
 * showing the list and a no-results warning. ReloadVaccinationData resets the visibility flags and
 * starts FetchVaccinationListAsync, which checks server reachability and device connectivity
 * before fetching and clears IsPageBusy in its finally block. Three commands receive the tapped
 * record: edit pushes an edit page, view documents pushes a documents page, and delete asks for
 * confirmation, calls the delete helper and then refetches. Offline alerts go to the
 * MedicalHistoryViewModel bound to the top page of the app's navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views.MedicalHistory;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace RenlaVik.ViewModels.MedicalHistory
{
    public class VaccinationViewModel : BaseViewModel
    {
        #region -------------Properties----------------

        bool _isPageBusy;
        /// <summary>
        /// Like the other properties here, the setter raises the change notification even when the
        /// value is unchanged.
        /// </summary>
        public bool IsPageBusy
        {
            get => _isPageBusy;
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        /// <summary>
        /// Null until the first fetch returns records, and reset to null when the server returns an
        /// empty list.
        /// </summary>
        List<Models.MedicalHistory.MedicalHistoryDetailModel> _vaccinationDisplayedList;
        public List<Models.MedicalHistory.MedicalHistoryDetailModel> VaccinationDisplayedList
        {
            get => _vaccinationDisplayedList;
            set
            {
                _vaccinationDisplayedList = value;
                NotifyPropertyChanged("VaccinationDisplayedList");
            }
        }

        bool _vaccinationListVisible;
        public bool VaccinationListVisible
        {
            get => _vaccinationListVisible;
            set
            {
                _vaccinationListVisible = value;
                NotifyPropertyChanged("VaccinationListVisible");
            }
        }

        bool _noResultsWarningVisible;
        public bool NoResultsWarningVisible
        {
            get => _noResultsWarningVisible;
            set
            {
                _noResultsWarningVisible = value;
                NotifyPropertyChanged("NoResultsWarningVisible");
            }
        }

        bool _isEditDeleteVisble;
        public bool IsEditDeleteVisble
        {
            get => _isEditDeleteVisble;
            set
            {
                _isEditDeleteVisble = value;
                NotifyPropertyChanged("IsEditDeleteVisble");
            }
        }

        public ICommand EditDetailsCommand { get; private set; }
        public ICommand ViewDocumentsCommand { get; private set; }
        public ICommand DeleteDetailsCommand { get; private set; }
        #endregion 

        #region ---------Constructor-----------------
        public VaccinationViewModel()
        {
            // Each command takes the tapped record as its command parameter and hands it to the
            // matching handler.
            EditDetailsCommand = new Command<MedicalHistoryDetailModel>((item) => ExecuteOnEditDetailsCommand(item));
            ViewDocumentsCommand = new Command<MedicalHistoryDetailModel>((item) => ExecuteViewDocumentsCommand(item));
            DeleteDetailsCommand = new Command<MedicalHistoryDetailModel>((item) => ExecuteOnDeleteDetailsCommand(item));
        }
        #endregion

        #region ------ Methods --------------
        /// <summary>
        /// Shows the list area before any data arrives. FetchVaccinationListAsync is async void, so
        /// this method returns before the fetch completes.
        /// </summary>
        public void ReloadVaccinationData()
        {
            NoResultsWarningVisible = false;
            VaccinationListVisible = true;
            FetchVaccinationListAsync();
        }

        public async void FetchVaccinationListAsync()
        {
            bool isInternetConneted = true;
            try
            {

                // The busy indicator is raised only when nothing is displayed yet, so a refresh
                // over an existing list does not raise it here.
                if(VaccinationDisplayedList == null)
                {
                    IsPageBusy = true;
                }
                
                bool isServerReachable = await new APIConnector().IsServerReachable();
                // The && operators short-circuit, so DoIHaveInternet runs only when the server
                // reported itself reachable.
                if (isInternetConneted && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var resultDetailsList = await new APIConnector().GetMedicalHistoryDetailsAsync(MedicalHistoryType.vaccination);
                    if (resultDetailsList != null)
                    {
                        if (resultDetailsList.Count > 0)
                        {
                            NoResultsWarningVisible = false;
                            VaccinationListVisible = true;
                            VaccinationDisplayedList = resultDetailsList;
                        }
                        else
                        {
                            // Clearing the list means the next fetch shows the busy indicator
                            // again.
                            VaccinationDisplayedList = null;
                            NoResultsWarningVisible = true;
                            VaccinationListVisible = false;
                        }
                    }
                    else
                    {
                        // A null result hides the list but keeps the previously loaded items in
                        // VaccinationDisplayedList.
                        NoResultsWarningVisible = true;
                        VaccinationListVisible = false;
                    }


                }
                else
                {
                    // The reachability flag is forwarded along with the message to the parent view
                    // model's alert.
                    AlertOnMainThread(Resx.AppResources.Your_internet_connection_offline, isServerReachable);
                    NoResultsWarningVisible = true;
                    VaccinationListVisible = false;
                }

            }
            catch (Exception ex)
            {
                // Any failure, including in the reachability check, is logged, reported to App
                // Center and shown as the no-results state.
                Console.WriteLine("ObraVoAppNotification - VaccinationViewModel  : FetchVaccinationListAsync error : " + ex.ToString());
                Crashes.TrackError(ex);
                NoResultsWarningVisible = true;
                VaccinationListVisible = false;
            }
            finally
            {
                // Runs on every path, including the offline and exception branches.
                IsPageBusy = false;
            }
        }

        private async void ExecuteOnDeleteDetailsCommand(MedicalHistoryDetailModel medicalHistoryDetail)
        {
            // DisplayAlert returns true only when the user picks the Delete button.
            var isDeleteAccepted = await Application.Current.MainPage.DisplayAlert(Resx.AppResources.Alert, Resx.AppResources.Are_you_sure_you_want_to_permanently_delete_the_Item, Resx.AppResources.Delete, Resx.AppResources.cancel);

            if (isDeleteAccepted)
            {
                try
                {
                    IsPageBusy = true;
                    // Int64.Parse throws if UserId is not numeric; the catch below reports that,
                    // and no delete or refetch happens.
                    var paramDeleteApptDetails = new DeleteMedicalHistoryDetailParams()
                    {
                        EmployeeVaccinationId = medicalHistoryDetail.EmployeeVaccinationId,
                        Type = MedicalHistoryType.vaccination.ToString(),
                        ModifiedBy = Int64.Parse(AdminSettings.User.UserId)
                    };
                            
                    bool isDelete = await new MedicalHistoryHelper().DeleteDocumentAsync(paramDeleteApptDetails);
                    if (isDelete)
                    {
                        // The refetch is not awaited, so the finally below clears IsPageBusy at
                        // once. Because the list is non-null at this point, the fetch does not
                        // raise the busy flag again.
                        FetchVaccinationListAsync();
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
        }

        private async void ExecuteOnEditDetailsCommand(MedicalHistoryDetailModel medicalHistoryDetail)
        {
             // Only navigates. The list here is refreshed later only when ReloadVaccinationData or
             // FetchVaccinationListAsync is called again.
             await PushPageAsync(new AddVaccinationDetailsPage(medicalHistoryDetail));
        }

        private async void ExecuteViewDocumentsCommand(Models.MedicalHistory.MedicalHistoryDetailModel medicalHistoryDetail)
        {
            // Records that are null or lack a positive EmployeeVaccinationId are ignored without
            // feedback.
            if (medicalHistoryDetail != null && medicalHistoryDetail.EmployeeVaccinationId > 0)
            {
                await PushPageAsync(new MedicalHistoryDocumentsPage(
                     medicalHistoryDetail.EmployeeVaccinationId, MedicalHistoryType.vaccination));
            }
        }

        /// <summary>
        /// Forwards the alert to the view model behind the visible page instead of showing it from
        /// here.
        /// </summary>
        void AlertOnMainThread(string message, bool isServerReachable)
        {
            var navPage = (App.Current as App).AppNavPage;
            if (navPage != null)
            {
                // With an empty stack this index is -1, but it is used only inside the count check
                // below.
                var currentPageIndex = navPage.Navigation.NavigationStack.Count - 1;

                if (navPage != null && navPage.Navigation.NavigationStack.Count > 0)
                {
                    // Only the top page is inspected. If its binding context is not a
                    // MedicalHistoryViewModel, the alert is dropped.
                    var medicalHistoryViewModel = (navPage.Navigation.NavigationStack[currentPageIndex].BindingContext as MedicalHistoryViewModel);
                    if (medicalHistoryViewModel != null)
                    {
                        medicalHistoryViewModel.AlertOnMainThread(message, isServerReachable);
                    }
                }
            }
        }
        #endregion


    }

}
