using System.Threading.Tasks;
using RenlaVik.Helpers;
using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// Base of every view model: property change notification (ObservableObject), navigation on
    /// the page shown now, and the colours, fonts and image names the pages bind.
    /// </summary>
    public class BaseViewModel : ObservableObject
    {
        /// <summary>
        /// Theme changes reach every view model through OSThemeDidChange.
        /// </summary>
        public BaseViewModel()
        {
            // With no current Application, the view model never hears of theme changes.
            if (Application.Current != null)
            {
                Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
            }
        }

        #region --Navigation--

        /// <summary>
        /// The navigation of the page shown now: the top of the modal stack if there is one,
        /// else the main page's (a NavigationPage's stack).
        /// </summary>
        INavigation CurrentNavigation
        {
            get
            {
                // Application.Current and its MainPage must be set, or this throws.
                Page mainPage = Application.Current.MainPage;
                var modalStack = mainPage.Navigation.ModalStack;
                // The last modal is the top one, and pushing on the main page's stack while a
                // modal shows would put the page beneath it. PushAsync works only where that page
                // sits in a NavigationPage.
                return modalStack.Count > 0 ? modalStack[modalStack.Count - 1].Navigation : mainPage.Navigation;
            }
        }

        public Task PushPageAsync(Page page)
        {
            return CurrentNavigation.PushAsync(page);
        }

        public Task PopPageAsync()
        {
            return CurrentNavigation.PopAsync();
        }

        #endregion

        #region --Theme--

        void OnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            OSThemeDidChange();
        }

        /// <summary>
        /// Called when the OS switches between light and dark; the colour properties are read
        /// again by their bindings.
        /// </summary>
        public virtual void OSThemeDidChange()
        {
            // Only these four are raised again; AppGreenColor, AppLigthGreenColor and
            // AppLigthRedColor keep the value their bindings first read. The names are plain
            // strings, so a renamed property must be renamed here too, and overrides should call
            // base to keep these.
            NotifyPropertyChanged("AppPurpleColor");
            NotifyPropertyChanged("ConsentStatusGreenColor");
            NotifyPropertyChanged("ConsentStatusOrangeColor");
            NotifyPropertyChanged("ConsentStatusRedColor");
        }

        /// <summary>
        /// The App.xaml colour named "Dark" + name in the dark theme (where App.xaml has one),
        /// else "Light" + name, as a hex string.
        /// </summary>
        static string ThemeColor(string name)
        {
            ResourceDictionary resources = Application.Current.Resources;
            object color;
            // Only Dark is optional: a name with just a Light entry serves both themes, while a
            // missing Light entry makes the indexer below throw KeyNotFoundException. For example,
            // "AppGreenColor" in dark reads DarkAppGreenColor, else LightAppGreenColor.
            if (Application.Current.RequestedTheme == OSAppTheme.Dark && resources.TryGetValue("Dark" + name, out color))
            {
                // The resource must be a Color or the cast throws. ToHex writes alpha first, as
                // #AARRGGBB.
                return ((Color)color).ToHex();
            }
            return ((Color)resources["Light" + name]).ToHex();
        }

        #endregion

        #region --Colours--

        public string AppGreenColor { get { return ThemeColor("AppGreenColor"); } }
        public string AppLigthGreenColor { get { return ThemeColor("AppLigthGreenColor"); } }
        public string AppLigthRedColor { get { return ThemeColor("AppLigthRedColor"); } }
        public string AppPurpleColor { get { return ThemeColor("AppPurpleColor"); } }
        /// <summary>
        /// The consent colours borrow other resources: green is AppGreenColor, orange
        /// TestingResultYellowColor, red AppWarningRedColor. Changing those resources changes the
        /// consent colours too.
        /// </summary>
        public string ConsentStatusGreenColor { get { return ThemeColor("AppGreenColor"); } }
        public string ConsentStatusOrangeColor { get { return ThemeColor("TestingResultYellowColor"); } }
        public string ConsentStatusRedColor { get { return ThemeColor("AppWarningRedColor"); } }

        #endregion

        #region --Images--

        /// <summary>
        /// A string converts implicitly to a file ImageSource; the properties below stay strings
        /// for the bindings to convert.
        /// </summary>
        public ImageSource CheckWhiteIcon { get { return "checkWhiteIcon"; } }
        public ImageSource CloseWhiteIcon { get { return "closeWhiteIcon"; } }
        public string AuthenticationFingerPrintImage { get { return "fingerPrintIcon"; } }
        public string AuthenticationFaceIdImage { get { return "faceIdIcon"; } }
        public string LoginPageLogo { get { return "loginPageLogo"; } }
        public string LoginPageLogoAnd { get { return "loginPageLogoAnd"; } }
        public string WorkMattersLogo { get { return "workMattersLogo"; } }
        public string AppleWalletLogo { get { return "appleWalletLogo"; } }
        public string CloseIcon { get { return "closeIcon"; } }
        public string BellNavIcon { get { return "bellNavIcon"; } }
        public string BackNavIcon { get { return "backNavIcon"; } }
        public string DeleteRedSmallIcon { get { return "deleteRedSmallIcon"; } }
        public string TickLargeWhite { get { return "tickLargeWhite"; } }
        public string ForwardIcon { get { return "forwardIcon"; } }
        public string DownArrow { get { return "downArrow"; } }
        public string SettingsLogoutLogo { get { return "settingsLogoutLogo"; } }

        #endregion

        #region --Fonts--

        public double LoginTitleFont { get { return 24; } }
        public double LoginSubTitleFont { get { return 16; } }
        public double LoginTextFieldFont { get { return 16; } }
        public double LoginButtonFont { get { return 16; } }
        public double SubmitButtonFont { get { return 16; } }
        public double PageHeaderTitleFont { get { return 20; } }
        public double NotiPageTitleFont { get { return 18; } }
        public double NotiPageTitleSubFont { get { return 14; } }
        public double NotificationBarButtonFont { get { return 14; } }
        public double AboutPageTitleFont { get { return 16; } }
        public double MenuTileFont { get { return 14; } }
        public double SettingsMenuFont { get { return 16; } }
        public double SettingsMessageFont { get { return 14; } }
        public double TestingResultKeyFont { get { return 14; } }
        public double TestingResultDataFont { get { return 14; } }
        public double TestingResultTestKeyDataFont { get { return 14; } }
        public double AddWalletTitleFont { get { return 18; } }
        public double AddWalletMessageFont { get { return 14; } }
        public double OfflineHomeWarningFont { get { return 14; } }
        public double OfflineQuesCheckItemFont { get { return 14; } }
        public double OfflineSurveyStatusFont { get { return 22; } }
        public double OfflineSurveyStatusSubTitleFont { get { return 16; } }
        public double OfflineSurveyStatusDateFont { get { return 14; } }
        public double OfflineSurveyStatusTimeFont { get { return 14; } }
        public double SiteKeyImageTitleFont { get { return 16; } }
        public double ValidationKeyTitleFont { get { return 20; } }
        public double ValidationKeySubTitleFont { get { return 14; } }
        public double ValidationKeySignatureFont { get { return 14; } }
        public double ValidationKeyEntryFont { get { return 16; } }
        public double KeyValidationFontSize { get { return 14; } }
        public double VerifyyourAccountFontSize { get { return 20; } }

        #endregion

        #region --Interface Properties--

        /// <summary>
        /// It is true by default, so the Accept button shows unless a page turns it off.
        /// </summary>
        private bool _isNotSSOValidation = true;

        /// <summary>
        /// False hides the consent pages' Accept button.
        /// </summary>
        public bool IsNotSSOValidation
        {
            get { return _isNotSSOValidation; }
            set
            {
                _isNotSSOValidation = value;
                NotifyPropertyChanged("IsNotSSOValidation");
            }
        }

        #endregion
    }
}
