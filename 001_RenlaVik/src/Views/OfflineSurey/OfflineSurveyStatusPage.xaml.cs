/*
 * Shows an offline survey status page whose bindings come from a view model built from the
 * constructor's four values, and stops the hardware back button from leaving the page.
 */
using RenlaVik.ViewModels.OfflineSurey;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.OfflineSurey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineSurveyStatusPage : BaseContentPage
    {
        public OfflineSurveyStatusPage(int questionId,bool isClearedToWork,bool firstQuestionSetNo,bool isGuestSurvey)
        {
            InitializeComponent();
            BindingContext = new OfflineSurveyStatusViewModel(questionId,isClearedToWork,firstQuestionSetNo,isGuestSurvey);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so Xamarin.Forms does not pop this
            // page.
            return true;
        }
    }
}
