using RenlaVik.ViewModels;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    /// <summary>
    /// The first page: shows the start-up status while InitialLandingViewModel checks maintenance,
    /// the server and the app version, and then opens the next page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitialLandingPage : BaseContentPage
    {
        public InitialLandingPage()
        {
            InitializeComponent();
            BindingContext = new InitialLandingViewModel();
        }
    }
}
