using System;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models.Generic;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.ViewModels.OfflineSurey;
using RenlaVik.Views.OfflineSurey;
using RenlaVik.Views.WorkMatters.OfflineSurey;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.WorkMatters.OfflineSurey
{
    /// <summary>
    /// The maintenance and server-down screen. The message and the status check (which restarts
    /// the app once the maintenance is over) come from MaintenanceModeViewModel; this screen adds
    /// the help texts kept from the last maintenance details and the offline survey.
    /// </summary>
    public class OfflineSurveyHomeViewModel : MaintenanceModeViewModel
    {
        #region Fields
        private string _titleLbl;
        private string _buttonHeader;
        private string _contactInformationLbl;
        private string _bottomLbl;
        #endregion

        #region Properties
        public string TitleLbl
        {
            get { return _titleLbl; }
            set
            {
                _titleLbl = value;
                NotifyPropertyChanged("TitleLbl");
            }
        }

        public string ButtonHeader
        {
            get { return _buttonHeader; }
            set
            {
                _buttonHeader = value;
                NotifyPropertyChanged("ButtonHeader");
            }
        }

        /// <summary>
        /// The maintenance assistance message in the app's language; a phone number, e-mail or
        /// web address in it can be tapped.
        /// </summary>
        public string ContactInformationLbl
        {
            get { return _contactInformationLbl; }
            set
            {
                _contactInformationLbl = value;
                NotifyPropertyChanged("ContactInformationLbl");
            }
        }

        public string BottomLbl
        {
            get { return _bottomLbl; }
            set
            {
                _bottomLbl = value;
                NotifyPropertyChanged("BottomLbl");
            }
        }

        public string NavigationLogo { get { return LoginPageLogo; } }
        public string OfflineImage { get { return "offlineImage"; } }

        public ICommand TakeSurveyOfflineCommand { get; private set; }
        public ICommand CurrentSystemStatusCommand { get; private set; }
        #endregion

        #region Constructor
        public OfflineSurveyHomeViewModel(bool isServerError, MaintenanceDetailsModel maintenanceDetails)
            : base(isServerError, maintenanceDetails)
        {
            TitleLbl = AppResources.We_will_be_back_soon;
            ButtonHeader = AppResources.Offline_screen_warning;
            BottomLbl = isServerError ? AppResources.We_appreciate_your_patience : null;
            switch (UtilityHelper.DeviceLanguage())
            {
                case LanguageKey.es:
                    ContactInformationLbl = PreferencesHelper.MaintenanceAssistanceMessageES;
                    break;
                case LanguageKey.fr:
                    ContactInformationLbl = PreferencesHelper.MaintenanceAssistanceMessageFR;
                    break;
                default:
                    ContactInformationLbl = PreferencesHelper.MaintenanceAssistanceMessageEN;
                    break;
            }
            TakeSurveyOfflineCommand = new Command(ExecuteTakeSurveyOfflineCommand);
            CurrentSystemStatusCommand = new Command(ExecuteCurrentSystemStatusCommand);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Opens the offline survey over this screen.
        /// </summary>
        private async void ExecuteTakeSurveyOfflineCommand()
        {
            try
            {
                if (Application.Current.MainPage is NavigationPage navigationPage
                    && navigationPage.RootPage is OfflineSurveyHomePage)
                {
                    await navigationPage.PushAsync(new SubOfflineSurveyPage(false));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// With the server back, checks the maintenance state again (the app restarts when it is
        /// over); while the server is still down, opens the status page the last maintenance
        /// details named.
        /// </summary>
        private async void ExecuteCurrentSystemStatusCommand()
        {
            try
            {
                if (await new APIConnector().IsServerReachable())
                {
                    CheckCurrentStatusCommand.Execute(null);
                }
                else if (!string.IsNullOrEmpty(PreferencesHelper.ServerStatusURL))
                {
                    await Browser.OpenAsync(PreferencesHelper.ServerStatusURL, BrowserLaunchMode.SystemPreferred);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion
    }
}
