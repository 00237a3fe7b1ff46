using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Plugin.AudioRecorder;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.Sonde;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Sonde
{
    /// <summary>
    /// View model of the voice sample recorder a survey opens (Inference link): asks for the
    /// microphone, records a sample, and has Sonde score it. A user Sonde does not know yet gives
    /// gender and year of birth first.
    /// </summary>
    public class AudioRecorderViewModel : BaseViewModel
    {
        #region Private variables
        /// <summary>
        /// The measure the sample is scored on.
        /// </summary>
        private const string MeasureName = "respiratory-symptoms-risk";

        /// <summary>
        /// One recorder for the view model, so closing can stop a recording that the record button
        /// started.
        /// </summary>
        private readonly AudioRecorderService _recorder = new AudioRecorderService();
        private SubMenuViewModel _subMenuViewModel;
        private SondeUserDetailsModel _sondeUser;
        private int _surveyId;
        /// <summary>
        /// Completes with the recorded file's path once recording stops.
        /// </summary>
        private Task<string> _recordingTask;
        private string _recordingFilePath;

        private List<SondeGenderModel> _genderList;
        private SondeGenderModel _selectedGender;
        private string _yearOfBirth;
        private bool _isDetailsVisible;
        private bool _isRecording;
        private bool _isSubmitVisible;
        private string _recordButtonText;
        private string _statusText;
        private bool _isPageBusy;
        #endregion

        #region Public Properties
        public List<SondeGenderModel> GenderList
        {
            get { return _genderList; }
            set { _genderList = value; NotifyPropertyChanged(nameof(GenderList)); }
        }

        public SondeGenderModel SelectedGender
        {
            get { return _selectedGender; }
            set { _selectedGender = value; NotifyPropertyChanged(nameof(SelectedGender)); }
        }

        public string YearOfBirth
        {
            get { return _yearOfBirth; }
            set { _yearOfBirth = value; NotifyPropertyChanged(nameof(YearOfBirth)); }
        }

        /// <summary>
        /// Gender and year of birth are asked only while Sonde has no details of the user.
        /// </summary>
        public bool IsDetailsVisible
        {
            get { return _isDetailsVisible; }
            set { _isDetailsVisible = value; NotifyPropertyChanged(nameof(IsDetailsVisible)); }
        }

        public bool IsRecording
        {
            get { return _isRecording; }
            set
            {
                _isRecording = value;
                // The button text always follows this flag.
                RecordButtonText = value ? AppResources.Stop_Recording : AppResources.Start_Recording;
                NotifyPropertyChanged(nameof(IsRecording));
            }
        }

        /// <summary>
        /// Submit shows once a sample is recorded and not yet scored.
        /// </summary>
        public bool IsSubmitVisible
        {
            get { return _isSubmitVisible; }
            set { _isSubmitVisible = value; NotifyPropertyChanged(nameof(IsSubmitVisible)); }
        }

        public string RecordButtonText
        {
            get { return _recordButtonText; }
            set { _recordButtonText = value; NotifyPropertyChanged(nameof(RecordButtonText)); }
        }

        public string StatusText
        {
            get { return _statusText; }
            set { _statusText = value; NotifyPropertyChanged(nameof(StatusText)); }
        }

        public bool IsPageBusy
        {
            get { return _isPageBusy; }
            set { _isPageBusy = value; NotifyPropertyChanged(nameof(IsPageBusy)); }
        }
        #endregion

        #region Commands
        public ICommand RecordCommand { get; private set; }
        public ICommand SubmitCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        #endregion

        #region Constructor
        public AudioRecorderViewModel()
        {
            GenderList = SondeGenderModel.DefaultValues();
            // Goes through the setter so the button starts with its Start text.
            IsRecording = false;
            RecordCommand = new Command(ExecuteRecordCommand);
            SubmitCommand = new Command(ExecuteSubmitCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Opens the recorder for a survey once the microphone may be used. A denied microphone
        /// leaves it closed; asking again ends in the activity's permission result, which reloads
        /// the survey id (SubMenuViewModel.ResetReloadValues) and so comes back here.
        /// </summary>
        public void Load(int surveyId, SubMenuViewModel subMenuViewModel)
        {
            _surveyId = surveyId;
            _subMenuViewModel = subMenuViewModel;
            try
            {
                var permissionService = DependencyService.Get<IMicrophonePermissionService>();
                // The result comes back in a callback, not as an awaited value.
                permissionService.RequestMicrophonePermissionAsync(isGranted =>
                {
                    // The callback's thread is not assumed, so alerts and bound properties are
                    // touched on the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (isGranted)
                        {
                            await ShowRecorderAsync();
                        }
                        else if (!await Application.Current.MainPage.DisplayAlert(AppResources.Warning, AppResources.Microphone_Permission_Required, AppResources.cancel, AppResources.Allow_Permission))
                        {
                            // Reached when Allow_Permission is tapped: it is the alert's cancel
                            // button, so DisplayAlert returns false. The other button is the
                            // accept button and leaves the recorder closed.
                            permissionService.OpenMicrophonePermissionAsync();
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The back button closes the recorder, dropping a recording under way.
        /// </summary>
        public void Reset()
        {
            ExecuteCloseCommand();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Shows the recorder empty; Sonde details the user already has spare the questions.
        /// </summary>
        private async Task ShowRecorderAsync()
        {
            // Clears any earlier sample so submit cannot send a file from a previous opening.
            _recordingFilePath = null;
            IsSubmitVisible = false;
            StatusText = null;
            SelectedGender = GenderList.First();
            // DateTime.MinValue means an unknown date of birth. Otherwise its year is filled in.
            YearOfBirth = AdminSettings.User.DOB.Equals(DateTime.MinValue) ? null : AdminSettings.User.DOB.Year.ToString();
            if (_subMenuViewModel != null)
            {
                // The recorder shows before Sonde answers, and IsPageBusy covers the wait.
                _subMenuViewModel.IsAddAudioIsVisible = true;
            }
            IsPageBusy = true;
            _sondeUser = await new LambdaAPIConnector().GetSondeUserDetailsAsync();
            // A Sonde record without an identifier counts as no record, so the details are asked.
            IsDetailsVisible = _sondeUser == null || string.IsNullOrEmpty(_sondeUser.UserIdentifier);
            IsPageBusy = false;
        }

        /// <summary>
        /// The first tap starts recording, the second stops it and keeps the file.
        /// </summary>
        private async void ExecuteRecordCommand()
        {
            try
            {
                // Goes by the recorder's own state, not by IsRecording.
                if (_recorder.IsRecording)
                {
                    // Stopped first, then the task is awaited for the path. A null path leaves
                    // submit hidden.
                    await _recorder.StopRecording();
                    _recordingFilePath = await _recordingTask;
                    IsRecording = false;
                    StatusText = null;
                    IsSubmitVisible = _recordingFilePath != null;
                    return;
                }
                // Starting again hides submit until the new recording stops.
                IsSubmitVisible = false;
                StatusText = AppResources.Recording;
                _recordingTask = await _recorder.StartRecording();
                IsRecording = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // A failed start or stop puts the button back to its Start text.
                IsRecording = false;
            }
        }

        /// <summary>
        /// Registers a new user with Sonde (kept at ObraVo), uploads the sample to the URL Sonde
        /// gives, has it scored, keeps the score at ObraVo and shows it.
        /// </summary>
        private async void ExecuteSubmitCommand()
        {
            // Checked before the page turns busy, so a refused field does not leave it busy.
            if (IsDetailsVisible && !DetailsAreValid())
            {
                return;
            }
            IsPageBusy = true;
            try
            {
                var user = AdminSettings.User;
                var language = UtilityHelper.DeviceLanguage().ToString();
                var sondeAPIConnector = new SondeAPIConnector();
                var apiConnector = new APIConnector();
                // Once a registration goes through, the details are hidden. A retry after a later
                // failure then reuses _sondeUser instead of registering again.
                if (IsDetailsVisible)
                {
                    var registrationParams = new SondeUserRegistrationParams
                    {
                        gender = SelectedGender.GenderEnumName.ToString(),
                        yearOfBirth = YearOfBirth,
                        language = language
                    };
                    var sondeUserModel = await sondeAPIConnector.SondeUserRegisterAsync(registrationParams);
                    if (sondeUserModel == null)
                    {
                        throw new Exception("Sonde user registration failed");
                    }
                    // YearOfBirth parses because DetailsAreValid checked it. user.UserId must hold
                    // a number for long.Parse.
                    _sondeUser = new SondeUserDetailsModel
                    {
                        UserID = long.Parse(user.UserId),
                        Gender = registrationParams.gender,
                        Language = language,
                        UserIdentifier = sondeUserModel.UserIdentifier,
                        YearOfBirth = int.Parse(YearOfBirth),
                        CreatedBy = long.Parse(user.UserId)
                    };
                    await apiConnector.SaveSondeUserToObraVoAsync(_sondeUser);
                    IsDetailsVisible = false;
                }

                // A user with no country code is sent as "US".
                var audioParams = new SondeAudioParams { fileType = "wav", countryCode = user.CountryCode ?? "US", userIdentifier = _sondeUser.UserIdentifier };
                var audioDetail = await sondeAPIConnector.AudioDetailsUploadAsync(audioParams);
                // The upload goes to the signed URL Sonde returned. A missing detail or a failed
                // upload ends in the error alert.
                if (audioDetail == null || !await sondeAPIConnector.AudioUploadAsync(audioDetail.SignedURL, _recordingFilePath))
                {
                    throw new Exception("Sonde upload failed");
                }
                // Scored on the path Sonde returned for the upload, not on the local file.
                var scoreModel = await sondeAPIConnector.MeasureScoreAsync(new SondeMeasureScoreParams { userIdentifier = _sondeUser.UserIdentifier, filePath = audioDetail.FilePath, measureName = MeasureName });
                if (scoreModel == null)
                {
                    throw new Exception("Sonde score failed");
                }
                // Saved at ObraVo only after scoring. If this throws, the user sees the error
                // although Sonde has scored the sample, and submit stays shown.
                await apiConnector.SaveSondeFileDetailsAtObraVo(new SaveSondeFileParams
                {
                    CreatedBy = long.Parse(user.UserId),
                    SurveyID = _surveyId,
                    Score = scoreModel.Score,
                    PreferredLanguage = language,
                    SignedURL = audioDetail.SignedURL,
                    S3FilePath = audioDetail.FilePath,
                    FilePathRequestId = audioDetail.RequestId,
                    MeasureID = scoreModel.MeasureId,
                    HealthCheckName = scoreModel.Name
                });
                IsSubmitVisible = false;
                // Submit hides so the scored sample is not sent twice.
                StatusText = AppResources.Your_score_is + " " + scoreModel.Score;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Something_went_wrong, "OK");
            }
            // After the catch, so both outcomes clear busy.
            IsPageBusy = false;
        }

        /// <summary>
        /// A gender must be picked and the year of birth lie between 1900 and this year.
        /// </summary>
        private bool DetailsAreValid()
        {
            string message = null;
            if (SelectedGender == null || SelectedGender.GenderEnumName == null)
            {
                // Only the first failing field is reported.
                message = AppResources.Gender + " " + AppResources.Is_Required;
            }
            else if (!int.TryParse(YearOfBirth, out var year) || year < 1900 || year > DateTime.Now.Year)
            {
                // A year that does not parse, is before 1900 or is after this year is refused:
                // "1899" and next year both fail.
                message = AppResources.Year_of_birth + " " + AppResources.Is_Required;
            }
            if (message != null)
            {
                // Not awaited, so false is returned while the alert is still up.
                Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, "OK");
                return false;
            }
            return true;
        }

        private async void ExecuteCloseCommand()
        {
            try
            {
                if (_recorder.IsRecording)
                {
                    // The running recording is stopped. Its path is not read, so nothing is kept
                    // as a sample.
                    await _recorder.StopRecording();
                }
                if (_subMenuViewModel != null)
                {
                    _subMenuViewModel.IsAddAudioIsVisible = false;
                    // The next Inference link, even for the same survey, opens the recorder again.
                    _subMenuViewModel.SurveyIdForRecorder = 0;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion
    }
}
