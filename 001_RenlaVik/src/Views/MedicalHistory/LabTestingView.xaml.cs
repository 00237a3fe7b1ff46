using RenlaVik.ViewModels.MedicalHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabTestingView : BaseContentView
    {
        LabTestingViewModel _labTestingViewModel;

        public int ShouldReloadLabTestResults
        {
            get { return (int)GetValue(ShouldReloadLabTestResultsProperty); }
            set { SetValue(ShouldReloadLabTestResultsProperty, value); }
        }

        public LabTestingView()
        {
            InitializeComponent();
            _labTestingViewModel = new LabTestingViewModel();
            // Only the inner content gets the lab view model; this view's own BindingContext stays
            // the inherited MedicalHistoryViewModel.
            Content.BindingContext = _labTestingViewModel;
        }

        /// <summary>
        /// Each layout invalidation reloads the lab results.
        /// </summary>
        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            var viewModel = this.BindingContext as MedicalHistoryViewModel;
            if(viewModel != null)
            {
                _labTestingViewModel.IsEditDeleteVisble = !viewModel.IsLabTestViewOnly;
            }
            // The field stays null until the constructor assigns it.
            if (_labTestingViewModel != null)
            {
                _labTestingViewModel.ReloadLabResultData();
            }
                
        }
    }
}
