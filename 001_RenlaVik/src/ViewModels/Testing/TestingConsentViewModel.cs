/*
 * Shows a testing consent document fetched from the server in a web view and handles the accept,
 * deny and remind-later buttons. The constructor starts DisplayTestingConsentAsync. That method
 * takes the user name from the signed-in user or the registration model, fetches the consent data,
 * and relies on LoadHtmlContent to build both the HTML and consentUpdateData. All three buttons
 * share one command that dispatches on the button text. Accepting stores the consent in the
 * registration model and moves on to the demographic page without calling the server. Denying
 * posts the consent to the server. Afterwards, navigation depends on whether RegisterUser is null
 * (the page is popped), the SSO flag or a non-registration flow (menu), or otherwise the site key
 * page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views.Registration;
using RenlaVik.Views.Testing;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Testing
{
    public class TestingConsentViewModel : BaseViewModel
    {
        bool _isPageBusy = false;
        HtmlWebViewSource _htmlSource;
        bool _webViewVisible;

        string _consentPageTitle;
        string _consentPageContent;
        string _acceptButtonTitle;
        string _denyButtonTitle;
        string _remindLaterButtonTitle;
        /// <summary>
        /// Starts false, so the remind-later button stays hidden unless the registration model
        /// carries a consent status that allows it.
        /// </summary>
        bool _showRemindMeLater = false;
        /// <summary>
        /// Assigned only by LoadHtmlContent after valid consent data arrives; it stays null if
        /// loading failed.
        /// </summary>
        ConsentUpdateModel consentUpdateData;
        private ConsentDataModel _consentData;
        string _userName;
        RegistrationDataModel _registrationDataModel;  // Properties will be set in Registration Page

        public bool IsPageBusy
        {
            get => _isPageBusy; set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        public HtmlWebViewSource HTMLSource
        {
            get => _htmlSource; set
            {
                _htmlSource = value;
                NotifyPropertyChanged("HTMLSource");
            }
        }

        public bool WebViewVisible
        {
            get => _webViewVisible; set
            {
                _webViewVisible = value;
                NotifyPropertyChanged("WebViewVisible");
            }
        }

        public string ConsentPageTitle
        {
            get => _consentPageTitle; set
            {
                _consentPageTitle = value;
                NotifyPropertyChanged("ConsentPageTitle");
            }
        }

        public string ConsentPageContent
        {
            get => _consentPageContent; set
            {
                _consentPageContent = value;
                NotifyPropertyChanged("ConsentPageContent");
            }
        }

        public string AcceptButtonTitle
        {
            get => _acceptButtonTitle; set
            {
                _acceptButtonTitle = value;
                NotifyPropertyChanged("AcceptButtonTitle");
            }
        }

        public string DenyButtonTitle
        {
            get => _denyButtonTitle; set
            {
                _denyButtonTitle = value;
                NotifyPropertyChanged("DenyButtonTitle");
            }
        }

        public string RemindLaterButtonTitle
        {
            get => _remindLaterButtonTitle; set
            {
                _remindLaterButtonTitle = value;
                NotifyPropertyChanged("RemindLaterButtonTitle");
            }
        }

        public bool ShowRemindMeLater
        {
            get => _showRemindMeLater; set
            {
                _showRemindMeLater = value;
                NotifyPropertyChanged("ShowRemindMeLater");
            }
        }

        /// <summary>
        /// The command parameter must be the pressed Button, because the action is chosen by
        /// comparing its Text with localized resource strings.
        /// </summary>
        public ICommand AcceptDenyRemindLaterClick { get; private set; }

        /// <summary>
        /// registrationData is dereferenced at once, so it must not be null. The consent fetch is
        /// started without being awaited, so the page appears busy with the web view hidden until
        /// it finishes.
        /// </summary>
        public TestingConsentViewModel(RegistrationDataModel registrationData)
        {
            _registrationDataModel = registrationData;
            if (_registrationDataModel.TestingConsentStatus != null)
            {
                ShowRemindMeLater = !_registrationDataModel.TestingConsentStatus.HideRemindMeLater; 
            }

            IsPageBusy = true;
            ConsentPageTitle = AppResources.Covid19_Testing_Consent;
            WebViewVisible = false;
            AcceptDenyRemindLaterClick = new Command(ExecuteOnAcceptDenyRemindLaterClick);
          
            DisplayTestingConsentAsync();
        }

        /// <summary>
        /// Casting the parameter throws if it is not a Button; that error is logged and tracked.
        /// Any text other than Accept and Remind me later is treated as a denial.
        /// </summary>
        private void ExecuteOnAcceptDenyRemindLaterClick(object obj)
        {
            try
            {
                IsPageBusy = true;
                Button btnClick = (Button)obj;
                bool isAccepted = btnClick.Text == AppResources.Accept;

                // Remind me later saves nothing and only navigates, following the same rules used
                // after a denial is saved.
                if (btnClick.Text.Equals(AppResources.Remind_me_later))
                {
                    if (_registrationDataModel.RegisterUser != null)
                    {
                        // SSO users and flows outside registration go to the menu; a non-SSO
                        // registration continues to the site key page.
                        if (_registrationDataModel.RegisterUser.SSOFlag || !_registrationDataModel.IsRegistration)
                        {
                            ((App)Application.Current).ShowMenuPage(false);
                        }
                        else
                        {
                            Application.Current.MainPage = new RegistrationSiteKeyPage(_registrationDataModel);
                        }
                    }
                    else
                    {
                        // A null RegisterUser means this page was pushed onto the stack, so it is
                        // popped on the main thread.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await PopPageAsync();
                        });
                    }
                }
                else {
                    SaveConsentDataAsync(isAccepted);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("TestingConsentPage- ExecuteOnAcceptDenyRemindLaterClick error : " + ex.ToString());
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// consentUpdateData is set only in LoadHtmlContent. If the consent text failed to load,
        /// the assignment to consentUpdateData.TestingConsentAgreement throws and the catch shows
        /// the save error.
        /// </summary>
        private async void SaveConsentDataAsync(bool consentStatus)
        {
            bool flag = true;
            try
            {
                IsPageBusy = true;
                // For example, pressing Accept sets this to true; the value then either travels
                // with the registration model or is posted to the server.
                consentUpdateData.TestingConsentAgreement = consentStatus;


                if (consentStatus)
                {
                    // Save test later in next screen
                    _registrationDataModel.ConsentUpdateList = new List<ConsentUpdateModel>() { consentUpdateData};


                    if (_registrationDataModel.ConsentUpdateList != null && _registrationDataModel.ConsentUpdateList.Count > 0)
                    {
                        // With no registered user the demographic page is pushed onto the current
                        // stack; otherwise it replaces the whole main page.
                        if (_registrationDataModel.RegisterUser == null)
                        {
                            await PushPageAsync(new Views.Testing.TestingDemographicPage(_registrationDataModel));
                        }
                        else
                        {
                            Application.Current.MainPage = new Views.Testing.TestingDemographicPage(_registrationDataModel);
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Error_occurred_while_saving_consent_status_Please_try_again);
                    }
                }
                else
                {
                    // A denial is saved at once, which needs both a reachable server and an
                    // internet connection; failing either only shows the connectivity alert and
                    // stays on the page.
                    bool isServerReachable = await new APIConnector().IsServerReachable();
                    if (flag && isServerReachable)
                    {
                        if (ConnectivityCheck.DoIHaveInternet())
                        {
                            bool isConsentSaved;
                            // During registration the consent is posted with basic authentication;
                            // otherwise the authenticated endpoint is used.
                            if (_registrationDataModel.IsRegistration)
                            {
                                isConsentSaved = await new APIConnector().SaveSignedConsentBasicAuthAsync(consentUpdateData);
                            } else
                            {
                                isConsentSaved = await new APIConnector().SaveSignedConsentAuthenticationAsync(consentUpdateData);
                            }
                            

                            // After a successful save, navigation matches the remind-later path:
                            // pop when there is no registered user, menu for SSO or
                            // non-registration, site key page otherwise.
                            if (isConsentSaved == true)
                            {
                                if (_registrationDataModel.RegisterUser == null)
                                {
                                    MainThread.BeginInvokeOnMainThread(async () =>
                                    {
                                        await PopPageAsync();
                                    });
                                }
                                else
                                {
                                    if (_registrationDataModel.RegisterUser.SSOFlag || !_registrationDataModel.IsRegistration)
                                    {
                                        ((App)Application.Current).ShowMenuPage(false);
                                    }
                                    else
                                    {
                                        Application.Current.MainPage = new RegistrationSiteKeyPage(_registrationDataModel);
                                    }
                                    
                                }
                            } else
                            {
                                AlertOnMainThread(AppResources.Error, AppResources.Error_occurred_while_saving_consent_status_Please_try_again);
                            }
                            
                        }
                        else
                        {
                            ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                        }

                    }
                    else
                    {
                        ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                    }
               }

            }
            catch (System.Exception ex)
            {
                AlertOnMainThread(AppResources.Error, AppResources.Error_occurred_while_saving_consent_status_Please_try_again);
                System.Console.WriteLine("TestingConsentPage- SaveConsentDataAsync error : " + ex.ToString());
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }

        }


        /// <summary>
        /// Dialogs must be shown on the main thread; the alert is queued there and not awaited, so
        /// the caller continues at once.
        /// </summary>
        void AlertOnMainThread(string title, string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
            });
        }

        /// <summary>
        /// If no user is signed in, RegisterUser must be set, because the user name is read from
        /// it; a null there is caught and shows the something-went-wrong alert.
        /// </summary>
        private async void DisplayTestingConsentAsync()
        {
            bool flag = true;
            try
            {
                IsPageBusy = true;

                if (AdminSettings.User != null)
                {
                    _userName = AdminSettings.User.UserName;
                }
                else
                {
                    _userName = _registrationDataModel.RegisterUser.UserName;
                }
                // The device language is sent with the request so the server can return the
                // consent text in that language.
                LanguageKey preferedLanguage = UtilityHelper.DeviceLanguage();

                // An empty user name skips the fetch and falls through to the unable-to-download
                // alert below.
                if (!String.IsNullOrEmpty(_userName))
                {
                    bool isServerReachable = await new APIConnector().IsServerReachable();
                    if (flag && isServerReachable)
                    {
                        if (ConnectivityCheck.DoIHaveInternet())
                        {
                            IsPageBusy = true;
                            _consentData = await new APIConnector().GetConsentBasicAuthAsync(_userName, preferedLanguage);
                            // Only a successful HTML load returns without an alert; missing or
                            // invalid consent data falls through to the alert after this block.
                            if (LoadHtmlContent())
                            {
                                return;
                            } 
                        }
                        else
                        {
                            // When offline, the connectivity alert replaces the consent error
                            // alert, and the page stays with the web view hidden and no onward
                            // navigation.
                            ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                            return;
                        }

                    }
                    else
                    {
                        ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                        return;
                    }
                }

                AlertAndNextActionMainThread(AppResources.Unable_to_download_the_consent_data_Consent_screen_will_be_displayed_later);
            }
            catch (System.Exception ex)
            {
                AlertAndNextActionMainThread(AppResources.Something_went_wrong_Consent_screen_will_be_displayed_later);
                System.Console.WriteLine("TestingConsentPage- DisplayTestingConsentAsync error : " + ex.ToString());
                Crashes.TrackError(ex);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// The button label also acts as the branch flag. Outside registration it is OK and leads
        /// back or to the menu; during registration it reads Remind me later and continues the
        /// registration flow.
        /// </summary>
        void AlertAndNextActionMainThread(string message)
        {
            string buttonText = "OK";
            if (_registrationDataModel.IsRegistration)
            {
                buttonText = AppResources.Remind_me_later;
            }

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, message, buttonText);
                if (buttonText.Equals("OK"))
                {
                    // Outside registration, a pushed page is popped; otherwise the menu is shown
                    // with true, unlike the false passed after a save or a remind-later press.
                    if (_registrationDataModel.RegisterUser == null)
                    {
                        await PopPageAsync();
                    }
                    else
                    {
                        ((App)Application.Current).ShowMenuPage(true);
                    }
                }
                else
                {
                    // The registration branch reads RegisterUser.SSOFlag directly, so during
                    // registration RegisterUser must be set.
                    if (_registrationDataModel.RegisterUser.SSOFlag)
                    {
                        ((App)Application.Current).ShowMenuPage(true);
                    }
                    else
                    {
                        Application.Current.MainPage = new RegistrationSiteKeyPage(_registrationDataModel);
                    }
                }
            });
        }

        /// <summary>
        /// Returns true only when the consent data has a non-empty id and template and the HTML was
        /// built. A non-numeric ConsentId makes long.Parse throw, which is tracked and returns
        /// false, leaving consentUpdateData unchanged.
        /// </summary>
        public bool LoadHtmlContent()
        {
            try
            {
                if ((_consentData != null) &&
                    (!string.IsNullOrEmpty(_consentData.ConsentId)) &&
                    (!string.IsNullOrEmpty(_consentData.Template)))
                {

                    // The default size 14 applies outside iOS; on iOS a tablet uses 16 and any
                    // other idiom uses 38.
                    int fontSize = 14;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            fontSize = 16;
                        }
                        else {
                            fontSize = 38;

                        }
                    }


                    // This is the payload later saved or handed on by SaveConsentDataAsync; the
                    // agreement flag is filled in only when a button is pressed.
                    consentUpdateData = new ConsentUpdateModel
                    {
                        ConsentId = long.Parse(_consentData.ConsentId),
                        ConsentType = _consentData.ConsentType,
                        UserName = _userName
                    };

                    string templateContent = _consentData.Template;
                    // Only an explicit Dark UserAppTheme selects the dark header; Light and
                    // Unspecified both use the light one.
                    if (Application.Current.UserAppTheme == OSAppTheme.Dark)
                    {
                        System.Console.WriteLine("TestingConsentViewModel - LoadHtmlContent - is dark ");
                        templateContent = UtilityHelper.FormatHtmlHeader(true, templateContent, fontSize);
                    }
                    else
                    {
                        templateContent = UtilityHelper.FormatHtmlHeader(false, templateContent, fontSize);
                    }


                    HTMLSource = new HtmlWebViewSource();
                    HTMLSource.Html = templateContent;
                    // The web view becomes visible only here, so it stays hidden after any failed
                    // load.
                    WebViewVisible = true;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return false;
        }

    }

    
}
