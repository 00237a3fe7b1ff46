/*
 * Builds the result screen shown after an offline or guest screening, turning the constructor
 * flags into the visible status, colours, titles and a yellow banner. If firstQuestionSetNo is
 * false, the card reports either "go to work" in green or "remain at home" in red, with the
 * current day and time; otherwise only the take-survey option is shown. The share command captures
 * the status frame as an image and writes it to one cache file. It then passes that file's path,
 * kept in a field, to the system share sheet. The other commands start a new survey while trimming
 * the navigation stack, or leave the flow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using RenlaVik.API;
using RenlaVik.Resx;
using RenlaVik.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenlaVik.Views.OfflineSurey;
using RenlaVik.Services;
using Microsoft.AppCenter.Crashes;

namespace RenlaVik.ViewModels.OfflineSurey
{
    public class OfflineSurveyStatusViewModel : BaseViewModel
    {
        bool _isTakeSurvey;

        public bool IsTakeSurvey
        {
            get { return _isTakeSurvey; }
            set
            {
                _isTakeSurvey = value;
                NotifyPropertyChanged("IsTakeSurvey");
            }
        }

        string _surveyStatus;

        public string SurveyStatus
        {
            get { return _surveyStatus; }
            set
            {
                _surveyStatus = value;
                NotifyPropertyChanged("SurveyStatus");
            }
        }

        string _surveyDate;

        public string SurveyDate
        {
            get { return _surveyDate; }
            set
            {
                _surveyDate = value;
                NotifyPropertyChanged("SurveyDate");
            }
        }

        string _surveyTime;

        public string SurveyTime
        {
            get { return _surveyTime; }
            set
            {
                _surveyTime = value;
                NotifyPropertyChanged("SurveyTime");
            }
        }

        string _frameBackgroundColor;

        public string FrameBackgroundColor
        {
            get { return _frameBackgroundColor; }
            set
            {
                _frameBackgroundColor = value;
                NotifyPropertyChanged("FrameBackgroundColor");
            }
        }

        bool _isSurveyStatus;

        public bool IsSurveyStatus
        {
            get { return _isSurveyStatus; }
            set
            {
                _isSurveyStatus = value;
                NotifyPropertyChanged("IsSurveyStatus");
            }
        }

        string _surveySubStatus;

        public string SurveySubStatus
        {
            get { return _surveySubStatus; }
            set
            {
                _surveySubStatus = value;
                NotifyPropertyChanged("SurveySubStatus");
            }
        }

        ImageSource _surveyStatusIcon;

        public ImageSource SurveyStatusIcon
        {
            get
            { return _surveyStatusIcon; }
            set
            {
                _surveyStatusIcon = value;
                NotifyPropertyChanged("_surveyStatusIcon");
            }
        }

        /// <summary>
        /// Set by SaveImageToCacheFolder and read by ShowShareImagePage, so saving must happen
        /// before sharing.
        /// </summary>
        string _surveyStatusImageFilePath;

        bool _isBannerVisible;

        public bool IsBannerVisible
        {
            get { return _isBannerVisible; }
            set
            {
                _isBannerVisible = value;
                NotifyPropertyChanged("IsBannerVisible");
            }
        }

        string _yellowBannerMessage;

        public string YellowBannerMessage
        {
            get { return _yellowBannerMessage; }
            set
            {
                _yellowBannerMessage = value;
                NotifyPropertyChanged("YellowBannerMessage");
            }
        }

        string _takeSurveyButtonTitle;

        public string TakeSurveyButtonTitle
        {
            get
            {
                return _takeSurveyButtonTitle;
            }
            set
            {
                _takeSurveyButtonTitle = value;
                NotifyPropertyChanged("TakeSurveyButtonTitle");
            }
        }

        private string _screeningPageTitle;
        public string ScreeningPageTitle
        {
            get { return _screeningPageTitle; }
            set
            {
                _screeningPageTitle = value;
                NotifyPropertyChanged("ScreeningPageTitle");
            }
        }

        private string _homeButtonTitle;
        public string HomeButtonTitle
        {
            get { return _homeButtonTitle; }
            set
            {
                _homeButtonTitle = value;
                NotifyPropertyChanged("HomeButtonTitle");
            }
        }

        public ICommand HomeButtonCommand { private set; get; }

        public ICommand TakeSurveyButtonCommand { private set; get; }

        public ICommand ShareButtonCommand { private set; get; }
        /// <summary>
        /// Guest mode switches the page and home-button titles, the success sub-status and button
        /// text, the survey page pushed next, and where the home button goes.
        /// </summary>
        bool _isGuestSurvey;
        /// <summary>
        /// Question ids that trigger the yellow banner when the user is cleared; with only 3
        /// listed, questionId 3 plus clearance shows it, while questionId 2 or an uncleared result
        /// hides it.
        /// </summary>
        List<int> _bannerQuestion = new List<int> { 3 };

        #region Constructor
        /// <summary>
        /// isClearedToWork drives both the result and whether the take-survey button shows; when
        /// firstQuestionSetNo is true, the button is forced visible regardless.
        /// </summary>
        public OfflineSurveyStatusViewModel(int questionId, bool isClearedToWork, bool firstQuestionSetNo, bool isGuestSurvey)
        {
            _isGuestSurvey = isGuestSurvey;
            IsTakeSurvey = isClearedToWork;
            HomeButtonCommand = new Command<object>(ExecuteHomeButtonCommandClick);
            TakeSurveyButtonCommand = new Command<object>(ExecuteTakeSurveyButtonCommandClick);
            ShareButtonCommand = new Command<object>(ExecuteShareButtonCommandClick);

            if(_isGuestSurvey)
            {
                ScreeningPageTitle = AppResources.Guest_Daily_Screening;
                HomeButtonTitle = AppResources.Back_to_Login;
            }
            else
            {
                ScreeningPageTitle = AppResources.Offline_Screening;
                HomeButtonTitle = AppResources.HOME;
            }

            if (_bannerQuestion.Contains(questionId) && isClearedToWork)
            {
                IsBannerVisible = true;
                YellowBannerMessage = AppResources.Yellow_Banner_Green_Message;
            }
            else
            {
                IsBannerVisible = false;
            }

            if (!firstQuestionSetNo)
            {
                if (isClearedToWork)
                {
                    IsSurveyStatus = true;
                    SurveyStatus = AppResources.Go_to_Work;
                    FrameBackgroundColor = AppGreenColor;
                    SurveyStatusIcon = CheckWhiteIcon;

                    if(_isGuestSurvey)
                    {
                        SurveySubStatus = AppResources.Guest_survey_result;
                        TakeSurveyButtonTitle = AppResources.Take_Survey;
                    }
                    else
                    {
                        SurveySubStatus = AppResources.Offline_survey_result;
                        TakeSurveyButtonTitle = AppResources.Take_an_Offline_Survey;
                    }
                }
                else
                {
                    // TakeSurveyButtonTitle is not set here, and IsTakeSurvey stays false from the
                    // constructor's first assignment, so no retake button is offered after a
                    // stay-home result.
                    IsSurveyStatus = true;
                    SurveyStatus = AppResources.Remain_at_Home;
                    SurveySubStatus = AppResources.Please_notify_your_supervisor;
                    FrameBackgroundColor = AppLigthRedColor;
                    SurveyStatusIcon = CloseWhiteIcon;
                }

                // Timestamps use the device clock and current culture at construction, e.g.
                // "Monday 09:05 AM", so they record when this view model was created.
                SurveyTime = DateTime.Now.ToString("dddd hh:mm tt");
                SurveyDate = DateTime.Now.ToString("MMMM dd, yyyy");
            }
            else
            {
                // With firstQuestionSetNo true, IsSurveyStatus becomes false, so the status card
                // is hidden and none of the status texts, colours or timestamps are set.
                IsTakeSurvey = true;
                IsSurveyStatus = !firstQuestionSetNo;
            }
        }
        #endregion

        #region Code for snapshot and share page

        /// <summary>
        /// obj is expected to be the Frame holding the result; any other object makes the cast
        /// throw, which the catch reduces to a console message. The captured bytes are shared only
        /// if saving succeeds, and ShowShareImagePage catches its own errors.
        /// </summary>
        void ExecuteShareButtonCommandClick(object obj)
        {
            try
            {
                Frame statusFrame = (Frame)obj;
                byte[] imageByte = DependencyService.Get<IScreenCapture>().CaptureScreenAsync(statusFrame);

                if (ImageSource.FromStream(() => new MemoryStream(imageByte)) != null)
                {
                    if (SaveImageToCacheFolder(imageByte))
                    {
                        ShowShareImagePage();
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("OfflineSurveyStatusViewModel -- ExecuteShareButtonCommandClick -- Frame view issue");
            }
        }

        /// <summary>
        /// Always writes to the same file name in the app cache, deleting any earlier capture
        /// first, so only the latest snapshot exists; returns false and reports to crash tracking
        /// if deleting or writing fails.
        /// </summary>
        bool SaveImageToCacheFolder(byte[] imageBytes)
        {
            bool ImageSaved = false;
            try
            {
                string surveyResultFileName = "OfflineSurveyStatusResult.jpg";

                _surveyStatusImageFilePath = Path.Combine(FileSystem.CacheDirectory, surveyResultFileName);

                if (File.Exists(_surveyStatusImageFilePath))
                {
                    File.Delete(_surveyStatusImageFilePath);
                }
                File.WriteAllBytes(_surveyStatusImageFilePath, imageBytes);
                ImageSaved = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return ImageSaved;
        }

        /// <summary>
        /// Re-checks that the saved file exists before building the share request; a missing file
        /// only logs to the console, and share failures go to crash reporting.
        /// </summary>
        async Task ShowShareImagePage()
        {
            try
            {
                if (File.Exists(_surveyStatusImageFilePath))
                {
                    ShareFileRequest shareImageFile = new ShareFileRequest
                    {
                        Title = AppResources.Share_Test_Result,
                        File = new ShareFile(_surveyStatusImageFilePath)
                    };
                    await Share.RequestAsync(shareImageFile);
                }
                else
                {
                    Console.WriteLine("OfflineSurveyStatusViewModel -- ShowShareImagePage -- Image not found");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion

        /// <summary>
        /// Pushes a fresh survey page, then prunes older pages so Back leads to the root: from
        /// [root, survey, status, new survey] the status page at index 2 is removed, then the
        /// survey at index 1, leaving [root, new survey]. Removing index 2 first keeps index 1
        /// pointing at the old survey page.
        /// </summary>
        async void ExecuteTakeSurveyButtonCommandClick(object obj)
        {
            try
            {
               var navigation = App.Current.MainPage.Navigation;
               await navigation.PushAsync(new SubOfflineSurveyPage(_isGuestSurvey));
                // The type checks leave the stack alone when it has a different shape, such as
                // when this page was not reached through a survey page.
                if (navigation.NavigationStack.Count>2)
                {
                    var page = navigation.NavigationStack[2];
                    if (page is OfflineSurveyStatusPage)
                    {
                        navigation.RemovePage(page);
                    }
                }
                if (navigation.NavigationStack.Count > 1)
                {
                    var page = navigation.NavigationStack[1];
                    if (page is SubOfflineSurveyPage)
                    {
                        navigation.RemovePage(page);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("ExecuteTakeSurveyButtonCommandClick error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Guests get a fresh LoginPage as the main page, which discards the current navigation
        /// stack; other users pop back to the root page of the existing stack.
        /// </summary>
        async void ExecuteHomeButtonCommandClick(object obj)
        {

            try
            {

                if(_isGuestSurvey)
                {
                    App.Current.MainPage = new LoginPage();
                }
                else
                {
                    await App.Current.MainPage.Navigation.PopToRootAsync();
                }
                
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
