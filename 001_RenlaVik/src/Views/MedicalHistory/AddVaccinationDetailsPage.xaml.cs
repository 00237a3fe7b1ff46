using RenlaVik.Models.MedicalHistory;
using RenlaVik.ViewModels.MedicalHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddVaccinationDetailsPage : BaseContentPage
    {
        /// <summary>
        /// A null record adds a vaccination; a record edits it.
        /// </summary>
        public AddVaccinationDetailsPage(MedicalHistoryDetailModel medicalHistoryDetail)
        {
            InitializeComponent();
            // Each attached document's row is built by AttachedDocumentRowTemplate, which finds the
            // list by its name.
            attachedDocumentsList.ItemTemplate = new DataTemplate(() => new AttachedDocumentRowTemplate { parentValues = new object[] { attachedDocumentsList, this } }.LoadDataTemplate());
            BindingContext = new AddVaccinationDetailsViewModel(medicalHistoryDetail);
        }

        /// <summary>
        /// Scrolls down to the attached documents once one has been added.
        /// </summary>
        public void AnimateScrollView()
        {
            Device.BeginInvokeOnMainThread(() => scrollView.ScrollToAsync(attachedDocumentsList, ScrollToPosition.End, true));
        }

        private sealed partial class AttachedDocumentRowTemplate
        {
            internal object[] parentValues;
        }
    }
}
