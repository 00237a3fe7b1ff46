using RenlaVik.Models;
using RenlaVik.ViewModels;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    /// <summary>
    /// Resets a forgotten password through the user's security question.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : BaseContentPage
    {
        public ForgotPasswordPage(UserModel user)
        {
            InitializeComponent();
            BindingContext = new ForgotPasswordViewModel(user);
        }
    }
}
