/*
 * Runs a consent screen for both new registrations and existing users. On construction it loads
 * the consents, either from the list already carried in the shared RegistrationDataModel or from
 * the API, into a bindable collection. For each consent the user picks one of three statuses, and
 * each pick clears the other two. Continue turns the picks into ConsentUpdateList on that same
 * model and then routes to the testing demographic page, the site key page, or the menu after
 * saving. IsPageBusy is raised in several steps and usually cleared by the alert helpers. A failed
 * load is recorded in _failedAPIsList so the retry alert can run LoadConsentList again.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using RenlaVik.Views.Registration;
using RenlaVik.Views.Testing;
using RenlaVik.Views.WorkMatters;
using RenlaVik.Views.WorkMatters.ConsentsV2;
using RenlaVik.Resx;

namespace RenlaVik.ViewModels.WorkMatters.ConsentsV2
{
    public class RegistrationV2ConsentViewModel : BaseViewModel
    {
        /// <summary>
        /// Bound list of consents shown on the page; it is replaced as a whole on load so the
        /// setter raises the change notification.
        /// </summary>
        ObservableRangeCollection<RegistrationConsentModel> _registrationConsentModelsList;
        List<RegistrationConsentModel> _registrationConsentModels;
        bool _isPageBusy;
        RegistrationConsentModel _selectedConsent;
        /// <summary>
        /// Codes of loads that failed; code 1 is added when the consent list comes back null, and
        /// the retry alert reruns LoadConsentList for it.
        /// </summary>
        List<int> _failedAPIsList = new List<int>();

        /// <summary>
        /// User name sent with every consent API call and copied into each ConsentUpdateModel.
        /// </summary>
        string _userName;
        /// <summary>
        /// Shared with the pages this view model navigates to; Continue writes ConsentUpdateList
        /// into it before handing it on.
        /// </summary>
        RegistrationDataModel _registrationDataModel;
        public ObservableRangeCollection<RegistrationConsentModel> RegistrationConsentModelsList
        {
            get { return _registrationConsentModelsList; }
            set
            {
                _registrationConsentModelsList = value;
                NotifyPropertyChanged("RegistrationConsentModelsList");
            }
        }
        public List<RegistrationConsentModel> RegistrationConsentModels
        {
            get { return _registrationConsentModels; }
            set
            {
                _registrationConsentModels = value;
            }
        }

        public bool IsPageBusy
        {
            get { return _isPageBusy; }
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }

        public ICommand DownArrowTapCommand { get; private set; }
        public ICommand CheckAcceptCommand { get; private set; }
        public ICommand CheckRemindMeLaterCommand { get; private set; }
        public ICommand CheckDeclineCommand { get; private set; }
        public ICommand ContinueButtonCommand { get; private set; }
        public ICommand CancelButtonCommand { get; private set; }
        /// <summary>
        /// Set while the retry/offline alert overload is showing, so a second call to that overload
        /// is dropped instead of stacking alerts; the title/message overload ignores it.
        /// </summary>
        bool _alertVisible;
        /// <summary>
        /// LoadConsentList is async void, so the constructor returns before any data arrives and
        /// the list appears later through the RegistrationConsentModelsList setter.
        /// </summary>
        public RegistrationV2ConsentViewModel(RegistrationDataModel registrationData)
        {
            _registrationDataModel = registrationData;
            // A logged-in user from AdminSettings takes precedence over the user being registered.
            if (AdminSettings.User != null)
            {
                _userName = AdminSettings.User.UserName;
            }
            else
            {
                _userName = registrationData.RegisterUser.UserName;
            }

            DownArrowTapCommand = new Command<RegistrationConsentModel>(ExecuteDownArrowTapCommand);
            CheckAcceptCommand = new Command<RegistrationConsentModel>(ExecuteCheckAcceptCommand);
            CheckRemindMeLaterCommand = new Command<RegistrationConsentModel>(ExecuteCheckRemindMeLaterCommand);
            CheckDeclineCommand = new Command<RegistrationConsentModel>(ExecuteCheckDeclineCommand);
            ContinueButtonCommand = new Command(ExecuteContinueButtonCommand);
            CancelButtonCommand = new Command(ExecuteCancelButtonCommand);
            LoadConsentList();
        }

        /// <summary>
        /// Clears the saved user name and replaces the root page with LoginPage, discarding the
        /// current navigation stack.
        /// </summary>
        private void ExecuteCancelButtonCommand(object obj)
        {
            IsPageBusy = true;
            PreferencesHelper.UserNameSaved = null;
            Application.Current.MainPage = new LoginPage();
            IsPageBusy = false;
        }

        /// <summary>
        /// Every consent must carry one status; Remind Me Later counts as marked but adds no update
        /// entry. Example: three consents marked Accept, Remind Me Later and Decline give a
        /// ConsentUpdateList of two entries.
        /// </summary>
        private void ExecuteContinueButtonCommand(object obj)
        {
            try
            {
                IsPageBusy = true;
                var registrationConsentModelsListUpdate = RegistrationConsentModelsList?.ToList();
                // Rebuilt on each press so repeated presses do not accumulate entries; entries
                // added before an unmarked consent stay in the list, but no navigation follows.
                _registrationDataModel.ConsentUpdateList = new List<ConsentUpdateModel>();
                var isChecked = true;
                if (registrationConsentModelsListUpdate != null)
                {
                    foreach (var consent in registrationConsentModelsListUpdate)
                    {
                        if (consent.IsCheckAccept || consent.IsCheckRemindMeLater || consent.IsCheckDecline)
                        {
                            if (consent.IsCheckAccept || consent.IsCheckDecline)
                            {
                                ConsentUpdateModel consentUpdate = new ConsentUpdateModel
                                {
                                    ConsentId = consent.ConsentId,
                                    ConsentType = consent.ConsentTypeId,
                                    UserName = _userName
                                };
                                if (consent.IsCheckAccept)
                                {
                                    consentUpdate.ConsentStatus = "Accept";
                                    // Type 1 is the consent that also decides the testing route
                                    // below; accepting it sets TestingConsentAgreement on the
                                    // update.
                                    if (consent.ConsentTypeId == 1)
                                    {
                                        consentUpdate.TestingConsentAgreement = true;
                                    }
                                }
                                else if (consent.IsCheckDecline)
                                {
                                    consentUpdate.ConsentStatus = "Decline";
                                }
                                _registrationDataModel.ConsentUpdateList.Add(consentUpdate);
                            }
                        }
                        else
                        {
                            // Stops at the first unmarked consent; the alert shown below clears
                            // IsPageBusy once dismissed.
                            isChecked = false;
                            break;
                        }
                    }
                    if (!isChecked)
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.Please_mark_your_status_for_all_the_consents_to_proceed);
                    }
                    else
                    {
                        // Only the first type 1 consent decides the route: accepted goes to
                        // TestingDemographicPage, declined or deferred continues to
                        // ExecuteIsRegistrationAction.
                        var testingModels = registrationConsentModelsListUpdate.Where(item => item.ConsentTypeId == 1).ToList();
                        if (testingModels.Count > 0)
                        {
                            var testingConsent = testingModels.FirstOrDefault();
                            if (testingConsent.IsCheckAccept)
                            {
                                Application.Current.MainPage = new TestingDemographicPage(_registrationDataModel);
                            }
                            else
                            {
                                ExecuteIsRegistrationAction();
                            }
                        }
                        else
                        {
                            ExecuteIsRegistrationAction();
                        }
                    }
                }
                else
                {
                    // A null list means the load failed or has not finished yet.
                    AlertOnMainThread(AppResources.Error, AppResources.Failed_to_download_the_consent_data_Please_try_again_later);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                AlertOnMainThread(AppResources.Alert, AppResources.Something_went_wrong);
            }
        }
        /// <summary>
        /// Checks that the server is reachable and the device is online, then either saves the
        /// consents for an existing user or sends a registration on to the site key page.
        /// </summary>
        async void ExecuteIsRegistrationAction()
        {
            bool _isServerReachable = true;
            try
            {
                IsPageBusy = true;
                _isServerReachable = await new APIConnector().IsServerReachable();

                if (_isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // The existing-user path requires the new consent format and IsRegistration
                    // false; registrations and the old format both go to RegistrationSiteKeyPage
                    // without saving here.
                    if (_registrationDataModel.UserConsentSettings.NewConsentFormat && !_registrationDataModel.IsRegistration)
                    {
                        // An empty list, for example when every consent was Remind Me Later, goes
                        // straight to the menu with no API call.
                        if (_registrationDataModel.ConsentUpdateList != null && _registrationDataModel.ConsentUpdateList.Count > 0)
                        {
                            var response = await new APIConnector().SaveAllConsentsBearerAsync(_registrationDataModel.ConsentUpdateList, _userName);
                            if (response)
                            {
                                // The consent email is sent only after the save returns true, and
                                // its result does not affect showing the menu.
                                await new APIConnector().SendConsentEmailV2Async(_registrationDataModel.RegisterUser, _registrationDataModel.ConsentUpdateList);
                                ((App)Application.Current).ShowMenuPage(false);
                            }
                            else
                            {
                                AlertOnMainThread(AppResources.Error, AppResources.Unable_to_update_the_consent_status_Please_try_again);
                            }
                        }
                        else
                        {
                            ((App)Application.Current).ShowMenuPage(false);
                        }
                    }
                    else
                    {
                        Application.Current.MainPage = new RegistrationSiteKeyPage(_registrationDataModel);
                    }
                }
                else
                {
                    // The offline overload shows the connectivity alert and then pops the page.
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, _isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                AlertOnMainThread(AppResources.Alert, AppResources.Something_went_wrong);
            }
        }

        /// <summary>
        /// Pressing the selected choice again clears it and leaves the consent unmarked, which
        /// blocks Continue; choosing it clears Accept and Remind Me Later.
        /// </summary>
        private void ExecuteCheckDeclineCommand(RegistrationConsentModel obj)
        {
            try
            {
                IsPageBusy = true;
                obj.IsCheckDecline = !obj.IsCheckDecline;
                obj.IsCheckAccept = false;
                obj.IsCheckRemindMeLater = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                AlertOnMainThread(AppResources.Alert, AppResources.Something_went_wrong);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Same toggle rule as Decline, applied to Remind Me Later.
        /// </summary>
        private void ExecuteCheckRemindMeLaterCommand(RegistrationConsentModel obj)
        {
            try
            {
                IsPageBusy = true;
                obj.IsCheckRemindMeLater = !obj.IsCheckRemindMeLater;
                obj.IsCheckAccept = false;
                obj.IsCheckDecline = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                AlertOnMainThread(AppResources.Alert, AppResources.Something_went_wrong);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Same toggle rule as Decline, applied to Accept.
        /// </summary>
        private void ExecuteCheckAcceptCommand(RegistrationConsentModel obj)
        {
            try
            {
                IsPageBusy = true;
                obj.IsCheckAccept = !obj.IsCheckAccept;
                obj.IsCheckRemindMeLater = false;
                obj.IsCheckDecline = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                AlertOnMainThread(AppResources.Alert, AppResources.Something_went_wrong);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// A preloaded RegistrationConsentList wins over the API fetch. An empty result means
        /// nothing needs consent: existing users go to the menu and registrations to the site key
        /// page. A null result records failure code 1 and offers a retry.
        /// </summary>
        async void LoadConsentList()
        {
            bool _isServerReachable = true;
            try
            {
                _isServerReachable = await new APIConnector().IsServerReachable();

                if (_isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // Raised only after the reachability check passes; the finally block clears it
                    // on every path, even when an alert is still queued on the main thread.
                    IsPageBusy = true;
                    List<RegistrationConsentModel> _lstConsents = null;
                    if (_registrationDataModel.RegistrationConsentList != null && _registrationDataModel.RegistrationConsentList.Count > 0)
                    {
                        _lstConsents = _registrationDataModel.RegistrationConsentList;
                    }
                    else
                    {
                        _lstConsents = await new APIConnector().GetConsentDetailsAsync(_userName);
                    }

                    if (_lstConsents != null)
                    {
                        if (_lstConsents.Count > 0)
                        {
                            RegistrationConsentModelsList = new ObservableRangeCollection<RegistrationConsentModel>(_lstConsents);
                        }
                        else
                        {
                            if (!_registrationDataModel.IsRegistration)
                            {
                                ((App)Application.Current).ShowMenuPage(false);
                            }
                            else
                            {
                                Application.Current.MainPage = new RegistrationSiteKeyPage(_registrationDataModel);
                            }
                        }
                    }
                    else
                    {
                        // The Contains check keeps code 1 unique, so one retry runs
                        // LoadConsentList only once.
                        if (!_failedAPIsList.Contains(1))
                        {
                            _failedAPIsList.Add(1);
                        }
                        AlertOnMainThread(AppResources.Failed_to_load_the_consent_data_Please_try_again, true, true);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Your_internet_connection_offline, false, _isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                AlertOnMainThread(AppResources.Alert, AppResources.Something_went_wrong);
            }
            finally
            {
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Opens the detail page for the tapped consent; a null parameter is ignored.
        /// </summary>
        async void ExecuteDownArrowTapCommand(RegistrationConsentModel consent)
        {
            try
            {
                if (consent != null)
                {
                    _selectedConsent = consent;
                    await PushPageAsync(new RegistrationV2ConsentDetailsPage(_selectedConsent));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("ExecuteDownArrowTapCommand Exception : " + ex.ToString());
                AlertOnMainThread(AppResources.Alert, AppResources.Something_went_wrong);
            }
        }

        /// <summary>
        /// Clears IsPageBusy only after the user dismisses the alert; this is how Continue's busy
        /// flag is cleared on the validation-failure and error paths.
        /// </summary>
        void AlertOnMainThread(string title, string message)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(title, message, "OK");
                    IsPageBusy = false;
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// With isRetry, Retry reruns the recorded failed loads and Cancel pops the page. Without
        /// it, the offline message shows the connectivity alert and pops, and any other message
        /// shows OK and pops only if shouldPop is true.
        /// </summary>
        void AlertOnMainThread(string message, bool isRetry, bool isServerReachable = true, bool shouldPop = false)
        {
            if (!_alertVisible)
            {
                _alertVisible = true;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (isRetry)
                        {
                            var retry = await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, AppResources.Retry, AppResources.cancel);
                            _alertVisible = false;
                            if (retry)
                            {
                                if (_failedAPIsList != null && _failedAPIsList.Count > 0)
                                {
                                    // Iterates a copy so a change to _failedAPIsList during the
                                    // rerun cannot break the enumeration.
                                    foreach (var item in _failedAPIsList.ToList())
                                    {
                                        if (item == 1)
                                        {
                                            IsPageBusy = true;
                                            LoadConsentList();
                                            // LoadConsentList is async void and returns at its
                                            // first await, so this clears the flag at once; the
                                            // reload raises and clears it again itself.
                                            IsPageBusy = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                await PopPageAsync();
                            }
                        }
                        else
                        {
                            // The offline case is picked by comparing the message to the resource
                            // string, so callers must pass exactly
                            // AppResources.Your_internet_connection_offline.
                            if (message == AppResources.Your_internet_connection_offline)
                            {
                                ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                                _alertVisible = false;
                                await PopPageAsync();
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                                _alertVisible = false;
                                if (shouldPop)
                                {
                                    await PopPageAsync();
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                });
            }
        }
    }
}
