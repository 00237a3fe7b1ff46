/*
 * Xamarin.Forms view for a menu tile that loads its compiled XAML, then binds to a new
 * MenuTileViewModel.
 */
using RenlaVik.ViewModels;
using Xamarin.Forms; 
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuTileView : BaseContentView
    {
        public MenuTileView()
        {
            InitializeComponent();

            // Each constructed tile creates its own view model instance.
            BindingContext = new MenuTileViewModel();
        }
    }
}
