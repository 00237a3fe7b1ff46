/*
 * Backs the offline screening entry page, which always shows the offline warning text and offers
 * one command that opens a non-guest survey page.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Windows.Input;
using RenlaVik.Resx;
using RenlaVik.Views;
using RenlaVik.Views.OfflineSurey;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.OfflineSurey
{
    public class OfflineSurveyViewModel : BaseViewModel
    {
        string _warningMessage;
        public string WarningMessage
        {
            get { return _warningMessage; }
            set
            {
                _warningMessage = value;
                NotifyPropertyChanged("WarningMessage");
            }
        }


        bool _warningMessageVisibility;
        public bool WarningMessageVisibility
        {
            get { return _warningMessageVisibility; }
            set
            {
                _warningMessageVisibility = value;
                NotifyPropertyChanged("WarningMessageVisibility");
            }
        }
        public ICommand TakeSurveyCommand { private set; get; }
        /// <summary>
        /// The warning is visible from construction and nothing in this class hides it, so the view
        /// shows it for the page's whole life.
        /// </summary>
        public OfflineSurveyViewModel()
        {
            TakeSurveyCommand = new Command<object>(ExecuteTakeSurveyCommandClick);
            WarningMessageVisibility = true;
            WarningMessage = AppResources.Offline_screen_warning;
        }

        /// <summary>
        /// Navigation goes through PushPageAsync; any exception it raises is sent to crash
        /// reporting instead of escaping the async void handler.
        /// </summary>
        async void ExecuteTakeSurveyCommandClick(object obj)
        {
            try
            { 
                await PushPageAsync(new SubOfflineSurveyPage(false));  
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
