using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// View model for the help page: the help text the user's employer set up on the server, in
    /// the app's language when the employer wrote one for it.
    /// </summary>
    public class HelpAppViewModel : BaseViewModel
    {
        #region --Interface Properties--

        private HtmlWebViewSource _helpHTMLSource;
        public HtmlWebViewSource HelpHTMLSource
        {
            get => _helpHTMLSource;
            set
            {
                _helpHTMLSource = value;
                NotifyPropertyChanged("HelpHTMLSource");
            }
        }

        private bool _helpWebViewVisible;
        public bool HelpWebViewVisible
        {
            get => _helpWebViewVisible;
            set
            {
                _helpWebViewVisible = value;
                NotifyPropertyChanged("HelpWebViewVisible");
            }
        }

        #endregion

        #region --Constructor--

        public HelpAppViewModel()
        {
            // Not awaited: the text shows once the server has answered.
            LoadHelpConfigurationAsync();
        }

        #endregion

        #region --Methods--

        private async Task LoadHelpConfigurationAsync()
        {
            try
            {
                // The server check is awaited first, and its result tells the no-connectivity
                // alert which of the two checks failed.
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    var helpConfig = await new APIConnector().GetHelpConfigurationAsync(AdminSettings.User?.EmployerId);
                    if (helpConfig != null)
                    {
                        string help = helpConfig.Help;
                        var language = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
                        // Spanish or French text is used only when the employer filled it in. Any
                        // other language, or an empty translation, falls back to the default Help
                        // text.
                        if (language == LanguageKey.es.ToString() && !string.IsNullOrEmpty(helpConfig.HelpES))
                        {
                            help = helpConfig.HelpES;
                        }
                        else if (language == LanguageKey.fr.ToString() && !string.IsNullOrEmpty(helpConfig.HelpFR))
                        {
                            help = helpConfig.HelpFR;
                        }
                        HelpHTMLSource = new HtmlWebViewSource { Html = help };
                        // A null or empty text hides the web view and shows No data found instead.
                        HelpWebViewVisible = !string.IsNullOrEmpty(help);
                        if (!HelpWebViewVisible)
                        {
                            AlertOnMainThread(AppResources.No_data_found);
                        }
                    }
                    else
                    {
                        // A null configuration gets a generic error, unlike a configuration whose
                        // text is empty.
                        AlertOnMainThread(AppResources.Something_went_wrong);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
            }
            catch (Exception ex)
            {
                // Errors are only reported, so the page stays blank with no alert.
                Crashes.TrackError(ex);
            }
        }

        private void AlertOnMainThread(string message)
        {
            // The alert is queued on the main thread so it works from whichever thread the load
            // resumes on.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
            });
        }

        #endregion
    }
}
