using RenlaVik.ViewModels.WorkMatters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.WorkMatters
{
    /// <summary>
    /// The attestation overlay of the menu page, shown while MenuViewModel.EmployeeAttestIsVisible
    /// is true. Each time it is shown it asks the server again whether an attestation is due.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeAttestationView : BaseContentView
    {
        EmployeeAttestationViewModel _employeeAttestationViewModel;

        public EmployeeAttestationView()
        {
            InitializeComponent();
            _employeeAttestationViewModel = new EmployeeAttestationViewModel();
            Content.BindingContext = _employeeAttestationViewModel;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The view model loaded once when it was made; a later showing loads again.
            if (propertyName == IsVisibleProperty.PropertyName && IsVisible && _employeeAttestationViewModel != null)
            {
                _employeeAttestationViewModel.ReloadContents();
            }
        }
    }
}
