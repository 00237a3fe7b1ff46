/*
 * Backs the guest visitor survey start page: the warning is set visible on construction, Take
 * Survey pushes the offline survey in guest mode, and Home leaves the flow for the login page.
 */
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Views.OfflineSurey;
using RenlaVik.Views.WorkMatters.OfflineSurey;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.WorkMatters.OfflineSurey
{
    public class GuestVisitorSurveyViewModel : BaseViewModel
    {
        private bool _guestSurveyWarningVisible;

        public bool GuestSurveyWarningVisible
        {
            get => this._guestSurveyWarningVisible;
            set
            {
                this._guestSurveyWarningVisible = value;
                this.NotifyPropertyChanged("GuestSurveyWarningVisible");
            }
        }

        public ICommand TakeSurveyButtonClickCommand { get; private set; }
        public ICommand HomeButtonClickCommand { get; private set; }

        public GuestVisitorSurveyViewModel()
        {
                this.GuestSurveyWarningVisible = true;
                this.TakeSurveyButtonClickCommand =
                    new Command(this.ExecuteTakeSurveyButtonClickCommand);
            this.HomeButtonClickCommand =
                new Command(this.ExecuteHomeButtonClickCommand);
        }

        private void ExecuteHomeButtonClickCommand(object obj)
        {
            // Replaces the whole main page, so the survey navigation stack is dropped rather than
            // popped.
            Application.Current.MainPage = new Views.LoginPage();
        }
        
        private async void ExecuteTakeSurveyButtonClickCommand(object obj)
        {
            try
            {
                // The push happens only when the main page is a NavigationPage whose root is
                // GuestVisitorSurveyPage; in any other arrangement the tap does nothing.
                if (Application.Current.MainPage is NavigationPage parentNavPage &&
                    (parentNavPage).Navigation.NavigationStack.Count > 0 &&
                    (parentNavPage).Navigation.NavigationStack[0] is GuestVisitorSurveyPage)
                {
                    // Pushed onto that same navigation stack, so going back returns to this page.
                    await (parentNavPage).Navigation.PushAsync(new SubOfflineSurveyPage(isGuestSurvey:true));
                }
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
