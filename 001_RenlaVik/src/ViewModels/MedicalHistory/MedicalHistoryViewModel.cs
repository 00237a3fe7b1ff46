using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views.MedicalHistory;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.MedicalHistory
{
    /// <summary>
    /// The medical history screen: the vaccination, antibody titer and lab testing tabs and the
    /// add button. A tab shows when the employer shows its section, or when the user has records
    /// of it; a tab the employer hides but that holds the user's records is view-only (no add, edit
    /// or delete).
    /// </summary>
    public class MedicalHistoryViewModel : BaseViewModel
    {
        #region Private Variables

        private readonly MedicalHistoryPage _page;
        /// <summary>
        /// Vaccination is the default until a tab is selected, and the add page follows this value.
        /// </summary>
        private MedicalHistoryType _selectedTab = MedicalHistoryType.vaccination;
        private bool _alertVisible;
        private bool _isPageBusy;
        private double _labelFontSize;
        private int _shouldReloadVaccinationResults;
        private int _shouldReloadAntibodyTiterResults;
        private int _shouldReloadLabTestResults;
        private bool _vaccinationVisible;
        private bool _antibodyTiterVisible;
        private bool _labTestVisible;
        private bool _isVaccinatedTabVisble;
        private bool _isAntibodyTiterTabVisble;
        private bool _isLabTestingTabVisble;
        private Color _vaccinationTabColor;
        private Color _antibodyTiterTabColor;
        private Color _labTestingTabColor;
        private GridLength _vaccinationTabWidth;
        private GridLength _antibodyTiterTabWidth;
        private GridLength _labTestingTabWidth;
        private bool _isAddButtonVisible;
        private bool _isNothingLableVisible;

        #endregion

        #region Public Properties

        /// <summary>
        /// These flags are set once from the server's answer. SelectTab and the tab lists read
        /// them.
        /// </summary>
        public bool IsVaccinationViewOnly { get; private set; }
        public bool IsAntiBodyViewOnly { get; private set; }
        public bool IsLabTestViewOnly { get; private set; }

        public bool IsPageBusy
        {
            get { return _isPageBusy; }
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        public double LabelFontSize
        {
            get { return _labelFontSize; }
            set
            {
                _labelFontSize = value;
                NotifyPropertyChanged("LabelFontSize");
            }
        }

        /// <summary>
        /// Each change makes VaccinationView reload its list (callers use ++).
        /// </summary>
        public int ShouldReloadVaccinationResults
        {
            get { return _shouldReloadVaccinationResults; }
            set
            {
                _shouldReloadVaccinationResults = value;
                NotifyPropertyChanged("ShouldReloadVaccinationResults");
            }
        }

        public int ShouldReloadAntibodyTiterResults
        {
            get { return _shouldReloadAntibodyTiterResults; }
            set
            {
                _shouldReloadAntibodyTiterResults = value;
                NotifyPropertyChanged("ShouldReloadAntibodyTiterResults");
            }
        }

        public int ShouldReloadLabTestResults
        {
            get { return _shouldReloadLabTestResults; }
            set
            {
                _shouldReloadLabTestResults = value;
                NotifyPropertyChanged("ShouldReloadLabTestResults");
            }
        }

        public bool VaccinationVisible
        {
            get { return _vaccinationVisible; }
            set
            {
                _vaccinationVisible = value;
                NotifyPropertyChanged("VaccinationVisible");
            }
        }

        public bool AntibodyTiterVisible
        {
            get { return _antibodyTiterVisible; }
            set
            {
                _antibodyTiterVisible = value;
                NotifyPropertyChanged("AntibodyTiterVisible");
            }
        }

        public bool LabTestVisible
        {
            get { return _labTestVisible; }
            set
            {
                _labTestVisible = value;
                NotifyPropertyChanged("LabTestVisible");
            }
        }

        public bool IsVaccinatedTabVisble
        {
            get { return _isVaccinatedTabVisble; }
            set
            {
                _isVaccinatedTabVisble = value;
                NotifyPropertyChanged("IsVaccinatedTabVisble");
            }
        }

        public bool IsAntibodyTiterTabVisble
        {
            get { return _isAntibodyTiterTabVisble; }
            set
            {
                _isAntibodyTiterTabVisble = value;
                NotifyPropertyChanged("IsAntibodyTiterTabVisble");
            }
        }

        public bool IsLabTestingTabVisble
        {
            get { return _isLabTestingTabVisble; }
            set
            {
                _isLabTestingTabVisble = value;
                NotifyPropertyChanged("IsLabTestingTabVisble");
            }
        }

        public Color VaccinationTabColor
        {
            get { return _vaccinationTabColor; }
            set
            {
                _vaccinationTabColor = value;
                NotifyPropertyChanged("VaccinationTabColor");
            }
        }

        public Color AntibodyTiterTabColor
        {
            get { return _antibodyTiterTabColor; }
            set
            {
                _antibodyTiterTabColor = value;
                NotifyPropertyChanged("AntibodyTiterTabColor");
            }
        }

        public Color LabTestingTabColor
        {
            get { return _labTestingTabColor; }
            set
            {
                _labTestingTabColor = value;
                NotifyPropertyChanged("LabTestingTabColor");
            }
        }

        /// <summary>
        /// The shown tabs share the row; a hidden tab's column has no width.
        /// </summary>
        public GridLength VaccinationTabWidth
        {
            get { return _vaccinationTabWidth; }
            set
            {
                _vaccinationTabWidth = value;
                NotifyPropertyChanged("VaccinationTabWidth");
            }
        }

        public GridLength AntibodyTiterTabWidth
        {
            get { return _antibodyTiterTabWidth; }
            set
            {
                _antibodyTiterTabWidth = value;
                NotifyPropertyChanged("AntibodyTiterTabWidth");
            }
        }

        public GridLength LabTestingTabWidth
        {
            get { return _labTestingTabWidth; }
            set
            {
                _labTestingTabWidth = value;
                NotifyPropertyChanged("LabTestingTabWidth");
            }
        }

        public bool IsAddButtonVisible
        {
            get { return _isAddButtonVisible; }
            set
            {
                _isAddButtonVisible = value;
                NotifyPropertyChanged("IsAddButtonVisible");
            }
        }

        public bool IsNothingLableVisible
        {
            get { return _isNothingLableVisible; }
            set
            {
                _isNothingLableVisible = value;
                NotifyPropertyChanged("IsNothingLableVisible");
            }
        }

        public ICommand VaccinationSelectCommand { get; private set; }
        public ICommand AntibodyTiterSelectCommand { get; private set; }
        public ICommand LabTestingSelectCommand { get; private set; }
        public ICommand OnAddNewDetailsClick { get; private set; }

        #endregion

        #region Constructor

        public MedicalHistoryViewModel(MedicalHistoryPage page)
        {
            _page = page;
            // for dynamic UI developement
            LabelFontSize = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en" ? 14 : 12;

            VaccinationSelectCommand = new Command(() => SelectTab(MedicalHistoryType.vaccination));
            AntibodyTiterSelectCommand = new Command(() => SelectTab(MedicalHistoryType.antibodytitertest));
            LabTestingSelectCommand = new Command(() => SelectTab(MedicalHistoryType.testing));
            OnAddNewDetailsClick = new Command(ExecuteOnAddNewDetailsClick);

            IsAddButtonVisible = false;
            IsNothingLableVisible = false;
            // The page stays busy until the view status has loaded.
            IsPageBusy = true;
            _ = LoadViewStatusAsync();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Asks the server which sections the employer shows and which the user holds records of,
        /// then shows the tabs and selects the first one.
        /// </summary>
        private async Task LoadViewStatusAsync()
        {
            try
            {
                var apiConnector = new APIConnector();
                bool isServerReachable = await apiConnector.IsServerReachable();
                if (isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var viewStatus = await apiConnector.GetViewStatusInMedicalHistory();
                    bool hasVaccinations = await apiConnector.GetVaccinatedInfoAsync();
                    bool hasAntibodyTiters = await apiConnector.GetAntibodyTitersInfoAsync();
                    bool hasLabTests = await apiConnector.GetLabTestingInfoAsync();

                    // A null view status counts as every section hidden. Tabs then appear only for
                    // sections with records, and all of them are view-only.
                    bool showVaccination = viewStatus != null && viewStatus.IsVaccinationVisible;
                    bool showAntibodyTiter = viewStatus != null && viewStatus.IsAntibodyTiterVisible;
                    bool showLabTesting = viewStatus != null && viewStatus.IsLabTestingVisible;

                    // A tab is view-only when the employer hides its section but the user holds
                    // records of it. For example, a hidden vaccination section with two
                    // vaccinations still shows the tab, without an add button.
                    IsVaccinationViewOnly = !showVaccination && hasVaccinations;
                    IsAntiBodyViewOnly = !showAntibodyTiter && hasAntibodyTiters;
                    IsLabTestViewOnly = !showLabTesting && hasLabTests;

                    // The tab properties are bound to the UI, so they are set on the main thread.
                    // The view-only flags are set before this block so SelectTab reads their final
                    // values.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsVaccinatedTabVisble = showVaccination || hasVaccinations;
                        IsAntibodyTiterTabVisble = showAntibodyTiter || hasAntibodyTiters;
                        IsLabTestingTabVisble = showLabTesting || hasLabTests;
                        // Visible tabs share the row equally, so two visible tabs take half each.
                        // Zero width collapses a hidden tab.
                        VaccinationTabWidth = IsVaccinatedTabVisble ? GridLength.Star : new GridLength(0);
                        AntibodyTiterTabWidth = IsAntibodyTiterTabVisble ? GridLength.Star : new GridLength(0);
                        LabTestingTabWidth = IsLabTestingTabVisble ? GridLength.Star : new GridLength(0);
                        IsNothingLableVisible = !IsVaccinatedTabVisble && !IsAntibodyTiterTabVisble && !IsLabTestingTabVisble;

                        // The first visible tab is selected in the order vaccination, antibody
                        // titer, lab testing. With none visible, no tab is selected and the add
                        // button stays hidden.
                        if (IsVaccinatedTabVisble)
                        {
                            SelectTab(MedicalHistoryType.vaccination);
                        }
                        else if (IsAntibodyTiterTabVisble)
                        {
                            SelectTab(MedicalHistoryType.antibodytitertest);
                        }
                        else if (IsLabTestingTabVisble)
                        {
                            SelectTab(MedicalHistoryType.testing);
                        }
                        // The lists apply the view-only flags when they reload.
                        ShouldReloadVaccinationResults++;
                        ShouldReloadAntibodyTiterResults++;
                        ShouldReloadLabTestResults++;
                    });
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MedicalHistoryViewModel - LoadViewStatusAsync error : " + ex.ToString());
                Crashes.TrackError(ex);
            }
            finally
            {
                // This can run before the queued main-thread block has applied the tabs.
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Shows one tab's list, marks its button and offers the add button unless the tab is
        /// view-only.
        /// </summary>
        private void SelectTab(MedicalHistoryType tab)
        {
            _selectedTab = tab;
            VaccinationVisible = tab == MedicalHistoryType.vaccination;
            AntibodyTiterVisible = tab == MedicalHistoryType.antibodytitertest;
            LabTestVisible = tab == MedicalHistoryType.testing;

            VaccinationTabColor = TabColor(VaccinationVisible);
            AntibodyTiterTabColor = TabColor(AntibodyTiterVisible);
            LabTestingTabColor = TabColor(LabTestVisible);
            // The page is given the enum's name, for example "antibodytitertest".
            _page.ChangeTabColor(tab.ToString());

            // The add button shows only for the selected tab, and only when that tab is not
            // view-only.
            IsAddButtonVisible = (VaccinationVisible && !IsVaccinationViewOnly)
                || (AntibodyTiterVisible && !IsAntiBodyViewOnly)
                || (LabTestVisible && !IsLabTestViewOnly);
        }

        private static Color TabColor(bool isActive)
        {
            // The colors follow the system's light or dark theme at the moment of the call.
            bool isDark = Application.Current.RequestedTheme == OSAppTheme.Dark;
            string key = isActive
                ? (isDark ? "DarkAppListCellBGColor" : "LightAppWhiteColor")
                : (isDark ? "DarkInActiveTabWhiteColor" : "LightInActiveTabWhiteColor");
            // Each key must name a Color in the application resources, or the cast throws.
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Opens the add page of the selected tab (a null record means add).
        /// </summary>
        private async void ExecuteOnAddNewDetailsClick()
        {
            // This is async void, so nothing awaits it and errors must be caught here.
            try
            {
                if (_selectedTab == MedicalHistoryType.vaccination)
                {
                    await PushPageAsync(new AddVaccinationDetailsPage(null));
                }
                else if (_selectedTab == MedicalHistoryType.antibodytitertest)
                {
                    await PushPageAsync(new AddAntibodyTiterPage(null));
                }
                else if (_selectedTab == MedicalHistoryType.testing)
                {
                    await PushPageAsync(new AddLabTestResultPage(null));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The tabs' lists report here when they cannot reach the server; the three load together,
        /// so one alert at a time is shown.
        /// </summary>
        public void AlertOnMainThread(string message, bool isServerReachable)
        {
            // While an alert is queued or showing, later requests are dropped rather than queued.
            if (_alertVisible)
            {
                return;
            }
            _alertVisible = true;
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The offline message is matched by its text and routed to the connectivity
                    // alert, which uses isServerReachable.
                    if (message.Equals(AppResources.Your_internet_connection_offline))
                    {
                        ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                finally
                {
                    // The flag is cleared even if showing the alert throws, so later alerts are
                    // not blocked.
                    _alertVisible = false;
                }
            });
        }

        #endregion
    }
}
