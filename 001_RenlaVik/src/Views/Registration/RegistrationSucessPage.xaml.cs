using RenlaVik.ViewModels.Registration;

namespace RenlaVik.Views.Registration
{
    public partial class RegistrationSucessPage : BaseContentPage
    {
        public RegistrationSucessPage()
        {
            InitializeComponent();
            BindingContext = new RegistrationSucessViewModel();
        }

        /// <summary>
        /// The registration is done: back cannot return to its pages.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
