using Xamarin.Forms;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// A policy shown in the app: its name as the title and its page in the web view.
    /// </summary>
    public class PrivacyDisplayViewModel : BaseViewModel
    {
        private string _privacyItemName;
        private WebViewSource _webviewSource;

        public string PrivacyItemName
        {
            get { return _privacyItemName; }
            set
            {
                _privacyItemName = value;
                NotifyPropertyChanged("PrivacyItemName");
            }
        }

        public WebViewSource WebviewSource
        {
            get { return _webviewSource; }
            set
            {
                _webviewSource = value;
                NotifyPropertyChanged("WebviewSource");
            }
        }

        public PrivacyDisplayViewModel(string privacyName, string privacyUrl)
        {
            PrivacyItemName = privacyName;
            WebviewSource = new UrlWebViewSource { Url = privacyUrl };
        }
    }
}
