/*
 * Loads, shows, opens and deletes the antibody titer test records behind a medical history list
 * page. ReloadAntibodyTiterData resets the visibility flags and starts
 * FetchAntibodyTiterListAsync. That method checks that the server and the internet can be reached,
 * then asks the API for antibodytitertest details and sets the displayed list along with the list
 * and warning flags, which the view is bound to. The three item commands each receive the tapped
 * MedicalHistoryDetailModel: edit and view push new pages, while delete asks for confirmation,
 * calls MedicalHistoryHelper and then reloads the list. Loading and deleting share IsPageBusy.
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
    public class AntibodyTiterViewModel : BaseViewModel
    {
        private bool _isPageBusy;
        /// <summary>
        /// This is null until a non-empty result arrives, and it is set back to null when the
        /// server returns an empty list. FetchAntibodyTiterListAsync uses null to decide whether to
        /// show the busy indicator.
        /// </summary>
        private List<MedicalHistoryDetailModel> _antibodyTiterDisplayedList;       
        private bool _antibodyTiterListVisible;
        private bool _noResultsWarningVisible;
        private bool _isEditDeleteVisble;

        /// <summary>
        /// Every setter in this class stores the value and raises a change notification even when
        /// the value has not changed, so bindings refresh on every assignment.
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
        public List<MedicalHistoryDetailModel> AntibodyTiterDisplayedList
        {
            get
            {
                return _antibodyTiterDisplayedList;
            }

            set
            {
                _antibodyTiterDisplayedList = value;
                NotifyPropertyChanged(nameof(AntibodyTiterDisplayedList));
            }
        }

        public bool AntibodyTiterListVisible
        {
            get
            {
                return _antibodyTiterListVisible;
            }
            set
            {
                _antibodyTiterListVisible = value;
                NotifyPropertyChanged(nameof(AntibodyTiterListVisible));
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
        /// Each command is typed to MedicalHistoryDetailModel, so the view passes the row's item as
        /// the command parameter and the lambda forwards it unchanged.
        /// </summary>
        public AntibodyTiterViewModel()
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
        /// The list is shown and the warning hidden before the fetch starts.
        /// FetchAntibodyTiterListAsync is async void, so this method returns at the fetch's first
        /// await, and the flags are corrected when the result arrives.
        /// </summary>
        public void ReloadAntibodyTiterData()
        {
            NoResultsWarningVisible = false;
            AntibodyTiterListVisible = true;
            FetchAntibodyTiterListAsync();
        }

        public async void FetchAntibodyTiterListAsync()
        {
            bool isAllGood = true;
            try
            {
                // Only the first load, when nothing is displayed yet, turns on the busy indicator.
                // A refresh over existing rows keeps showing them without the indicator.
                if (AntibodyTiterDisplayedList == null)
                {
                    IsPageBusy = true;
                }

                APIConnector apiConnectorInstance = new APIConnector();
                var isServerReachable = await apiConnectorInstance.IsServerReachable();

                // The API is called only when the server answered the reachability check and the
                // device reports internet access. Otherwise the offline alert is routed to the top
                // page of the navigation stack.
                if (isAllGood && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var response = await apiConnectorInstance.GetMedicalHistoryDetailsAsync(MedicalHistoryType.antibodytitertest);
                    // A non-empty list is shown and the method returns early, and finally still
                    // clears IsPageBusy. An empty list clears the displayed rows and falls through
                    // to the warning. A null response also falls through but keeps the previous
                    // rows, only hidden.
                    if (response != null)
                    {
                        if (response.Count > 0)
                        {
                            NoResultsWarningVisible = false;
                            AntibodyTiterListVisible = true;
                            AntibodyTiterDisplayedList = response;
                            return;
                        }
                        else
                        {
                            AntibodyTiterDisplayedList = null;
                        }
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
                // The empty, null and offline paths all reach this point, hide the list and show
                // the no-results warning.
                NoResultsWarningVisible = true;
                AntibodyTiterListVisible = false;
            }
            catch (Exception ex)
            {
                // Any failure in the checks or the request is written to the console and reported
                // to App Center, and the warning is shown in place of the list.
                Console.WriteLine(" AntibodyTiterViewModel  : FetchAntibodyTiterListAsync error : " + ex.ToString());
                Crashes.TrackError(ex);
                NoResultsWarningVisible = true;
                AntibodyTiterListVisible = false;
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// The alert is sent through the MedicalHistoryViewModel bound to the top page of the app's
        /// navigation page. If there is no navigation page, or the top page has a different binding
        /// context, no alert appears.
        /// </summary>
        private void AlertOnMainThread(string message, bool isServerReachable)
        {
            var page = ((App)Application.Current).AppNavPage;

            if (page != null)
            {
                // With three pages on the stack, topIndex is 2 and NavigationStack[2] is the top
                // page.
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
            // The delete runs only after the user confirms the dialog; cancelling leaves the list
            // untouched.
            if (response)
            {
                try
                {
                    IsPageBusy = true;

                    // The record is identified by its titer result id and by the enum's name as
                    // the type. ModifiedBy parses the signed-in user's id string, and a
                    // non-numeric id throws here, ending in the catch with no request sent.
                    var deleteInput = new DeleteMedicalHistoryDetailParams()
                    {
                        AntiBodyTiterResultId = medicalHistoryDetail.AntiBodyTiterResultId,
                        Type = MedicalHistoryType.antibodytitertest.ToString(),
                        ModifiedBy = long.Parse(AdminSettings.User.UserId)
                    };

                    var deleteResponse = await new MedicalHistoryHelper().DeleteDocumentAsync(deleteInput);

                    // The reload is started but not awaited, so finally clears IsPageBusy as soon
                    // as the delete returns and the fetch replaces the list later. A false result
                    // leaves the list as it was.
                    if (deleteResponse)
                    {
                        FetchAntibodyTiterListAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Failures, including a null item, are only reported to App Center, and the
                    // user sees no message.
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
            // A null item, or one whose id is zero or negative, is ignored. Otherwise the
            // documents page opens for that id with the antibodytitertest type.
            if (medicalHistoryDetail != null)
            {
                if (medicalHistoryDetail.AntiBodyTiterResultId > 0)
                {
                    await PushPageAsync(new MedicalHistoryDocumentsPage(medicalHistoryDetail.AntiBodyTiterResultId, MedicalHistoryType.antibodytitertest));
                }
            }
        }

        private async void ExecuteOnEditDetailsCommand(MedicalHistoryDetailModel medicalHistoryDetail)
        {
            // This pushes AddAntibodyTiterPage with the tapped record passed in, and there is no
            // null check on the item.
            await PushPageAsync(new AddAntibodyTiterPage(medicalHistoryDetail));            
        }
    }
}
