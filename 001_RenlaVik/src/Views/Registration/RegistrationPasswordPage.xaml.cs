using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.ViewModels.Registration;

namespace RenlaVik.Views.Registration
{
    public partial class RegistrationPasswordPage : BaseContentPage
    {
        public RegistrationPasswordPage(RegistrationDataModel registrationData)
        {
            InitializeComponent();
            // Each registration step gets the same registrationData and builds its own view model.
            BindingContext = new RegistrationPasswordViewModel(registrationData);
        }
    }
}
