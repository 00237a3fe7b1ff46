/*
 * Hosts antibody titer results inside a medical history screen: the view's own binding context is
 * the parent MedicalHistoryViewModel, while its content binds to a private AntibodyTiterViewModel.
 */
using RenlaVik.ViewModels.MedicalHistory;
using Xamarin.Forms;

namespace RenlaVik.Views.MedicalHistory
{
    public partial class AntibodyTiterView : BaseContentView
    {
        AntibodyTiterViewModel _antibodyTiterViewModel;

        public int ShouldReloadAntibodyTiterResults
        {
            get { return (int)GetValue(ShouldReloadAntibodyTiterResultsProperty); }
            set { SetValue(ShouldReloadAntibodyTiterResultsProperty, value); }
        }

        public AntibodyTiterView()
        {
            InitializeComponent();
            _antibodyTiterViewModel = new AntibodyTiterViewModel();
            // Binding only the content leaves this view's BindingContext to the parent, which
            // InvalidateLayout reads.
            this.Content.BindingContext = _antibodyTiterViewModel;
        }

        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            var historyViewModel = this.BindingContext as MedicalHistoryViewModel;
            if (historyViewModel != null)
            {
                // Edit and delete show only when the history is not view-only.
                _antibodyTiterViewModel.IsEditDeleteVisble = !historyViewModel.IsAntiBodyViewOnly;
            }
            if (_antibodyTiterViewModel != null)
            {
                // Runs on every layout invalidation.
                _antibodyTiterViewModel.ReloadAntibodyTiterData();
            }
        }
    }
}
