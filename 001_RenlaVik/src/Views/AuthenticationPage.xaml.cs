/*
 * Gates the page behind a device biometric prompt and hands off to the view model's password
 * check. Each appearance fetches maintenance details and, on a background task, checks which
 * biometric kind the device has. For any kind other than face, it opens the prompt automatically
 * on the main thread; the button opens it on demand. Outcomes are reported through UpdateActivity,
 * and success or the no-biometrics fallback continues into InvokeVerifyPassword. On iOS, once the
 * automatic prompt has been shown, the _didShowBioMetric flag stops later appearances from
 * repeating the start sequence.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using RenlaVik.Controls;
using RenlaVik.Helpers;
using RenlaVik.Resx;
using RenlaVik.Settings;
using RenlaVik.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    public partial class AuthenticationPage : BaseContentPage
    {
        /// <summary>
        /// Set by the background task in ShowBiometricOnStart before the prompt is queued and never
        /// cleared, so it stays true for the page's lifetime.
        /// </summary>
        bool _didShowBioMetric;

        public AuthenticationPage()
        {
            InitializeComponent();
            this.BindingContext = new AuthenticationViewModel();

            UtilityHelper.IdentifyAuthenticationType();
        }

        protected override void OnAppearing()
        {
            // On iOS, when the flag is set, this returns before both the maintenance fetch and the
            // automatic prompt, so neither runs again on that page instance.
            if (Device.RuntimePlatform == "iOS" && _didShowBioMetric)
            {
                return;
            }

            if (this.BindingContext is AuthenticationViewModel model)
            {
                model.FetchMaintenanceDetails();
            }

            ShowBiometricOnStart();
        }


        private void AuthButton_Clicked(object sender, EventArgs e)
        {
            ShowBioMetric();
        }

        void ShowBiometricOnStart()
        {
            // The biometric type query runs off the UI thread; the prompt itself is marshalled
            // back to the main thread.
            Task.Run(async () =>
            {
                try
                {
                    var fingerprintAuthenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                    // Face authentication is never prompted automatically, so on such devices the
                    // user must tap the button.
                    if (fingerprintAuthenticationType != AuthenticationType.Face)
                    {
                        _didShowBioMetric = true;
                        MainThread.BeginInvokeOnMainThread(ShowBioMetric);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });
        }

        async void ShowBioMetric()
        {
            try
            {
                System.Console.WriteLine("AuthenticationPage - ShowBioMetric - start");
                var isFingerprintAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
                bool appEnablesAuth = PreferencesHelper.IsFingerEnabled;
                // Password verification replaces the prompt only when the device reports no
                // biometrics and the PreferencesHelper setting is also off; if either is true, the
                // prompt is attempted.
                if (!isFingerprintAvailable && !appEnablesAuth)
                {
                    System.Console.WriteLine("AuthenticationPage - ShowBioMetric - Fingerprint not available");
                    await (BindingContext as AuthenticationViewModel).InvokeVerifyPassword();
                    return;
                }

                var authConfig = new AuthenticationRequestConfiguration(AppResources.Authenticate, AppResources.Authenticate_to_access_WorkMatters);
                //IOS specific
                if (Device.RuntimePlatform == "iOS")
                {
                    // On iOS the prompt may offer the system's alternative authentication as well
                    // as the biometric.
                    authConfig.AllowAlternativeAuthentication = true;
                }

                var result = await CrossFingerprint.Current.AuthenticateAsync(authConfig);
                if (result.Authenticated)
                {
                    System.Console.WriteLine("AuthenticationPage - ShowBioMetric - Authenticated");
                    (BindingContext as AuthenticationViewModel).UpdateActivity(true, true);
                    await (BindingContext as AuthenticationViewModel).InvokeVerifyPassword();
                    return;
                }

                // Only these two statuses produce an alert; any other failed status just records
                // the failed attempt further down.
                if (result.Status == FingerprintAuthenticationResultStatus.NotAvailable || result.Status == FingerprintAuthenticationResultStatus.TooManyAttempts)
                {
                    System.Console.WriteLine("AuthenticationPage - ShowBioMetric - NotAvailable");
                    (BindingContext as AuthenticationViewModel).UpdateActivity(false);
                    var authenticationType = AdminSettings.AuthenticationType;
                    // The alert text follows the type stored in AdminSettings, not the result;
                    // none and any unlisted value share the same generic message.
                    switch (authenticationType)
                    {
                        case BiomtericType.none:
                            await DisplayAlert(AppResources.Alert, AppResources.Biometric_try_again, "OK");
                            break;
                        case BiomtericType.touchID:
                            await DisplayAlert(AppResources.Alert, AppResources.Touchid_try_again, "OK");
                            break;
                        case BiomtericType.fingerprint:
                            await DisplayAlert(AppResources.Alert, AppResources.Fingerprint_try_again, "OK");
                            break;
                        case BiomtericType.faceID:
                            await DisplayAlert(AppResources.Alert, AppResources.FaceId_try_again, "OK");
                            break;
                        default:
                            await DisplayAlert(AppResources.Alert, AppResources.Biometric_try_again, "OK");
                            break;
                    }
                    return;
                }

                System.Console.WriteLine("AuthenticationPage - ShowBioMetric - failed to authenticate");
                (BindingContext as AuthenticationViewModel).UpdateActivity(false);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                // The alert is marshalled to the main thread so it is shown there whichever
                // thread reached this method.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    string message = "There is some problem processing authentication. Please check app permissions and try again.";
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                });
            }
        }
    }
}
