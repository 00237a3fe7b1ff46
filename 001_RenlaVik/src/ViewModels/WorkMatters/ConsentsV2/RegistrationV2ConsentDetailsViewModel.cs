/*
 * Backs a page that shows one registration consent's HTML text and lets the user mark it as
 * accepted, remind me later or declined. The constructor wires the commands and starts
 * LoadUIContents, which copies the consent's title, flags and HTML into bindable properties and
 * reveals the web view after a short delay. The three check properties are kept mutually exclusive
 * through their Update methods, and every change is written straight back onto the consent model
 * passed in, so the caller sees the user's choice on that same object. Leaving goes through
 * ExecuteBackButtonCommand, which stops the user until a status is marked and asks for
 * confirmation before a decline of a known consent type is accepted.
 */
using System;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views.WorkMatters.ConsentsV2;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.WorkMatters.ConsentsV2
{
    public class RegistrationV2ConsentDetailsViewModel:BaseViewModel
    {
        private string _consentTitle;
        private HtmlWebViewSource _htmlSource;


        private bool _isAcceptChecked;
        private bool _isRemindMeLaterChecked;
        private bool _isDeclineChecked;
        private bool _showRemindMeLater;
        private bool _showDecline;

        private bool _isWebViewVisible;

        /// <summary>
        /// The consent passed to the constructor; its IsCheck flags are updated in place as the
        /// user toggles choices, so it holds the result when this page is popped.
        /// </summary>
        private RegistrationConsentModel _consent;

        #region Public Properties

        public string ConsentTitle
        {
            get => _consentTitle;
            set
            {
                _consentTitle = value;
                NotifyPropertyChanged(nameof(ConsentTitle));
            }
        }

        public HtmlWebViewSource HTMLSource
        {
            get => this._htmlSource;
            set
            {
                this._htmlSource = value;
                this.NotifyPropertyChanged(nameof(this.HTMLSource));
            }
        }


        public bool IsAcceptChecked
        {
            get => _isAcceptChecked;
            set
            {
                _isAcceptChecked = value;
                NotifyPropertyChanged(nameof(IsAcceptChecked));
                // Runs after notification so that, when this choice becomes true, the other two
                // are cleared; see UpdateAcceptStatus.
                UpdateAcceptStatus(_isAcceptChecked);
            }
        }

        public bool IsRemindMeLaterChecked
        {
            get => _isRemindMeLaterChecked;
            set
            {
                _isRemindMeLaterChecked = value;
                NotifyPropertyChanged(nameof(IsRemindMeLaterChecked));
                UpdateRemingMeLaterStatus(_isRemindMeLaterChecked);
            }
        }

        public bool IsDeclineChecked
        {
            get => _isDeclineChecked;
            set
            {
                _isDeclineChecked = value;
                NotifyPropertyChanged(nameof(IsDeclineChecked));
                UpdateDeclineStatus(_isDeclineChecked);
            }
        }


        public bool ShowRemindMeLater
        {
            get => _showRemindMeLater;
            set
            {
                _showRemindMeLater = value;
            }
        }

        public bool ShowDecline
        {
            get => _showDecline;
            set
            {
                _showDecline = value;
            }
        }





        /// <summary>
        /// Starts false in the constructor and is set true only by LoadUIContents, after the HTML
        /// is assigned and 400 ms have passed.
        /// </summary>
        public bool IsWebViewVisible
        {
            get => this._isWebViewVisible;
            set
            {
                this._isWebViewVisible = value;
                this.NotifyPropertyChanged("IsWebViewVisible");
            }
        }


        #endregion


        //Command
        public ICommand BackButtonCommand { get; private set; }
        public ICommand ContinueButtonCommand { get; private set; }

        public ICommand AcceptCheckBoxCommand { get; private set; }
        public ICommand RemindMeLaterCheckBoxCommand { get; private set; }
        public ICommand DeclineCheckBoxCommand { get; private set; }


        public RegistrationV2ConsentDetailsViewModel(RegistrationConsentModel consent)
        {
            IsWebViewVisible = false;
            _consent = consent;
            BackButtonCommand = new Command(ExecuteBackButtonCommand);
            // Continue runs the same handler as Back, so both buttons apply the same checks before
            // the page is popped.
            ContinueButtonCommand = new Command(ExecuteBackButtonCommand);
            AcceptCheckBoxCommand = new Command(ExecuteAcceptCheckBoxCommand);
            RemindMeLaterCheckBoxCommand = new Command(ExecuteRemindMeLaterCheckBoxCommand);
            DeclineCheckBoxCommand = new Command(ExecuteDeclineCheckBoxCommand);
            // Not awaited: the constructor returns before the 400 ms delay ends, so the view model
            // is bound while the web view is still hidden.
            LoadUIContents();
        }

        #region Command Execution
        /// <summary>
        /// Checks run in order: no status marked shows an alert and stays; a decline on the
        /// screening, vaccination, testing or meAndT consent shows a confirmation whose Continue
        /// button pops the page and whose Change button leaves it open; anything else pops at once.
        /// Consent type names are matched case-insensitively against each enum value's description.
        /// </summary>
        private async void ExecuteBackButtonCommand(object obj)
        {
            try
            {
                if (!_consent.IsCheckAccept && !_consent.IsCheckRemindMeLater && !_consent.IsCheckDecline)
                {
                    // No cancel button and shouldPop false, so the alert only informs and the page
                    // stays open.
                    AlertOnMainThread(AppResources.Alert,AppResources.Please_mark_your_status_for_the_consent_to_proceed, "Ok", null, false);
                    return;
                }

                if (_consent.ConsentTypeName.Equals(EnumExtension.GetDescription(ConsentTypes.screeningConsent), StringComparison.InvariantCultureIgnoreCase) && _consent.IsCheckDecline)
                {
                    AlertOnMainThread(AppResources.Confirmation,AppResources.Decline_Screening, AppResources.Continue, AppResources.Change, true);
                    return;
                }

                if (_consent.ConsentTypeName.Equals(EnumExtension.GetDescription(ConsentTypes.vaccinationConsent), StringComparison.InvariantCultureIgnoreCase) && _consent.IsCheckDecline)
                {
                    AlertOnMainThread(AppResources.Confirmation,AppResources.Decline_Vaccination, AppResources.Continue, AppResources.Change, true);
                    return;
                }

                if (_consent.ConsentTypeName.Equals(EnumExtension.GetDescription(ConsentTypes.testingConsent), StringComparison.InvariantCultureIgnoreCase) && _consent.IsCheckDecline)
                {
                    AlertOnMainThread(AppResources.Confirmation,AppResources.Decline_Testing, AppResources.Continue, AppResources.Change, true);
                    return;
                }

                if (_consent.ConsentTypeName.Equals(EnumExtension.GetDescription(ConsentTypes.meAndTConsent), StringComparison.InvariantCultureIgnoreCase) && _consent.IsCheckDecline)
                {
                    AlertOnMainThread(AppResources.Confirmation,AppResources.DeclineMent, AppResources.Continue, AppResources.Change, true);
                    return;
                }


                await PopPageAsync();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        

        /// <summary>
        /// Flipping the property rather than the field runs the setter, so the view is notified and
        /// the other choices are cleared.
        /// </summary>
        private void ExecuteAcceptCheckBoxCommand(object obj)
       {
           IsAcceptChecked = !IsAcceptChecked;
       }
        
        private void ExecuteRemindMeLaterCheckBoxCommand(object obj)
        {
            IsRemindMeLaterChecked = !IsRemindMeLaterChecked;
        }


        private void ExecuteDeclineCheckBoxCommand(object obj)
        {
            IsDeclineChecked = !IsDeclineChecked;
        }

        #endregion

        /// <summary>
        /// Keeps at most one of the three choices set. Example: with decline checked, setting
        /// accept to true clears IsDeclineChecked through its setter, whose
        /// UpdateDeclineStatus(false) only writes false to the model, so no further clearing
        /// follows; then IsCheckAccept becomes true. Setting accept to false touches nothing but
        /// the model's accept flag.
        /// </summary>
        private void UpdateAcceptStatus(bool status)
        {
            if (status)
            {
                if (IsRemindMeLaterChecked)
                {
                    _consent.IsCheckRemindMeLater = IsRemindMeLaterChecked = false;
                }

                if (IsDeclineChecked)
                {
                    _consent.IsCheckDecline = IsDeclineChecked = false;
                }
            }
            _consent.IsCheckAccept = status;
        }


        /// <summary>
        /// Same exclusion rule as UpdateAcceptStatus, with remind me later as the choice that is
        /// kept.
        /// </summary>
        private void UpdateRemingMeLaterStatus(bool status)
        {
            if (status)
            {
                if (IsAcceptChecked)
                {
                    _consent.IsCheckAccept = IsAcceptChecked = false;
                }

                if (IsDeclineChecked)
                {
                    _consent.IsCheckDecline = IsDeclineChecked = false;
                }
            }
            _consent.IsCheckRemindMeLater = status;
        }
        
        
        /// <summary>
        /// Same exclusion rule again, with decline as the choice that is kept.
        /// </summary>
        private void UpdateDeclineStatus(bool status)
        {
            if (status)
            {
                if (IsAcceptChecked)
                {
                    _consent.IsCheckAccept = IsAcceptChecked = false;
                }

                if (IsRemindMeLaterChecked)
                {
                    _consent.IsCheckRemindMeLater = IsRemindMeLaterChecked = false;
                }
            }

            _consent.IsCheckDecline = status;
        }

        #region Load Contents

        async void LoadUIContents()
        {
            try
            {
                if (_consent != null)
                {
                    ConsentTitle = _consent.Description;
                    ShowRemindMeLater = _consent.ShowRemindMeLater;
                    ShowDecline = _consent.ShowDecline;

                    // These go through the setters, so the model flags are rewritten as they load;
                    // if the model arrives with more than one flag true, the later assignment
                    // clears the earlier ones, for example accept and decline both true leaves
                    // only decline.
                    IsAcceptChecked = _consent.IsCheckAccept;
                    IsRemindMeLaterChecked = _consent.IsCheckRemindMeLater;
                    IsDeclineChecked = _consent.IsCheckDecline;
                    
                    string htmlTemplateStr = _consent.HtmlTemplate;
                    // Base font size passed to FormatHtmlHeader: 14 everywhere except iOS, where
                    // tablets use 16 and other iOS idioms use 38.
                    int webViewTwmpFontSize = 14;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            webViewTwmpFontSize = 16;
                        }
                        else
                        {
                            webViewTwmpFontSize = 38;
                        }
                    }

					// The dark flag follows the app's UserAppTheme setting, not the system theme,
					// so an app left on Unspecified gets the light header.
					if (Application.Current.UserAppTheme == OSAppTheme.Dark)
					{
						Console.WriteLine("RegistrationV2ConsentDetailsViewModel - LoadUIContents - is dark ");
						htmlTemplateStr = UtilityHelper.FormatHtmlHeader(true, htmlTemplateStr, webViewTwmpFontSize);
					}
					else
					{
						htmlTemplateStr = UtilityHelper.FormatHtmlHeader(false, htmlTemplateStr, webViewTwmpFontSize);
					}
                    


                    HTMLSource = new HtmlWebViewSource();
                    HTMLSource.Html = htmlTemplateStr;

                    // Keeps the web view hidden until 400 ms after its source is set.
                    await System.Threading.Tasks.Task.Delay(400);
                    IsWebViewVisible = true;
                }

            }
            catch (Exception ex)
            {
                // Any failure while loading is reported, then an Ok-only alert pops the page once
                // it is dismissed.
                Crashes.TrackError(ex);
                AlertOnMainThread(AppResources.Alert, AppResources.Something_went_wrong,"Ok",null, true);
            }

        }
        #endregion Load Contents




        /// <summary>
        /// Schedules the alert on the main thread and returns at once, so callers that return right
        /// after it do not wait for the user. With a cancel title the pop happens only when the
        /// first button is chosen; without one the alert has a single button and its dismissal
        /// counts as agreement, so shouldPop alone decides.
        /// </summary>
        private void AlertOnMainThread(string title, string message, string okButtonTitle,string cancelButtonTitle,bool shouldPop)
        {
            try
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    {
                        try
                        {
                            bool status = false;
                            if (!string.IsNullOrEmpty(cancelButtonTitle))
                            {
                                status = await Application.Current.MainPage.DisplayAlert(title, message, okButtonTitle, cancelButtonTitle);
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(title, message, okButtonTitle);
                                status = true;
                            }

                            if (status && shouldPop)
                            {
                                await PopPageAsync();
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors from the alert or the pop surface here inside the posted
                            // action, not in the outer catch, which only covers the scheduling
                            // call.
                            Crashes.TrackError(e);
                        }
                    }
                });
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
