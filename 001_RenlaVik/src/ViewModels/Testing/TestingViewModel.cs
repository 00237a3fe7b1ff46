using System;
using System.Globalization;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views.Testing;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Testing
{
    /// <summary>
    /// View model of the testing page: its two tabs (the test results and the tests taken), the
    /// counters that make each tab's view reload, and the alerts those views send up.
    /// </summary>
    public class TestingViewModel : BaseViewModel
    {
        #region Fields

        private TestingPage _page;
        private bool _trIsVisible;
        private bool _isTabVisble;
        private int _shouldReloadTakeNewTest;
        private int _shouldReloadTestResults;
        private double _labelFontSize;
        /// <summary>
        /// Both tabs may report the same problem at once; while an alert is open later ones are
        /// dropped.
        /// </summary>
        private bool _alertVisible;

        #endregion

        #region Properties

        /// <summary>
        /// True while the test results tab is shown, false on the new test tab.
        /// </summary>
        public bool TRIsVisible
        {
            get { return _trIsVisible; }
            set
            {
                _trIsVisible = value;
                NotifyPropertyChanged("TRIsVisible");
            }
        }

        /// <summary>
        /// The new test tab is offered once the user has agreed to the employer's testing package.
        /// </summary>
        public bool IsTabVisble
        {
            get { return _isTabVisble; }
            set
            {
                _isTabVisble = value;
                NotifyPropertyChanged("IsTabVisble");
            }
        }

        /// <summary>
        /// Bound to TakeNewTestView: a change reloads its list; 0 restarts it from the first item.
        /// </summary>
        public int ShouldReloadTakeNewTest
        {
            get { return _shouldReloadTakeNewTest; }
            set
            {
                _shouldReloadTakeNewTest = value;
                NotifyPropertyChanged("ShouldReloadTakeNewTest");
            }
        }

        /// <summary>
        /// Bound to TestResultsView: a change reloads the results from the first one.
        /// </summary>
        public int ShouldReloadTestResults
        {
            get { return _shouldReloadTestResults; }
            set
            {
                _shouldReloadTestResults = value;
                NotifyPropertyChanged("ShouldReloadTestResults");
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

        #endregion

        #region Commands

        public ICommand TRSelectCommand { get; private set; }
        public ICommand NTSelectCommand { get; private set; }
        public ICommand OnAddNewTaskClick { get; private set; }

        #endregion

        /// <summary>
        /// Opens on the test results tab; the results load as soon as the page binds the counter.
        /// </summary>
        public TestingViewModel(TestingPage page)
        {
            _page = page;

            // for dynamic UI developement
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en")
            {
                LabelFontSize = 18;
            }
            else
            {
                LabelFontSize = 16;
            }

            TRSelectCommand = new Command(ExecuteTRSelectCommand);
            NTSelectCommand = new Command(ExecuteNTSelectCommand);
            OnAddNewTaskClick = new Command(ExecuteOnAddNewTaskClick);

            TRIsVisible = true;
            _page.ChangeTabColor(true);
            ShouldReloadTestResults = 1;
            CheckTestingPackageAgreementAsync();
        }

        #region Command actions

        private void ExecuteTRSelectCommand()
        {
            TRIsVisible = true;
            _page.ChangeTabColor(true);
            ShouldReloadTestResults += 1;
        }

        private void ExecuteNTSelectCommand()
        {
            TRIsVisible = false;
            _page.ChangeTabColor(false);
            ShouldReloadTakeNewTest += 1;
        }

        /// <summary>
        /// A new test kit is registered after the testing consent is accepted again.
        /// </summary>
        private async void ExecuteOnAddNewTaskClick()
        {
            try
            {
                await PushPageAsync(new TestingResultConsentPage());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Asks the server whether the user agreed to the testing package; the new test tab stays
        /// hidden when not, or when the server cannot be reached.
        /// </summary>
        private async void CheckTestingPackageAgreementAsync()
        {
            try
            {
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    EmployeePackageAgreementParams agreementParams = new EmployeePackageAgreementParams
                    {
                        UserName = AdminSettings.User.UserName,
                        Rolename = AdminSettings.User.RoleName,
                        Employername = AdminSettings.User.Employer
                    };
                    IsTabVisble = await new APIConnector().EmployeePackageAgreementAsync(agreementParams);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// After a new test kit is registered: restarts the new test list from its first item, so
        /// the new testing key is listed when the page shows again. The value passes through -1
        /// (which the view does not reload on), so it changes also when it is already 0.
        /// </summary>
        public void ResetTakeNewTestValues()
        {
            ShouldReloadTakeNewTest = -1;
            ShouldReloadTakeNewTest = 0;
        }

        /// <summary>
        /// The alerts of the two tab views. The offline message goes to the shared connectivity
        /// alert; any other is shown with an OK button.
        /// </summary>
        public void AlertOnMainThread(string message, bool isServerReachable)
        {
            if (message.Equals(AppResources.Your_internet_connection_offline))
            {
                ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                return;
            }
            if (!_alertVisible)
            {
                _alertVisible = true;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                    _alertVisible = false;
                });
            }
        }

        #endregion
    }
}
