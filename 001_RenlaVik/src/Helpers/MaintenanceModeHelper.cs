/*
 * Decides whether a maintenance banner should be shown and builds its text. BannerDisplayDetails
 * fetches the maintenance window from the server and converts its Pacific-time start and end to
 * local time. It fills those times into the message for the device language and sets
 * ShouldShowBanner when the window is close or already under way. MaintenanceVisible separately
 * reports whether the offline survey home page is the navigation root.
 */
using RenlaVik.API;
using RenlaVik.Models.Generic;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.ViewModels;
using RenlaVik.Views.WorkMatters.OfflineSurey;
using Microsoft.AppCenter.Crashes;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenlaVik.Helpers
{
    public class MaintenanceModeHelper : BaseViewModel
    {
        /// <summary>
        /// True only when the main page is a NavigationPage whose root page is an
        /// OfflineSurveyHomePage; any other arrangement gives false.
        /// </summary>
        public static bool MaintenanceVisible()
        {
            try
            {
                if (Application.Current.MainPage != null)
                {
                    var navPage = Application.Current.MainPage as NavigationPage;
                    if (navPage!=null && navPage.RootPage != null && navPage.RootPage is OfflineSurveyHomePage)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("MaintenanceModeHelper-MaintenanceVisible exception : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns null when the server or the internet is unreachable, or on any exception.
        /// Otherwise it returns the fetched model, with ShouldShowBanner set to true only under the
        /// two conditions below.
        /// </summary>
        public static async Task<MaintenanceDetailsModel> BannerDisplayDetails()
        {
            bool fromScreen = true;
            try
            {
                DebugLogHelper.Log("MaintenanceModeHelper", "BannerDisplayDetails"," -- Start");
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (fromScreen && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    MaintenanceAPIConnector maintenanceAPIConnector = new MaintenanceAPIConnector();

                    MaintenanceDetailsModel maintenanceDetailsModel = await maintenanceAPIConnector.GetMaintenanceDetails();
                    if(maintenanceDetailsModel !=null && maintenanceDetailsModel.MobAppShow24hrBanner)
                    {
                        // Server times are read as Los Angeles time and converted through UTC to
                        // the device's zone, so a start entered as 22:00 Pacific shows as 01:00 on
                        // a device set to US Eastern time.
                        TimeZoneInfo pstZone = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
                        DateTime serverMaintenanceStartDateTime = TimeZoneInfo.ConvertTimeToUtc(maintenanceDetailsModel.MaintenanceStartDateTime,pstZone);
                        DateTime serverMaintenanceEndDateTime = TimeZoneInfo.ConvertTimeToUtc(maintenanceDetailsModel.MaintenanceEndDateTime,pstZone);
                        DateTime LocalMaintenanceStartDateTime = serverMaintenanceStartDateTime.ToLocalTime();
                        DateTime LocalMaintenanceEndDateTime = serverMaintenanceEndDateTime.ToLocalTime();
                        // TimeSpan.Days truncates, so 23 hours 30 minutes before the start gives 0
                        // and 25 hours gives 1; only 0 passes the check further down.
                        TimeSpan difference = LocalMaintenanceStartDateTime - DateTime.Now;

                        // Gives strings such as "9.05 PM" followed by month/day/year, formatted
                        // with the invariant culture so the AM/PM marker stays in English.
                        string dateTimeFormat = "h.mm tt MM/dd/yyyy";
                        var startDateTimestr = LocalMaintenanceStartDateTime.ToString(dateTimeFormat, CultureInfo.InvariantCulture);
                        var EndDateTimestr = LocalMaintenanceEndDateTime.ToString(dateTimeFormat, CultureInfo.InvariantCulture);

                        var bannerCompleteStr = maintenanceDetailsModel.Message;
                        // Spanish and French use their own message fields and every other language
                        // uses the default one. A null message for the chosen language makes the
                        // Replace calls throw, and the catch turns that into a null result.
                        switch (UtilityHelper.DeviceLanguage()) // Multilingual support added
                        {
                            case LanguageKey.es:
                                {
                                    bannerCompleteStr = maintenanceDetailsModel.MessageEs;
                                    break;
                                }
                            case LanguageKey.fr:
                                {
                                    bannerCompleteStr = maintenanceDetailsModel.MessageFr;
                                    break;
                                }
                            default:
                                {
                                    bannerCompleteStr = maintenanceDetailsModel.Message;
                                    break;
                                }
                        }
                        bannerCompleteStr = bannerCompleteStr.Replace("{[MAINTENANCE_START_DATETIME]}", startDateTimestr);
                        bannerCompleteStr = bannerCompleteStr.Replace("{[MAINTENANCE_END_DATETIME]}", EndDateTimestr);
                        maintenanceDetailsModel.MaintainanceWarningString = bannerCompleteStr;

                        // Shows the banner ahead of the window, while now is before the start and
                        // less than a day remains.
                        if (DateTime.Now < LocalMaintenanceStartDateTime && difference.Days ==0)
                        {
                            maintenanceDetailsModel.ShouldShowBanner =true;
                            return maintenanceDetailsModel;
                        }
                        else if (DateTime.Now > LocalMaintenanceStartDateTime && DateTime.Now < LocalMaintenanceEndDateTime)
                        {
                            maintenanceDetailsModel.ShouldShowBanner =true;
                            return maintenanceDetailsModel;
                        }
                    }
                    // Also reached when the banner flag is off, the window is more than a day away
                    // or the window is over; ShouldShowBanner is then left as the model arrived.
                    return maintenanceDetailsModel;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("MaintenanceModeHelper-BannerDisplayDetails exception : " + ex.ToString());
            }
            return null;
        }
    }
}
