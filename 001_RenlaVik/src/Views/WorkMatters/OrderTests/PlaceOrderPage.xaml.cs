using RenlaVik.ViewModels.WorkMatters.OrderTests;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.WorkMatters.OrderTests
{
    /// <summary>
    /// The test kit order form, opened by the menu's order tile.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaceOrderPage : BaseContentPage
    {
        public PlaceOrderPage()
        {
            InitializeComponent();
            BindingContext = new PlaceOrderViewModel();
        }
    }
}
