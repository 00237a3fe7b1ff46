/*
 * Xamarin.Forms page that loads its compiled XAML and binds it to a documents view model built
 * from the given item id and history type.
 */
using RenlaVik.Settings;
using RenlaVik.ViewModels.MedicalHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalHistoryDocumentsPage : BaseContentPage
    {
        #region Constructor

        public MedicalHistoryDocumentsPage(long itemId, MedicalHistoryType medicalHistoryType)
        {
            InitializeComponent();

            // Setting the context after InitializeComponent lets the XAML bindings resolve against
            // this view model.
            BindingContext = new MedicalHistoryDocumentsViewModel(itemId, medicalHistoryType);
        }

        #endregion
    }
}
