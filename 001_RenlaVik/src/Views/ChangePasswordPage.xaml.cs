using RenlaVik.ViewModels;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    /// <summary>
    /// Changing the signed-in user's password, opened from the settings.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : BaseContentPage
    {
        public ChangePasswordPage()
        {
            InitializeComponent();
            BindingContext = new ChangePasswordViewModel();
        }
    }
}
