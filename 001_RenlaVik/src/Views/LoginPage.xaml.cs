using System.Threading.Tasks;
using RenlaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    /// <summary>
    /// Sign-in in two steps over LoginViewModel: the user name, then the site key image and the
    /// password.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BaseContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is LoginViewModel viewModel)
            {
                viewModel.FetchMaintenanceDetails();
            }
        }

        /// <summary>
        /// Puts the cursor in the password entry once the password step shows.
        /// </summary>
        public Task FocusPassword()
        {
            return Device.InvokeOnMainThreadAsync(() => PasswordEntry.Focus());
        }
    }
}
