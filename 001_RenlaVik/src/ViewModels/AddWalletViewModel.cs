/*
 * Drives the add-to-wallet prompt for the user's most recent survey. On creation it loads that
 * survey's notification from the local database and shows its subject as the message. The add
 * command then downloads a wallet pass of the matching survey type. The prompt hides itself after
 * add or close, and also when there is no user, no notification, an empty subject, a false
 * SurveyResponseValue or an error. It hides by clearing AddWalletIsVisible on the SubMenuViewModel
 * or MenuViewModel behind the top page of the app's navigation stack. ReloadContents repeats the
 * load.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.Views;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    public class AddWalletViewModel : BaseViewModel
    {

        #region -- Interface Properties  --
        private HtmlWebViewSource _htmlSource;
        public HtmlWebViewSource HTMLSource
        {
            get => _htmlSource;
            set
            {
                _htmlSource = value;
                NotifyPropertyChanged(nameof(HTMLSource));
            }
        }

        private string _notificationMessage;
        public string NotificationMessage
        {
            get => _notificationMessage;
            set
            {
                _notificationMessage = value;
                NotifyPropertyChanged(nameof(NotificationMessage));
            }
        }
        private string _statusColor;
        public string StatusColor
        {
            get => _statusColor;
            set
            {
                _statusColor = value;
                NotifyPropertyChanged(nameof(StatusColor));
            }
        }

        private bool _isPageBusy;
        public bool IsPageBusy
        {
            get => _isPageBusy;
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged(nameof(IsPageBusy));
            }
        }
        private string _titleText;
        public string TitleText
        {
            get => _titleText;
            set
            {
                _titleText = value;
                NotifyPropertyChanged(nameof(TitleText));
            }
        }

        private bool _isAddToWalletVisible;
        /// <summary>
        /// The add button shows only where the platform's wallet handler has a pass library; the
        /// Android handler answers that it has none.
        /// </summary>
        public bool IsAddToWalletVisible
        {
            get => _isAddToWalletVisible;
            set
            {
                _isAddToWalletVisible = value;
                NotifyPropertyChanged(nameof(IsAddToWalletVisible));
            }
        }
        #endregion
        #region -- Public properties  --
        /// <summary>
        /// Set by FetchScreeningFromDBAsync and read by the add command to pick the pass type; it
        /// is null until a notification is found.
        /// </summary>
        NotificationModel_V2 _notificationDisplay;
        #endregion

        public ICommand AddToWalletCommand { get; private set; }
        public ICommand CloseViewCommand { get; private set; }
        public  AddWalletViewModel()
        {
            // The title names Apple Wallet on every platform; only the leading words come from the
            // localized resources.
            TitleText = AppResources.Add_to + " Apple Wallet";
            AddToWalletCommand = new Command(ExecuteAddToWalletCommand);
            CloseViewCommand = new Command(ExecuteCloseViewCommand);
            // A missing handler registration counts as unavailable and hides the button instead of
            // throwing.
            IsAddToWalletVisible = DependencyService.Get<IWalletPassHandler>()?.IsPassLibraryAvailable() ?? false;

            // Started without awaiting, so the constructor returns before the message is loaded,
            // and the bound properties fill in later through change notifications.
            FetchScreeningFromDBAsync();
        }

        /// <summary>
        /// A notification is shown only if it has a non-empty Subject and a true
        /// SurveyResponseValue; every other outcome hides the prompt. UserId is parsed as an int,
        /// so a non-numeric id throws into the catch, which reports the error and also hides the
        /// prompt.
        /// </summary>
        public async Task FetchScreeningFromDBAsync()
        {
            try
            {
                if (AdminSettings.User != null && !string.IsNullOrEmpty(AdminSettings.User.UserId))
                {
                    _notificationDisplay = await App.Database.GetNotificationForRecentSurvey(int.Parse(AdminSettings.User.UserId));
                    if (_notificationDisplay != null)
                    {
                        if (_notificationDisplay != null && !string.IsNullOrEmpty(_notificationDisplay.Subject) && _notificationDisplay.SurveyResponseValue)
                        {
                            // Each hyphen starts a new bullet line, and the loop collapses
                            // repeated spaces. For example, "Cleared - Go" becomes "Cleared ", a
                            // line break, then " - Go".
                            string mailBody = _notificationDisplay.Subject.Replace("-", "\n - ");
                            while (mailBody.Contains("  "))
                            {
                                mailBody = mailBody.Replace("  ", " ");
                            }
                            NotificationMessage = mailBody;
                            if (_notificationDisplay.SurveyResponseValue)
                            {
                                StatusColor = AppLigthGreenColor;
                            }
                            else
                            {
                                StatusColor = AppLigthRedColor;
                            }
                        }
                        else
                        {
                            HideAddWalletView ();
                        } 
                    }
                    else
                    {
                        HideAddWalletView();
                    }
                }
                else
                {
                    HideAddWalletView();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddWalletViewModel - FetchScreeningFromDBAsync : Error - " + ex.ToString());
                Crashes.TrackError(ex, null);
                HideAddWalletView();
            }

        }
        private void ExecuteCloseViewCommand()
        {
            HideAddWalletView();
        }
        /// <summary>
        /// IsPageBusy covers the download. A null notification or empty SurveyType skips the
        /// download, and an exception is only reported, so in every case the busy flag is cleared
        /// and the prompt is hidden afterwards.
        /// </summary>
        private async void ExecuteAddToWalletCommand()
        {
            try
            {
                IsPageBusy = true;
                if (_notificationDisplay != null && !string.IsNullOrEmpty(_notificationDisplay.SurveyType))
                {
                    // The default is DailyScreening. The names are compared case-insensitively
                    // with the EmailType names, so a SurveyType matching neither name still gets
                    // the daily pass.
                    SurveyType surveyType = SurveyType.DailyScreening;
                    if (_notificationDisplay.SurveyType.Equals(EmailType.Daily.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        surveyType = SurveyType.DailyScreening;
                    }
                    else if (_notificationDisplay.SurveyType.Equals(EmailType.Risk.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        surveyType = SurveyType.Risk;
                    }
                    //download pass and added to wallet
                    WalletPassHelper walletPassHelper = new WalletPassHelper();
                    await walletPassHelper.DownloadAndAddPassToWalletAsync(surveyType);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, null);
            }
            IsPageBusy = false;
            HideAddWalletView();
        }
        /// <summary>
        /// Looks only at the last page on the app's navigation stack, trying SubMenuViewModel first
        /// and then MenuViewModel. If AppNavPage is null or that page has neither binding context,
        /// nothing changes.
        /// </summary>
        private void HideAddWalletView()
        {
            try
            {
                NavigationPage navPage = ((App)Application.Current).AppNavPage;
                if (navPage != null)
                {
                    int index = navPage.Navigation.NavigationStack.Count - 1;
                    if (navPage.Navigation.NavigationStack.Count > index)
                    {
                        Page CurrentPage = navPage.Navigation.NavigationStack[index];
                        SubMenuViewModel subMenuViewModel = CurrentPage.BindingContext as SubMenuViewModel;
                        if (subMenuViewModel != null)
                        {
                            subMenuViewModel.AddWalletIsVisible = false;
                        }
                        else
                        {
                            MenuViewModel menuViewModel = CurrentPage.BindingContext as MenuViewModel;
                            if (menuViewModel != null)
                            {
                                menuViewModel.AddWalletIsVisible = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddWalletViewModel - FetchScreeningFromDBAsync : Error - " + ex.ToString());
                Crashes.TrackError(ex, null);

            }
        }
        /// <summary>
        /// Like the constructor, this starts the load without awaiting it, so callers return before
        /// the message is refreshed.
        /// </summary>
        public void ReloadContents()
        {
            FetchScreeningFromDBAsync();
        }


    }
}
