/*
 * Runs the app's startup sequence behind a busy indicator and then routes the user to the home
 * flow, the login page, an update prompt or a maintenance screen. The constructor starts
 * CheckAndInitializeAppAsync on a background task without awaiting it. That method checks
 * maintenance mode, reachability and the server's app version before handing over to InitApp on
 * the main thread. InitApp decides the landing page from the saved user. DisplayUpdateAppAlert and
 * VersionNeedUpdate share the cached version response in _versionUpdate, so a declined optional
 * update can re-enter InitApp without another version request.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenlaVik.API;
using RenlaVik.DataBase;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.Generic;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    public class InitialLandingViewModel : BaseViewModel
    {
        private string _statusString;
        private bool _isPageBusy;
        /// <summary>
        /// Set only by CheckAndInitializeAppAsync and read again by InitApp(false), so it stays
        /// null when the version request never ran, for example on no connectivity or during
        /// maintenance.
        /// </summary>
        private VersionUpdateModel _versionUpdate;

        public string StatusString
        {
            get
            {
                return _statusString;
            }
            set
            {
                _statusString = value;
                NotifyPropertyChanged("StatusString");
            }
        }

        public bool IsPageBusy
        {
            get
            {
                return _isPageBusy;
            }
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        /// <summary>
        /// The constructor returns at once with the page busy; the startup check and the
        /// notification-table migration then run concurrently as fire-and-forget work.
        /// </summary>
        public InitialLandingViewModel()
        {
            DebugLogHelper.Log("InitialLandingViewModel", "InitialLandingViewModel", " -- Constructor");
            IsPageBusy = true;
            StatusString = AppResources.Initialising_WorkMatters;
            // Not awaited, so exceptions must be caught inside CheckAndInitializeAppAsync; any UI
            // work it does is marshalled back to the main thread.
            Task.Run(async () => { await CheckAndInitializeAppAsync(); });
            MigrateDB();
        }

        /// <summary>
        /// Marshals to the main thread because it is called from the background startup task;
        /// clearing IsPageBusy first hides the spinner behind the alert.
        /// </summary>
        public void DisplayUpdateAppAlert(bool isCompulsaryUpdate)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
				IsPageBusy = false;
				if (isCompulsaryUpdate)
				{
					// A compulsory update offers only one button, so the user cannot dismiss it
					// without being sent to the store.
					await Application.Current.MainPage.DisplayAlert(AppResources.Update_WorkMatters, AppResources.Your_app_version_is_out_of_date, AppResources.Update);
					OpenStorePage();
				}

				else
				{
					var action = await Application.Current.MainPage.DisplayAlert(AppResources.Update_WorkMatters, AppResources.Your_app_version_is_out_of_date, AppResources.Update, AppResources.cancel);
					if (action)
					{
						OpenStorePage();
					}
					else
					{
						// Cancelling an optional update continues startup as a non-initial launch;
						// InitApp then re-blocks only when the cached response says the update is
						// compulsory, so an optional prompt is not shown twice.
						InitApp(false);
					}
				}
			});
        }

        /// <summary>
        /// Decides where the user lands once startup checks allow it. With isInitialLaunch false it
        /// first repeats the maintenance check and the compulsory-version check, because the caller
        /// here is the optional-update path. A saved non-SSO user goes straight to the home flow. A
        /// saved SSO user does too, unless AdminSettings.SSOLogout is set; in that case the saved
        /// details are cleared and the login page is shown. Without a saved user id, the login page
        /// is shown.
        /// </summary>
        public async void InitApp(bool isInitialLaunch)
		{
			bool isValid = true;
			try
			{
				DebugLogHelper.Log("InitialLandingViewModel", "InitApp", " -- Start");
				bool serverCheckPass = await new APIConnector().IsServerReachable();
				if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
				{
					if (!isInitialLaunch)
					{
						MaintenanceDetailsModel maintenanceDetailsModel = await new MaintenanceAPIConnector().GetMaintenanceDetails();
						if (maintenanceDetailsModel != null && maintenanceDetailsModel.MobAppMaintenanceModeOn)
						{
							((App)Application.Current).ServerErrorShowMaintenance(false, maintenanceDetailsModel);
							return;
						}
						try
						{
							// Only a compulsory update stops here. For example, cached AppVersion
							// "3.2" against installed "3.1" with IsAppUpdateCompulsory false falls
							// through to the login routing.
							if (_versionUpdate != null && !string.IsNullOrEmpty(_versionUpdate.AppVersion) && _versionUpdate.IsAppUpdateCompulsory && VersionNeedUpdate(_versionUpdate.AppVersion))
							{
								DisplayUpdateAppAlert(_versionUpdate.IsAppUpdateCompulsory);
								return;
							}
						}

						catch (Exception ex)
						{
							// A version string with a non-numeric part makes VersionNeedUpdate
							// throw; catching it here lets startup continue instead of aborting
							// InitApp.
							Crashes.TrackError(ex);
						}
					}
					((App)Application.Current).IsSecurityChangeUpdate = LoginSessionHandler.IsVersionBeforeSecurityChange();
					// Runs before the saved user is read, so any data migration for the new
					// version is already applied when the user details are loaded.
					LoginSessionHandler.UpdateAppDataForNewVersion();
					((App)Application.Current).IsFromBackGroundiOS = false;
					UserModel userDetails = new PreferencesHelper().GetUserDetails();

					// An empty or null UserId counts as no saved login and falls through to the
					// login page.
					if (userDetails != null && userDetails.UserId != null && userDetails.UserId != "")
					{
						// Open HomePage if savedLogin User is nonSSO
						if (!userDetails.SSOFlag)
						{
							((App)Application.Current).OnSuccessfulLogin(userDetails, true, true);
							return;
						}
						else
						{
							if (AdminSettings.SSOLogout)
							{
								// The SSO session is dropped, and control falls through to show
								// the login page instead of returning.
								await ((App)Application.Current).ClearUserDetails();
							}
							else
							{
								((App)Application.Current).OnSuccessfulLogin(userDetails, true, true);
								return;
							}
						}
					}
					Application.Current.MainPage = new LoginPage();
				}
				else
				{
					ConnectivityCheck.DisplayNoConnectivityAlert(serverCheckPass);
				}
			}

			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

        private async void MigrateDB()
        {
            await DBMigrationHandler.MigrateOldNotificationTable();
        }

        /// <summary>
        /// Maintenance is checked before reachability, so a maintenance response stops startup even
        /// before the server check. In every case that does not return early, including a caught
        /// exception or the no-connectivity alert, control still ends in InitApp(true) on the main
        /// thread.
        /// </summary>
        private async Task CheckAndInitializeAppAsync()
        {
            bool isValid = true;
            try
            {
                DebugLogHelper.Log("InitialLandingViewModel", "CheckAndInitializeAppAsync", " -- Start");
                #region Maintenance

                MaintenanceDetailsModel maintenanceDetailsModel = await new MaintenanceAPIConnector().GetMaintenanceDetails();
                if (maintenanceDetailsModel != null && maintenanceDetailsModel.MobAppMaintenanceModeOn)
                {
                    ((App)Application.Current).ServerErrorShowMaintenance(false, maintenanceDetailsModel);
                    return;
                }

                #endregion

                bool serverCheckPass = await new APIConnector().IsServerReachable();
                if (isValid && serverCheckPass && ConnectivityCheck.DoIHaveInternet())
                {
                    _versionUpdate = await new APIConnector().GetAppVersionAndUpdateStatusAsync();

                    // Unlike InitApp, any newer major or minor version prompts here, compulsory or
                    // not.
                    if (_versionUpdate != null && !string.IsNullOrEmpty(_versionUpdate.AppVersion) && VersionNeedUpdate(_versionUpdate.AppVersion))
                    {
                        DisplayUpdateAppAlert(_versionUpdate.IsAppUpdateCompulsory);
                        return;
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(serverCheckPass);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            // InitApp touches pages and the Application object, so it must run on the main thread
            // rather than on the Task.Run thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                InitApp(true);
            });
        }

        /// <summary>
        /// Any runtime platform other than "iOS" is sent to the Android store page.
        /// </summary>
        public static void OpenStorePage()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                OpenBrowser("https://apps.apple.com/us/app/id0000000000");
            }
            else
            {
                OpenBrowser("https://play.google.com/store/apps/details?id=com.example.workmatters");
            }
        }

        /// <summary>
        /// async void, so any failure to launch the external browser is logged to the console here
        /// and never reaches the caller.
        /// </summary>
        private static async void OpenBrowser(string url)
        {
            try
            {
                await Browser.OpenAsync(url, BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Open Broser Error - " + ex.ToString());
            }
        }

        /// <summary>
        /// Compares only the first two dot-separated parts as integers; any third part is ignored.
        /// For example, installed "2.3.9" against server "2.4.0" gives 3 &lt; 4, so true; "2.4.1"
        /// against "2.4.9" gives false; "3" against "3.1" has fewer than two parts and gives false.
        /// A non-numeric part makes Convert.ToInt32 throw FormatException to the caller.
        /// </summary>
        private bool VersionNeedUpdate(string serverFullVersion)
        {
            // This sets the culture for the whole calling thread, not just for this comparison.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            var currentVersion = VersionTracking.CurrentVersion.Split('.').ToList();
            var serverVersion = serverFullVersion.Split('.').ToList();


            if (currentVersion.Count > 1 && serverVersion.Count > 1)
            {
                if (Convert.ToInt32(currentVersion[0]) < Convert.ToInt32(serverVersion[0]) || (Convert.ToInt32(currentVersion[0]) == Convert.ToInt32(serverVersion[0]) && Convert.ToInt32(currentVersion[1]) < Convert.ToInt32(serverVersion[1])))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
