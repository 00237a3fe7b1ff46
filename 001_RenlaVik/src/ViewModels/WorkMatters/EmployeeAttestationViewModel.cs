/*
 * Drives an employee attestation screen. On construction it fills the name from the stored admin
 * settings and fetches attestation details from the server, then either shows the attestation
 * period or hands control back to the menu. Submitting requires the consent box, and the result is
 * reported through an alert whose follow-up either closes the view or, on iOS with a pass library,
 * swaps the attestation panel for an add-to-wallet panel. Closing goes through
 * HideAttestationView, which finds the MenuViewModel bound to the root page of the app's
 * navigation stack and clears its attestation flag.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models.WorkMatters;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Views.WorkMatters;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.WorkMatters
{
    public class EmployeeAttestationViewModel : BaseViewModel
    {
        private string _firstName;
        private string _lastName;
        private int _attestationPeriod;
        private bool _isCheckedAttesting;
        private string _lblLoading;
        private bool _isPageBusy;
        private bool _addToWalletIsVisible;
        private bool _attestationIsVisible;
        /// <summary>
        /// Result of the most recent load, kept so the period check can read it after the await.
        /// </summary>
        EmployeeAttestationModel _employeeAttestationModel;
        /// <summary>
        /// Set while an alert is queued or on screen and cleared only after its follow-up action
        /// runs, so alert requests made in the meantime are dropped rather than stacked.
        /// </summary>
        private bool _alertVisible = false;
        #region Bindable Properties 
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                NotifyPropertyChanged("FirstName");
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                NotifyPropertyChanged("LastName");
            }
        }

        public int AttestationPeriod
        {
            get { return _attestationPeriod; }
            set
            {
                _attestationPeriod = value;
                NotifyPropertyChanged("AttestationPeriod");
            }
        }

        public bool IsCheckedAttesting
        {
            get { return _isCheckedAttesting; }
            set
            {
                _isCheckedAttesting = value;
                NotifyPropertyChanged("IsCheckedAttesting");
            }
        }

        public string LblLoading
        {
            get { return _lblLoading; }
            set
            {
                _lblLoading = value;
                NotifyPropertyChanged("LblLoading");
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

        public bool AddToWalletIsVisible
        {
            get { return _addToWalletIsVisible; }
            set
            {
                _addToWalletIsVisible = value;
                NotifyPropertyChanged("AddToWalletIsVisible");
            }
        }

        public bool AttestationIsVisible
        {
            get { return _attestationIsVisible; }
            set
            {
                _attestationIsVisible = value;
                NotifyPropertyChanged("AttestationIsVisible");
            }
        }
        #endregion
        #region Commands
        public ICommand AttestingSubmitCommand { get; private set; }
        public ICommand AttestingCancelCommand { get; private set; }
        public ICommand CancelWalletCommand { get; private set; }
        public ICommand AddWalletCommand { get; private set; }
        #endregion
        public EmployeeAttestationViewModel()
        {
            AttestingSubmitCommand = new Command(ExecuteOnSubmitCommandAsync);
            AttestingCancelCommand = new Command(ExecuteOnCancelCommand);
            AddWalletCommand = new Command(ExecuteOnAddWalletCommandAsync);
            CancelWalletCommand = new Command(ExecuteOnCancelWalletCommand);
            // UpdateAttestationUI is async void, so the constructor returns before the server call
            // completes; the period arrives later through property change notifications.
            UpdateAttestationUI();
        }
        async private void ExecuteOnSubmitCommandAsync(object obj)
        {
            try
            {
                // The API is called only when consent is checked; otherwise the user just gets an
                // alert and no request is sent.
                if (IsCheckedAttesting)
                {
                    LblLoading = AppResources.Processing + "...";
                    IsPageBusy = true;
                    var result = await new APIConnector().SaveEmployeeAttestationAsync();
                    if (result)
                    {
                        // Passing isSuccess sends the alert down the wallet or close branch;
                        // shouldHide is not consulted on that branch.
                        AlertOnMainThread(AppResources.You_have_successfully_submitted_your_attestation, true, true);
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Could_not_submit_the_attestation_at_this_point);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Please_accept_the_consent_by_checking_the_box);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // AlertOnMainThread already clears the busy flag, but this also covers the
                // exception path, where no alert is raised.
                IsPageBusy = false;
            }
        }

        private void ExecuteOnCancelCommand()
        {
            HideAttestationView();    
        }

        private async void ExecuteOnAddWalletCommandAsync(object obj)
        {
            // The busy indicator covers the pass download, and the view is closed once the helper
            // returns.
            IsPageBusy = true;
            await new WalletPassHelper().DownloadAndAddPassToWalletForAttestationAsync();
            IsPageBusy = false;
            HideAttestationView();
        }

        private void ExecuteOnCancelWalletCommand(object obj)
        {
            HideAttestationView();
        }

        async Task<EmployeeAttestationModel> GetAttestationDetailsApiAsync()
        {
            bool isFealibleAPI = true;
            EmployeeAttestationModel employeeAttestationModel = null;
            try
            {
                // The model is fetched only when the server answers and the device has internet;
                // otherwise the connectivity alert is told whether the server was reachable, and
                // null is returned.
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isFealibleAPI && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    employeeAttestationModel = await new APIConnector().GetEmployeeAttestationAsync();
                }
                else
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
            }
            catch (Exception ex)
            {
                // Errors are logged and null is returned, which the caller treats the same as
                // having no attestation.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return employeeAttestationModel;
        }

        /// <summary>
        /// Resets the panels to the attestation form before loading, so a reload after a wallet
        /// prompt shows the form again.
        /// </summary>
        async void UpdateAttestationUI()
        {
            try
            {
                AttestationIsVisible = true;
                AddToWalletIsVisible = false;
                // A null first or last name becomes an empty string so the bound labels never show
                // null.
                FirstName = Settings.AdminSettings.User.FirstName ?? "";
                LastName = Settings.AdminSettings.User.LastName ?? "";
                _employeeAttestationModel = await GetAttestationDetailsApiAsync();
                // A missing model or a group id of 0 or less means no attestation applies. For
                // example, a group id of 0 closes the view, while a group id of 5 with period 12
                // shows 12.
                if (_employeeAttestationModel!=null && _employeeAttestationModel.EmployeeGroupId >0)
                {
                    AttestationPeriod = _employeeAttestationModel.AttestationPeriod;
                }
                else
                {
                    HideAttestationView();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        void HideAttestationView()
        {
            try
            {
                // Only the page at index 0 is checked. If it is not bound to a MenuViewModel,
                // nothing changes and the attestation stays visible.
                var navPage = ((App)App.Current).AppNavPage;
                if (navPage != null)
                {
                    int rootIndex = 0;
                    if (navPage.Navigation.NavigationStack.Count > rootIndex)
                    {
                        var page = navPage.Navigation.NavigationStack[rootIndex];
                        if (page != null)
                        {
                            if (page.BindingContext is MenuViewModel viewModel)
                            {
                                viewModel.EmployeeAttestIsVisible = false;
                                // Consent is cleared here so the checkbox starts unchecked the
                                // next time the view is shown.
                                IsCheckedAttesting = false;
                                // The menu re-evaluates its attestation entry after the flag above
                                // is cleared.
                                viewModel.DisplayAttestationMenu();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows one alert on the UI thread and afterwards runs the follow-up chosen by the flags.
        /// With isSuccess, the view either moves to the wallet panel or closes; with only
        /// shouldHide, it closes; with neither, the screen is left as is.
        /// </summary>
        private void AlertOnMainThread(string message, bool shouldHide = false, bool isSuccess = false)
        {
            // The spinner is stopped before the alert appears, so it is not left running behind
            // the dialog.
            if (IsPageBusy)
            {
                IsPageBusy = false;
            }
            if (!_alertVisible)
            {
                _alertVisible = true;
                // The follow-up runs only after the user dismisses the dialog, because
                // DisplayAlert is awaited first.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                    if (isSuccess)
                    {
                        // The wallet panel is offered only on iOS and only when the platform pass
                        // handler reports the library is available; every other case closes the
                        // view.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            IWalletPassHandler walletPassHandler = DependencyService.Get<IWalletPassHandler>();
                            if (walletPassHandler.IsPassLibraryAvailable())
                            {
                                AttestationIsVisible = false;
                                AddToWalletIsVisible = true;
                            }
                            else
                            {
                                HideAttestationView();
                            }
                        }
                        else
                        {
                            HideAttestationView();
                        }
                    }
                    else if (shouldHide)
                    {
                        HideAttestationView();
                    }
                    // The flag is reset only after the follow-up action, so a new alert can't open
                    // while panels are still changing.
                    _alertVisible = false;
                });
            }
        }
        /// <summary>
        /// Repeats the full load, including the server call and the panel reset, for callers that
        /// return to this screen.
        /// </summary>
        public void ReloadContents()
        {
            UpdateAttestationUI();
        }
    }
}
