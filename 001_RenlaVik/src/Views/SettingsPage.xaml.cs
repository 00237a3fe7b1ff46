/*
 * Loads the page's compiled XAML layout, then binds it to a new SettingsViewModel.
 */
using RenlaVik.ViewModels;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BaseContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            // Each page construction creates its own view model instance.
            this.BindingContext = new SettingsViewModel();

        }
    }
}
