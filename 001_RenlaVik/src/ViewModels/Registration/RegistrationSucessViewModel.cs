using System.Windows.Input;
using RenlaVik.Views;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Registration
{
    /// <summary>
    /// Registration sucess view model
    /// </summary>
    public class RegistrationSucessViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets the login page command.
        /// </summary>
        /// <value>
        /// The login page command.
        /// </value>
        public ICommand LoginPageCommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationSucessViewModel"/> class.
        /// </summary>
        public RegistrationSucessViewModel()
        {
            // Returns the user to the login page once registration is done.
            LoginPageCommand = new Xamarin.Forms.Command(ExecuteNavigateLoginPageCommand);
        }

        /// <summary>
        /// Executes the navigate login page command.
        /// </summary>
        private void ExecuteNavigateLoginPageCommand()
        {
            // Replaces the whole page stack, so Back cannot return to the registration pages.
            Application.Current.MainPage = new RenlaVik.Views.LoginPage();
        }
    }
}
