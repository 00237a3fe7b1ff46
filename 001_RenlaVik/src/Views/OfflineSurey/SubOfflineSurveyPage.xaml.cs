using System.Threading.Tasks;

using RenlaVik.Models;
using RenlaVik.ViewModels.OfflineSurey;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.OfflineSurey {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SubOfflineSurveyPage : BaseContentPage {
        public SubOfflineSurveyPage (bool isGuestSurvey) {
            InitializeComponent ();
            BindingContext = new SubOfflineSurveyViewModel (isGuestSurvey);
        }

        void CheckChange (System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e) {
            if (sender != null) {
                var checkBox = sender as CheckBox;
                if (checkBox != null && checkBox != null) {
                    // Boxes bound to anything other than an OfflineQuestionCheckItemModel are
                    // ignored.
                    var checkItem = checkBox.BindingContext as OfflineQuestionCheckItemModel;
                    if (checkItem != null) {
                        var viewModel = BindingContext as SubOfflineSurveyViewModel;
                        // Not awaited: the handler returns before the tick is recorded.
                        viewModel?.ExecuteCheckItemSelectedCommandAsync (checkItem, false);
                    }
                }
            }
        }


        public async Task ScrollToTop () {
            // Waits a fixed 100 ms, then jumps to the origin without animation.
            await Task.Delay (100);
            await scrollView.ScrollToAsync (0, 0, false);

        }

    }
}
