/*
 * Shows lab test results through its own LabTestingViewModel, while the view's inherited binding
 * context is read as a MedicalHistoryViewModel. Each layout invalidation, including one raised by
 * a change to ShouldReloadLabTestResults, copies the view-only flag into edit/delete visibility
 * and then asks the view model to reload.
 */
using RenlaVik.ViewModels.MedicalHistory;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabTestingView : BaseContentView
    {
        LabTestingViewModel _labTestingViewModel;
        ListView labTestList;
        ContentView activityContent;
        StackLayout activityStack;
        ActivityIndicator actIndicator;

        /// <summary>
        /// A new value only invalidates the layout, which reloads the results (declared as in the
        /// LabTestingView.VisitResultVariant copy, which is not built).
        /// </summary>
        public static readonly BindableProperty ShouldReloadLabTestResultsProperty =
            BindableProperty.Create(nameof(ShouldReloadLabTestResults), typeof(int), typeof(LabTestingView), 0, BindingMode.TwoWay,
                propertyChanged: (bindable, oldvalue, newvalue) => ((LabTestingView)bindable).InvalidateLayout());

        /// <summary>
        /// Acts only as a reload trigger, since its value is never read: a source bumps it, for
        /// example from 0 to 1, to force a refresh, and setting the same value raises no change.
        /// </summary>
        public int ShouldReloadLabTestResults
        {
            get { return (int)GetValue(ShouldReloadLabTestResultsProperty); }
            set { SetValue(ShouldReloadLabTestResultsProperty, value); }
        }

        public LabTestingView()
        {
            InitializeComponent();
            // The row template (LabTestRowTemplate) finds the list by this name.
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("labTestList", labTestList);
            _labTestingViewModel = new LabTestingViewModel();
            // Binding Content rather than the view leaves this.BindingContext free to inherit the
            // parent's MedicalHistoryViewModel, which InvalidateLayout reads.
            Content.BindingContext = _labTestingViewModel;
        }

        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            var viewModel = this.BindingContext as MedicalHistoryViewModel;
            // With any other context, or none, the edit/delete flag keeps its last value.
            if(viewModel != null)
            {
                _labTestingViewModel.IsEditDeleteVisble = !viewModel.IsLabTestViewOnly;
            }
            if (_labTestingViewModel != null)
            {
                _labTestingViewModel.ReloadLabResultData();
            }
                
        }

        private sealed partial class LabTestRowTemplate
        {
            internal object[] parentValues;
            internal object root;
        }
    }
}
