/*
 * Backs the About screen: it shows the app version and a list of link entries, and sends a tapped
 * entry to one of three places. The Help entry opens the in-app help page. The two policy PDFs on
 * Android 12 or later are downloaded through the platform files service. Every other entry opens
 * in the browser. IsPageBusy is raised while a download runs and cleared by the service's download
 * event, and taps are ignored while it is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.ViewModels;
using RenlaVik.Views;

using Xamarin.Essentials;
using Xamarin.Forms;


namespace RenlaVik.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        #region --Interface Properties--

        private List<AboutModel> _aboutUrlList;
        public List<AboutModel> AboutUrlList
        {
            get => _aboutUrlList;
            set
            {

                _aboutUrlList = value;
                NotifyPropertyChanged("AboutUrlList");
            }
        }
        private int _listViewHeight;
        public int ListViewHeight
        {
            get => _listViewHeight;
            set
            {

                _listViewHeight = value;
                NotifyPropertyChanged("ListViewHeight");
            }
        }
        private string _appVersion;
        public string AppVersion
        {
            get => _appVersion;
            set
            {

                _appVersion = value;
                NotifyPropertyChanged("AppVersion");
            }
        }
        private bool _isPageBusy;
        public bool IsPageBusy
        {
            get => _isPageBusy;
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged("IsPageBusy");
            }
        }
        //command
        public ICommand ItemSelectedCommand { get; private set; }

        #endregion

        #region --Constructor --
        readonly IFilesService filesService;
        public ICommand OnMenuSelected { get; private set; }

        public AboutViewModel()
        {

            // VersionTracking reports the installed app's version string, so AppVersion shows the
            // running build.
            AppVersion = VersionTracking.CurrentVersion;

            // The list's tapped item arrives as the command parameter and is passed on unchanged.
            ItemSelectedCommand = new Command<AboutModel>((item) =>
            {
                ExecuteGoToAboutUrlCommant(item);
            });
            AboutUrlList = AboutModel.AboutUrlList();
            OnMenuSelected = new Command(ExecuteOnMenuSelected);
            // The implementation comes from whichever platform registered IFilesService with the
            // Xamarin.Forms DependencyService.
            filesService = DependencyService.Get<IFilesService>();
        }

        /// <summary>
        /// The checks run in this order. A busy page, a null item or an empty Url does nothing. The
        /// Help marker opens HelpAppPage. The two policy URLs on Android with a major version above
        /// 11 are downloaded. Any other Url opens in the system-preferred browser. For example, a
        /// privacy policy tap on Android 13 reaches DownloadPdfFile, while the same tap on iOS
        /// opens the browser.
        /// </summary>
        private async void ExecuteGoToAboutUrlCommant(AboutModel aboutModel)
        {
            if (IsPageBusy)
                return;

            if (aboutModel == null)
                return;

            if (!string.IsNullOrEmpty(aboutModel.Url))
            {
                if (aboutModel.Url == AdminSettings.Help)
                {
                    await PushPageAsync(new HelpAppPage());
                }
                else if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major > 11 && aboutModel.Url == AdminSettings.DataPrivacyPolicyUrl)
                {
                    DownloadPdfFile(AdminSettings.DataPrivacyPolicyUrl);
                }
                else if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major > 11 && aboutModel.Url == AdminSettings.CCPAAddendumUrl)
                {
                    DownloadPdfFile(AdminSettings.CCPAAddendumUrl);
                }
                else
                {
                    await Browser.OpenAsync(aboutModel.Url, BrowserLaunchMode.SystemPreferred);
                }
            }
        }
        /// <summary>
        /// IsPageBusy is set before the download starts, so further taps are ignored until
        /// FilesService_OnFileDownloaded clears it. The handler is attached before DownloadFile is
        /// called so that a completion event is not missed.
        /// </summary>
        private void DownloadPdfFile(string PdfUrl)
        {
            IsPageBusy = true;
            filesService.OnFileDownloaded += FilesService_OnFileDownloaded;
            filesService.DownloadFile(PdfUrl, "PdfFiles");
        }
        private void FilesService_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            IsPageBusy = false;
        }
        private async void ExecuteOnMenuSelected()
        {
            await PopPageAsync();
        }
        #endregion

    }
}
