/*
 * Xamarin.Forms code-behind that builds the page from compiled XAML, then binds it to a new
 * ForgotUsernameViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenlaVik.ViewModels;

namespace RenlaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotUsernamePage : BaseContentPage
    {
        public ForgotUsernamePage ()
        {
            InitializeComponent ();

            // Each page instance creates its own view model.
            this.BindingContext = new ForgotUsernameViewModel();
        }
    }
}
