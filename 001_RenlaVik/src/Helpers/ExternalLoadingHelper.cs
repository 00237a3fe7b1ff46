/*
 * Opens a URL in an external app only after the user confirms in an alert on the current main
 * page, and shows an error alert when no app can handle it.
 */
using System;
using System.Threading.Tasks;
using RenlaVik.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.Helpers
{
    public class ExternalLoadingHelper
    {
        public ExternalLoadingHelper()
        {
        }

        public static async Task LaunchAsync(string url)
        {
            if (await Launcher.CanOpenAsync(url))
            {
                if (await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                    AppResources.This_request_is_trying_to_open,
                        AppResources.Open_App, AppResources.cancel))
                {
                    // This runs only when the user taps the accept button, because DisplayAlert
                    // then returns true.
                    await Launcher.OpenAsync(url);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Unable_to_open_the_URL, "OK");
            }
        }
    }
}
