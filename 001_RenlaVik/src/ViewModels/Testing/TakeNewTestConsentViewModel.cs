/*
 * Drives the consent screen shown before a new test is taken. The constructor marks the page busy,
 * sets the title, binds the button command and starts an unawaited load of consent data for the
 * signed-in user in the device language. If the server is reachable and the device is online, the
 * returned template is wrapped into HTML for a web view, which is then shown. Otherwise an alert
 * appears, and except for the offline case the page is popped. Pressing Accept pushes the
 * demographic page, and any other button pops this one.
 */
using System;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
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
    public class TakeNewTestConsentViewModel : BaseViewModel
    {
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
        HtmlWebViewSource _htmlSource;
        public HtmlWebViewSource HTMLSource
        {
            get { return _htmlSource; }
            set
            {
                _htmlSource = value;
                NotifyPropertyChanged(nameof(HTMLSource));
            }
        }
        bool _webViewVisible;
        public bool WebViewVisible
        {
            get { return _webViewVisible; }
            set
            {
                _webViewVisible = value;
                NotifyPropertyChanged("WebViewVisible");
            }
        }
        string _consentPageTitle;
        public string ConsentPageTitle
        {
            get { return _consentPageTitle; }
            set
            {
                _consentPageTitle = value;
                NotifyPropertyChanged("ConsentPageTitle");
            }
        }
        string _consentPageContent;
        public string ConsentPageContent
        {
            get { return _consentPageContent; }
            set
            {
                _consentPageContent = value;
                NotifyPropertyChanged("ConsentPageContent");
            }
        }
        string _acceptButtonTitle;
        public string AcceptButtonTitle
        {
            get { return _acceptButtonTitle; }
            set
            {
                _acceptButtonTitle = value;
                NotifyPropertyChanged("AcceptButtonTitle");
            }
        }
        string _denyButtonTitle;
        public string DenyButtonTitle
        {
            get { return _denyButtonTitle; }
            set
            {
                _denyButtonTitle = value;
                NotifyPropertyChanged("DenyButtonTitle");
            }
        }
        string _remindLaterButtonTitle;
        public string RemindLaterButtonTitle
        {
            get { return _remindLaterButtonTitle; }
            set
            {
                _remindLaterButtonTitle = value;
                NotifyPropertyChanged("RemindLaterButtonTitle");
            }
        }

        /// <summary>
        /// Filled by DisplayTestingConsentAsync and read by LoadHtmlContent. It stays null until
        /// the fetch returns.
        /// </summary>
        ConsentDataModel _consentData;

        public ICommand AcceptCancelClick { private set; get; }

        /// <summary>
        /// The loading call is async void, so the constructor returns before any consent data
        /// arrives. IsPageBusy stays true until that call's finally block clears it.
        /// </summary>
        public TakeNewTestConsentViewModel()
        {
            IsPageBusy = true;
            ConsentPageTitle = AppResources.Covid19_Testing_Consent;
            WebViewVisible = false;

            AcceptCancelClick = new Command(ExecuteOnAcceptCancelClick);

            DisplayTestingConsentAsync();
        }

        /// <summary>
        /// The command parameter must be the pressed Button. Any other object makes the cast throw,
        /// and the catch below logs that. The choice compares the button's text with the localized
        /// Accept string, so every other button, such as deny or remind later, pops the page.
        /// </summary>
        async void ExecuteOnAcceptCancelClick(object obj)
        {
            try
            {
                var button = (Button)obj;
                if (button.Text == AppResources.Accept)
                {
                    await PushPageAsync(new TestResultDemographicPage());
                }
                else
                {
                    // Only the pop is dispatched to the main thread. The push above runs on the
                    // caller's thread.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await PopPageAsync();
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("TestingConsentPage- ExecuteOnAcceptDenyRemindLaterClick error : " + ex.ToString());
                Crashes.TrackError(ex);
            }
            finally
            {
                // Runs on every path, so the busy flag is cleared after navigation as well as
                // after errors.
                IsPageBusy = false;
            }
        }

        async void DisplayTestingConsentAsync()
        {
            bool isReachable = true;
            try
            {
                string userName = null;
                if (AdminSettings.User != null) 
                {
                    userName = AdminSettings.User.UserName;
                }

                LanguageKey preferedLanguage = UtilityHelper.DeviceLanguage();
                // Without a user name the network is never contacted, and control drops to the
                // generic failure alert below.
                if (!string.IsNullOrEmpty(userName))
                {
                    isReachable = await new APIConnector().IsServerReachable();
                    // Reached only after the server check. The else branch handles an unreachable
                    // server or a missing connection, and passes isReachable so the connectivity
                    // alert can tell the two apart.
                    if (isReachable && ConnectivityCheck.DoIHaveInternet())
                    {
                        IsPageBusy = true;
                        _consentData = await new APIConnector().GetConsentBasicAuthAsync(userName, preferedLanguage);
                        var isSuccessful = LoadHtmlContent();
                         // Only a successful load returns here. If LoadHtmlContent returns false
                         // because the data is missing or incomplete, control falls through to the
                         // download failure alert.
                         if (isSuccessful){
                            return;
                         }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Your_internet_connection_offline, isReachable);
                        return;
                    }
                }
                AlertOnMainThread(AppResources.Error, AppResources.Failed_to_download_the_consent_data_Please_try_again_later);
            }
            catch (Exception ex)
            {
                Console.WriteLine("TestingConsentPage- DisplayTestingConsentAsync error : " + ex.ToString());
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// The offline message goes to ConnectivityCheck's own alert, and the page stays open. Any
        /// other message is shown on the application's main page, and the page is popped once the
        /// user dismisses the alert.
        /// </summary>
        void AlertOnMainThread(string title, string message, bool isServerReachable = true)
        {
            if (message.Equals(AppResources.Your_internet_connection_offline))
            {
                ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                return;
            }
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, "OK");
                await this.PopPageAsync();
            });
        }


        public bool LoadHtmlContent()
        {
            try
            {
                // The consent is rendered only when both ConsentId and Template are non-empty.
                // Otherwise the method returns false.
                if (_consentData != null && !string.IsNullOrEmpty(_consentData.ConsentId) && !string.IsNullOrEmpty(_consentData.Template))
                {
                    HTMLSource = new HtmlWebViewSource();
                    // The font size is 14 on every non-iOS platform. On iOS it is 16 for a tablet
                    // and 38 for a phone, so an iPhone gets 38.
                    int fontSize = 14;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            fontSize = 16;
                        }
                        else
                        {
                            fontSize = 38;
                        }
                    }
                    var html = _consentData.Template;
                    // Reads the app-level UserAppTheme rather than the system theme. Any value
                    // other than Dark, including Unspecified, uses light formatting.
                    if(Application.Current.UserAppTheme == OSAppTheme.Dark){
                        Console.WriteLine("TakeNewTestConsentViewModel - LoadHtmlContent - is dark ");
                        html = UtilityHelper.FormatHtmlHeader(true, html, fontSize);
                    } else {
                        html = UtilityHelper.FormatHtmlHeader(false, html, fontSize);
                    }

                    // This replaces the source created above. WebViewVisible is set only after the
                    // formatted HTML has been assigned.
                    HTMLSource = new HtmlWebViewSource();
                    HTMLSource.Html = html;
                    WebViewVisible = true;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failure while formatting is tracked and the method returns false, which makes
                // DisplayTestingConsentAsync show the failure alert.
                Crashes.TrackError(ex);
            }
            return false;
        }

    }
}
