/*
 * Decides, while the app sits on a maintenance screen, whether server maintenance is still
 * running, and either shows a warning or restarts the app's normal startup. The constructor shows
 * a fixed server-error text when told the server failed. Otherwise it runs the same check that the
 * status command repeats later. That check confirms the server and the internet are reachable,
 * fetches maintenance details when none were handed in, and converts the announced window to
 * device-local time for the warning. When no maintenance is active, or the check throws, it clears
 * the navigation stack and re-initialises the app.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using RenlaVik.API;
using RenlaVik.Helpers;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Views;
using RenlaVik.Views.OfflineSurey;
using Xamarin.Forms;
using RenlaVik.Models.Generic;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace RenlaVik.ViewModels.OfflineSurey
{
    public class MaintenanceModeViewModel : BaseViewModel
    {
        string _maintainanceWarningString;

        public string MaintainanceWarningString
        {
            get { return _maintainanceWarningString; }
            set
            {
                _maintainanceWarningString = value;
                NotifyPropertyChanged("MaintainanceWarningString");
            }
        }

        bool _warningVisible;

        public bool WarningVisible
        {
            get { return _warningVisible; }
            set
            {
                _warningVisible = value;
                NotifyPropertyChanged("WarningVisible");
            }
        }

        bool _isPageBusy;

        public bool IsPageBusy
        {
            get { return _isPageBusy; }
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        double _labelFontSize;

        public double LabelFontSize
        {
            get { return _labelFontSize; }
            set
            {
                _labelFontSize = value;
                NotifyPropertyChanged("LabelFontSize");
            }
        }

        public ICommand CheckCurrentStatusCommand { private set; get; }
        public ICommand TakeOfflineSurveyClickCommand { private set; get; }
        /// <summary>
        /// maintenanceDetails may be null; it is only used when IsServerError is false, and a null
        /// value makes the first check fetch details from the server.
        /// </summary>
        public MaintenanceModeViewModel(bool IsServerError, MaintenanceDetailsModel maintenanceDetails)
        {
            WarningVisible = false;

            // for dynamic UI developement
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en")
            {
                LabelFontSize = 18;
            }
            else
            {
                LabelFontSize = 16;
            }

            CheckCurrentStatusCommand = new Command(ExecuteCheckCurrentStatusCommandClicked);

            if (IsServerError)
            {
                //Problem with Site server
                ServerErrorWarning();
            }
            else
            {
                // An async void method runs synchronously up to its first await, so the command
                // below is assigned only after the check has started, and the constructor does not
                // wait for the rest of it.
                FetchMaintenanceDetailsAsync(maintenanceDetails);
            }
            TakeOfflineSurveyClickCommand = new Command<object>(ExecuteTakeOfflineSurveyClickCommand);
        }

        /// <summary>
        /// Opens the offline survey only when the main page is a navigation page whose root is the
        /// maintenance page; in any other state the tap does nothing, and navigation errors go to
        /// crash reporting.
        /// </summary>
        async void ExecuteTakeOfflineSurveyClickCommand(object obj)
        {
            try
            {
                if (App.Current.MainPage is NavigationPage mainNavigationPage
                    && mainNavigationPage.Navigation.NavigationStack.Count > 0
                    && mainNavigationPage.Navigation.NavigationStack[0] is MaintenanceModePage)
                {
                    await mainNavigationPage.Navigation.PushAsync(new SubOfflineSurveyPage(false));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Passing null forces a fresh fetch of maintenance details instead of reusing the ones
        /// given to the constructor.
        /// </summary>
        void ExecuteCheckCurrentStatusCommandClicked()
        {
            FetchMaintenanceDetailsAsync(null);
        }

        async void FetchMaintenanceDetailsAsync(MaintenanceDetailsModel maintenanceDetails)
        {
            bool isAllowed = true;
            try
            {
                DebugLogHelper.Log("MaintenanceModeViewModel", "FetchMaintenanceDetailsAsync", " -- Start");
                IsPageBusy = true;
                bool serverReacheble = await new APIConnector().IsServerReachable();
                // Both the server probe and the device connectivity test must pass; otherwise the
                // alert below runs with the probe result, and the method returns without
                // re-initialising the app.
                if (isAllowed & serverReacheble && ConnectivityCheck.DoIHaveInternet())
                {
                    WarningVisible = false;
                    if (maintenanceDetails == null)
                        maintenanceDetails = await new MaintenanceAPIConnector().GetMaintenanceDetails();
                    // A null result or a switched-off flag skips the warning and falls through to
                    // the app restart at the end.
                    if (maintenanceDetails != null && maintenanceDetails.MobAppMaintenanceModeOn)
                    {
                        //Alert User - Maintenance Mode 
                        TimeZoneInfo zoneInfo = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");

                        // The stored times are read as Los Angeles wall-clock times, converted to
                        // UTC and then to the device zone; for example 9.00 PM Pacific in summer
                        // (UTC-7) becomes 04.00 UTC the next day and shows as 5.00 AM on a UTC+1
                        // device.
                        DateTime maintenanceStartDateTimeUTC = TimeZoneInfo.ConvertTimeToUtc(maintenanceDetails.MaintenanceStartDateTime, zoneInfo);

                        DateTime maintenanceEndDateTimeUTC = TimeZoneInfo.ConvertTimeToUtc(maintenanceDetails.MaintenanceEndDateTime, zoneInfo);

                        DateTime maintenanceStartDateTime = maintenanceStartDateTimeUTC.ToLocalTime();

                        DateTime maintenanceEndDateTime = maintenanceEndDateTimeUTC.ToLocalTime();

                        // Invariant culture keeps the AM/PM marker and the dot between hours and
                        // minutes fixed whatever the device language, e.g. "5.00 AM" followed by
                        // month/day/year.
                        String dateTimeFormat = "h.mm tt MM/dd/yyyy";
                        string startdatetimeString = maintenanceStartDateTime.ToString(dateTimeFormat, CultureInfo.InvariantCulture);
                        string endDatetimeString = maintenanceEndDateTime.ToString(dateTimeFormat, CultureInfo.InvariantCulture);
                        string betweenDateString = startdatetimeString + " " + AppResources.to + " " + endDatetimeString;

                        string firstWarning = AppResources.Site_Maintenance_Notice + " ";
                        string lastWarning = ". " + AppResources.We_appreciate_your_patience;
                        MaintainanceWarningString = firstWarning + betweenDateString + lastWarning;
                        WarningVisible = true;
                        // Leaving here keeps the user on the maintenance page; the finally block
                        // still clears the busy flag.
                        return;
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(serverReacheble);
                    return;
                }
            }
            catch (Exception ex)
            {
                // After an exception the method does not return, so control passes through the
                // finally block and reaches the app restart below.
                Crashes.TrackError(ex);
                Console.WriteLine("FetchMaintenanceDetailsAsync exception : " + ex.ToString());

            }
            finally
            {
                IsPageBusy = false;
            }
            ((App)App.Current).MakeAppNavStackNull();
            ((App)App.Current).InitApp();
        }

        void ServerErrorWarning()
        {
            this.MaintainanceWarningString = AppResources.MaintainanceWarningString;
            this.WarningVisible = true;
        }

        /// <summary>
        /// Shows an alert from any thread by posting it to the UI thread, without waiting for it to
        /// close.
        /// </summary>
        void AlertOnMainThread(string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                //invoked on main thread
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
            });
        }
    }
}
