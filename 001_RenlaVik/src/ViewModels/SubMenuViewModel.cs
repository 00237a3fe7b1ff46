/*
 * Backs a page that shows one tile's web content in a WebView and handles special links that page
 * sends back. The constructor builds the request URL once: user details are serialized to JSON,
 * encrypted, and appended as query parameters. The view then calls SetWebViewOnPageLoadFinished
 * for each finished load. That method either reveals the WebView, hands data and Inference links
 * to HandleCustomUrl, or shows an alert and pops the page. Data images can be shown in an overlay;
 * print images are also written to one cache file, which backs the share and close commands until
 * the overlay is closed.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace RenlaVik.ViewModels
{
    public class SubMenuViewModel : BaseViewModel
    {
        #region Private variables

        /// <summary>
        /// The tile that opened this page; its Url becomes BaseUrl and its Title is used in
        /// load-failure alerts.
        /// </summary>
        private TileItem _tileItem;

        private string _webViewSource;
        private ImageSource _downLoadImage;
        private string _baseUrl;
        private bool _isLoading;
        private bool _isWebViewVisible;
        private bool _isImage;
        private bool _IsNotificationVisible;
        private double _imagViewHeight;

        #endregion

        #region Public Properties

        public TileItem TileItem
        {
            get { return _tileItem; }
            set
            {
                _tileItem = value;
                NotifyPropertyChanged(nameof(TileItem));
            }
        }

        public string WebViewSource
        {
            get { return _webViewSource; }
            set { _webViewSource = value; NotifyPropertyChanged(nameof(WebViewSource)); }
        }
        public ImageSource DownLoadImage
        {
            get { return _downLoadImage; }
            set { _downLoadImage = value; NotifyPropertyChanged(nameof(DownLoadImage)); }
        }
        public string BaseUrl
        {
            get { return _baseUrl; }
            set { _baseUrl = value; NotifyPropertyChanged(nameof(BaseUrl)); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; NotifyPropertyChanged(nameof(IsLoading)); }
        }

        public bool IsWebViewVisible
        {
            get { return _isWebViewVisible; }
            set { _isWebViewVisible = value; NotifyPropertyChanged(nameof(IsWebViewVisible)); }
        }

        public bool IsImage
        {
            get { return _isImage; }
            set { _isImage = value; NotifyPropertyChanged(nameof(IsImage)); }
        }
        /// <summary>
        /// The setter also writes the value to the persisted badge preference, so every assignment,
        /// including the constructor's, goes to storage as well.
        /// </summary>
        public bool IsNotificationVisible
        {
            get { return _IsNotificationVisible; }
             set {
                _IsNotificationVisible = value;
                PreferencesHelper.IsNotiBadgeVisible = value;
                NotifyPropertyChanged(nameof(IsNotificationVisible));
            }
            
            }

        /// <summary>
        /// Height for the image overlay, set once in the constructor by CalculateImageViewHeight.
        /// </summary>
        public double ImagViewHeight
        {
            get { return _imagViewHeight; }
            set { _imagViewHeight = value; NotifyPropertyChanged(nameof(ImagViewHeight)); }
        }

        private bool _imageShareVisible;
        public bool ImageShareVisible
        {
            get { return _imageShareVisible; }
            set { _imageShareVisible = value; NotifyPropertyChanged(nameof(ImageShareVisible)); }
        }

        private bool _addWalletIsVisible;
        public bool AddWalletIsVisible
        {
            get { return _addWalletIsVisible; }
            set { _addWalletIsVisible = value; NotifyPropertyChanged(nameof(AddWalletIsVisible)); }
        }

        /// <summary>
        /// Set to 0 in the constructor and not changed again in this class.
        /// </summary>
        private int _shouldReloadWalletView;
        public int ShouldReloadWalletView
        {
            get { return _shouldReloadWalletView; }
            set { _shouldReloadWalletView = value; NotifyPropertyChanged(nameof(ShouldReloadWalletView)); }
        }


        //recording
        private bool _isAddAudioIsVisible;
        public bool IsAddAudioIsVisible
        {
            get { return _isAddAudioIsVisible; }
            set { _isAddAudioIsVisible = value; NotifyPropertyChanged(nameof(IsAddAudioIsVisible)); }
        }

        /// <summary>
        /// Holds the survey id parsed from an Inference link; each assignment raises
        /// PropertyChanged so a bound view can react.
        /// </summary>
        private int _surveyIdForRecorder;
        public int SurveyIdForRecorder
        {
            get { return _surveyIdForRecorder; }
            set { _surveyIdForRecorder = value; NotifyPropertyChanged(nameof(SurveyIdForRecorder)); }
        }
        #endregion

        #region Commands
        public ICommand URLClickCommand { get; private set; }
        public ICommand OnMenuSelected { get; private set; }
        public ICommand OnNotificatinsSelected { get; private set; }
        public ICommand OnCloseImageCommand { get; private set; }
        public ICommand OnShareImageCommand { get; private set; }
        #endregion

        /// <summary>
        /// Blocks a second alert while one is open; ShowAlertAsync sets and clears it.
        /// </summary>
        public bool IsShowingAlert = false;
        /// <summary>
        /// Path of the cached print image, or null when nothing is saved; the share, save and
        /// delete helpers all use it.
        /// </summary>
        string _printImageFilePath;
        /// <summary>
        /// True only while the constructor builds the request URL, so early page-finished callbacks
        /// are ignored until WebViewSource is final.
        /// </summary>
        bool _isSettingReqString = false;

        #region Constructor
        /// <summary>
        /// The flag must be set before SetQueryString runs, which clears it at the end. The WebView
        /// starts hidden with loading shown, and stays that way until a finished load matches
        /// BaseUrl.
        /// </summary>
        public SubMenuViewModel(TileItem tileItem)
        {
            IsAddAudioIsVisible = false;
            ShouldReloadWalletView = 0;
            AddWalletIsVisible = false;
            IsNotificationVisible = PreferencesHelper.IsNotiBadgeVisible;
            TileItem = tileItem;
            BaseUrl = tileItem.Url;
            IsLoading = true;
            IsWebViewVisible = false;
            IsImage = false;
            ImageShareVisible = false;
            OnMenuSelected = new Command(ExecuteOnMenuSelected);
            OnCloseImageCommand = new Command(ExecuteOnCloseimage);
            OnShareImageCommand = new Command(ExecuteOnShareImageCommand);
            OnNotificatinsSelected = new Command(ExecuteOnNotificatinsSelected);
            URLClickCommand = new Command(ExecuteOnURLClicked);
            _isSettingReqString = true;
            SetQueryString();
            CalculateImageViewHeight();
        }
        #endregion

        /// <summary>
        /// Returns from the image overlay to the WebView and removes any cached print file. The
        /// delete step also hides the share button.
        /// </summary>
        private void ExecuteOnCloseimage()
        {
            IsImage = false;
            IsWebViewVisible = true;
            DownLoadImage = null;
            DeleteImageFromCacheFolder();
        }

        private void ExecuteOnShareImageCommand()
        {
            ShowShareImagePage();
        }

        private async void ExecuteOnMenuSelected()
        {
            await PopPageAsync();
        }
        private async void ExecuteOnNotificatinsSelected()
        {
            await PushPageAsync(new RenlaVik.Views.NotificationsPage());

        }
        /// <summary>
        /// Opens a fixed external site in the system browser rather than in the WebView.
        /// </summary>
        private async void ExecuteOnURLClicked()
        {
            await Browser.OpenAsync("https://www.cdc.gov/");
        }

        /// <summary>
        /// Sets WebViewSource only when the device is online and the user has a non-empty UserId.
        /// When offline, nothing is set and no alert is shown. BaseUrl is extended with '?', so the
        /// result has the form BaseUrl?mapp_key=…&amp;mobiledata=…[&amp;theme=dark].
        /// </summary>
        private void SetQueryString()
        {
            var user = AdminSettings.User;
            var internetCheck = ConnectivityCheck.DoIHaveInternet();
            if (internetCheck)
            {
                if (user.UserId != null && user.UserId != "")
                {
                    StringBuilder requestUrl = new StringBuilder(BaseUrl);

                    requestUrl.Append("?mapp_key=" + System.Net.WebUtility.UrlEncode("YOUR_APP_KEY"));

                    UserSurveyModel userSurveyModel = new UserSurveyModel();
                    userSurveyModel.userId = user.UserId;
                    userSurveyModel.userName = user.UserName;
                    userSurveyModel.userEmail = user.Email;
                    userSurveyModel.fullName = user.FullName;
                    userSurveyModel.pcp = user.PCPRequired ? "yes" : "no";
                    userSurveyModel.adu = user.ADUser ? "yes" : "no";
                    userSurveyModel.c19 = user.C19User ? "yes" : "no";
                    userSurveyModel.employer = user.Employer;
                    userSurveyModel.employerId = user.EmployerId;
                    userSurveyModel.temperature = user.Temperature;
                    userSurveyModel.isSymptomTrackerEnabled = user.IsSymptomTrackerEnabled;
                    userSurveyModel.rtwIsolation = user.RTWIsolation;
                    userSurveyModel.riskIsolation = user.RiskIsolation;

                    userSurveyModel.rtwQuarantine = user.RTWQuarantine;
                    userSurveyModel.riskQuarantine = user.RiskQuarantine;

                    userSurveyModel.rtwSheduler = user.RTWSheduler;

                    userSurveyModel.dailyRetake = user.DailyRetake;
                    userSurveyModel.rtwRetake = user.RTWRetake;
                    userSurveyModel.riskRetake = user.RiskRetake;

                    userSurveyModel.dailyFailed = user.DailyFaild;
                    userSurveyModel.daily = user.Daily;
                    userSurveyModel.rtw = user.RTW;
                    userSurveyModel.risk = user.Risk;

                    // For example, Daily = true and Risk = true gives hasDailyAndRisk = true and
                    // surveyTypes = "daily,risk"; Daily alone gives false and "daily".
                    userSurveyModel.hasDailyAndRisk = user.Daily && user.Risk;

                    // DateTime.MinValue means no birth date was stored, so dob is left unset in
                    // that case.
                    if (!user.DOB.Equals(DateTime.MinValue))
                    {
                        userSurveyModel.dob = UtilityHelper.DateTimeToStringFormatConvert(user.DOB) + " " + user.DOB.ToString("h:mm:ss tt");
                    }

                    var surveyTypes = new List<string>();
                    if (user.Daily)
                    {
                        surveyTypes.Add("daily");
                    }
                    if (user.RTW)
                    {
                        surveyTypes.Add("rtw");
                    }
                    if (user.Risk)
                    {
                        surveyTypes.Add("risk");
                    }
                    userSurveyModel.surveyTypes = string.Join(",", surveyTypes);

                    userSurveyModel.RoleNames = user.RoleName;
                    userSurveyModel.tokenInfo = user.Token;
                    userSurveyModel.refreshToken = user.RT;
                    userSurveyModel.isADUser = user.ADUser;
                    userSurveyModel.language = UtilityHelper.DeviceLanguage().ToString();
                    string json = JsonConvert.SerializeObject(userSurveyModel);//Convert userSurveyModel obj to string
                    // The JSON, which includes the token and refresh token, is encrypted with
                    // AdminSettings.SecretKey and then URL-encoded, because the cipher text can
                    // contain characters that are not safe in a query string.
                    string enctyptedData = UtilityHelper.EncryptString(AdminSettings.SecretKey, json);
                    requestUrl.Append("&mobiledata=" + System.Net.WebUtility.UrlEncode(enctyptedData));
                    if (Application.Current.UserAppTheme == OSAppTheme.Dark)
                    {
                        requestUrl.Append("&theme=dark");
                    }
                    WebViewSource = requestUrl.ToString();
                }
                else
                {
                    // A user with no id cannot get a request string; the alert pops the page once
                    // it is dismissed.
                    ShowAlertAsync(AppResources.Unable_to_load + " " + TileItem.Title, true);
                }
            }
            _isSettingReqString = false;
        }

        /// <summary>
        /// Subtracts a fixed 75-unit nav bar from the main page height; for example, a page 800
        /// units high gives 725.
        /// </summary>
        private void CalculateImageViewHeight()
        {
            double pageHeight = Application.Current.MainPage.Height;
            double navBarHeight = 75;
            ImagViewHeight = pageHeight - navBarHeight;
        }

        /// <summary>
        /// Uses a single fixed file name, so each new print image replaces the last one. It returns
        /// true and shows the share button on success. On any I/O error it logs the error, hides
        /// the button and clears the path.
        /// </summary>
        private bool SaveImageToCacheFolder(byte[] imageBytes)
        {
            try
            {
                var filename = "Print.jpg";
                _printImageFilePath = Path.Combine(FileSystem.CacheDirectory, filename);
                if (File.Exists(_printImageFilePath))
                {
                    File.Delete(_printImageFilePath);
                }

                File.WriteAllBytes(_printImageFilePath, imageBytes);
                ImageShareVisible = true;
                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ImageShareVisible = false;
                _printImageFilePath = null;
            }
            return false;
        }

        /// <summary>
        /// The share button is hidden and the path cleared even when the delete fails, so a stale
        /// path is never reused.
        /// </summary>
        private void DeleteImageFromCacheFolder()
        {
            try
            {
                if (File.Exists(_printImageFilePath))
                {
                    File.Delete(_printImageFilePath);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            ImageShareVisible = false;
            _printImageFilePath = null;
        }
        /// <summary>
        /// Passing a null path to File.Exists returns false, so calling this with no saved image
        /// only writes a console message.
        /// </summary>
        private async void ShowShareImagePage()
        {
            try
            {
                if (File.Exists(_printImageFilePath))
                {
                    var shareFileRequest = new ShareFileRequest()
                    {
                        Title = "Print",
                        File = new ShareFile(_printImageFilePath)
                    };
                    await Share.RequestAsync(shareFileRequest);
                }
                else
                {
                    Console.WriteLine("SubMenuViewModel -- ShowShareImagePage -- Image not found");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs on the main thread, and only one alert can be open at a time. The alert has only a
        /// cancel-style "OK" button, so DisplayAlert returns false when it is dismissed. That is
        /// the branch which clears the flag and, when asked, navigates back.
        /// </summary>
        private void ShowAlertAsync(string message, bool shouldGoBack)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (!IsShowingAlert)
                    {
                        IsShowingAlert = true;
                        if (!await Application.Current.MainPage.DisplayAlert(AppResources.Alert, message, null, "OK"))
                        {
                            IsShowingAlert = false;
                            if (shouldGoBack)
                            {
                                GoBack();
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

        /// <summary>
        /// Pops only when the top page of the app's navigation page is bound to a SubMenuViewModel,
        /// so it does not pop some other page that was pushed on top.
        /// </summary>
        private void GoBack()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var nav = ((App)App.Current).AppNavPage;
                    if (nav != null && nav.Navigation.NavigationStack.Count > 0 &&
                        nav.Navigation.NavigationStack.LastOrDefault().BindingContext is SubMenuViewModel)
                    {
                        await nav.Navigation.PopAsync();
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });
        }
		#region Public Methods
		public void SetWebViewOnPageLoadFinished(string url)
		{
            //WebView's OnPageLoadFinished will be called before Setting the requestString.
            // So this if condition is used to avoid checking URL validity when page finished is called
            // before Request string is assigned.
			if (!_isSettingReqString)
			{
				try
				{
					// Logs only the part before '?', so the encrypted query data is kept out of
					// the console.
					Console.WriteLine("SetWebViewOnPageLoadFinished - " + (url != null && url.Contains("?") ? url.Substring(0, url.IndexOf("?")) : url));
					if (!string.IsNullOrEmpty(url))
					{
						if (url.Contains("?") && !(url.Contains("data:image") || url.Contains("data:print") || url.Contains("Inference:")))
						{
							var exceptOutUrl = url.Substring(0, url.IndexOf("?")); ;
							var baseUrl = BaseUrl.Replace("https", "");
							baseUrl = baseUrl.Replace("http", "");
							var tempUrl = exceptOutUrl.Replace("https", "");
							tempUrl = tempUrl.Replace("http", "");

							if (baseUrl.Equals(tempUrl))
							{
								IsWebViewVisible = true;
								return;
							}
						}
                        else if (url.Contains("data:image") || url.Contains("data:print") || url.Contains("Inference:"))
						{
							HandleCustomUrl(url);
							return;
						}
					}

					// Reached for empty URLs, non-matching hosts or paths, and URLs with no '?'
					// that are not special links; each of these hides the WebView and backs out
					// through the alert.
					IsWebViewVisible = false;
					ShowAlertAsync(AppResources.Unable_to_load + " " + TileItem.Title, true);
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex);
				}
				finally
				{
					// Clears the spinner on every path that runs inside the guard, including the
					// early returns.
					IsLoading = false;
				}
			}
		}
        
		/// <summary>
		/// Runs as async void, so callers cannot await it. Errors from decoding, parsing or
		/// launching are caught here and shown with an alert that does not navigate back.
		/// </summary>
		public async void HandleCustomUrl(string outUrl)
		{
			try
			{
				IsLoading = true;
				Console.WriteLine("HandleCustomUrl - " + outUrl);
                if (outUrl.Contains("data:image") || outUrl.Contains("data:print"))
                {
                    // Takes the text after the last comma as base64. For
                    // "data:image/png;base64,AAAA" that is "AAAA"; a string that is not valid
                    // base64 throws into the catch.
                    string imageDataBytes_base64 = outUrl.Substring(outUrl.LastIndexOf(',') + 1);
                    byte[] imageBytes = Convert.FromBase64String(imageDataBytes_base64);

                    // The factory creates a new MemoryStream each time the image is loaded, so the
                    // bytes can be read more than once.
                    ImageSource image = ImageSource.FromStream(() => new MemoryStream(imageBytes));
                    if (image != null)
                    {
                        DownLoadImage = image;
                        IsImage = true;

                        // Print links are also saved to the cache folder, and the share sheet
                        // opens right away.
                        if (outUrl.Contains("data:print"))
                        {
                            var isSaved = SaveImageToCacheFolder(imageBytes);
                            if (isSaved)
                            {
                                ShowShareImagePage();
                            }
                        }
                    }
                }
                else if(outUrl.IndexOf("Inference:", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    // Takes the text after the last '=' as the id; for example
                    // "Inference:survey=42" gives 42. Text that is not numeric throws and shows
                    // the URL alert.
                    string surveyId = outUrl.Substring(outUrl.LastIndexOf('=') + 1);
                    SurveyIdForRecorder = Convert.ToInt32(surveyId);
                }
				else
				{
					await ExternalLoadingHelper.LaunchAsync(outUrl);
				}
			}
			catch (Exception ex)
			{
				ShowAlertAsync(AppResources.Unable_to_open_the_URL, false);
				Crashes.TrackError(ex);
			}
			// Runs after the catch as well, so the spinner is cleared when an error occurs.
			IsLoading = false;
		}

        /// <summary>
        /// Sets the id to 0 and back so that listeners see two change notifications. This lets a
        /// repeat of the same id be treated as new.
        /// </summary>
        public void ResetReloadValues()
        {
            var savedSurveyIdForRecorder = SurveyIdForRecorder;
            SurveyIdForRecorder = 0;
            SurveyIdForRecorder = savedSurveyIdForRecorder;
        }

        /// <summary>
        /// On iOS only, this asks the wallet handler whether the pass library is available; the
        /// returned value is not used here.
        /// </summary>
        public void DisplayWalletAlert()
        {
            if(Device.RuntimePlatform == Device.iOS)
            {
                var walletHandler = DependencyService.Get<IWalletPassHandler>();
                walletHandler.IsPassLibraryAvailable();
            }
        }
        #endregion

    }
}
