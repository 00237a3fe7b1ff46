// Stand-in for Xamarin.CommunityToolkit's LocalizationResourceManager: the app's texts by key from
// its ResourceManager, in a culture that can be switched while the app runs.
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// One shared instance; setting CurrentCulture switches the thread cultures and tells
    /// listeners that every text may have changed.
    /// </summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        #region Fields
        private ResourceManager _resourceManager;
        private CultureInfo _currentCulture = CultureInfo.CurrentUICulture;
        #endregion

        private LocalizationResourceManager()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties
        public static LocalizationResourceManager Current { get; } = new LocalizationResourceManager();

        /// <summary>
        /// The culture texts are read in; setting it also sets the current and default thread
        /// cultures, then raises PropertyChanged for all properties (the indexer included).
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get => _currentCulture;
            set
            {
                _currentCulture = value;
                CultureInfo.CurrentUICulture = value;
                CultureInfo.CurrentCulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentCulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }

        public string this[string text] => GetValue(text);
        #endregion

        #region Methods
        /// <summary>
        /// Takes the app's resources and starts in the thread's current UI culture.
        /// </summary>
        public void Init(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
            CurrentCulture = CultureInfo.CurrentUICulture;
        }

        public string GetValue(string text) => _resourceManager.GetString(text, CurrentCulture);
        #endregion
    }
}
