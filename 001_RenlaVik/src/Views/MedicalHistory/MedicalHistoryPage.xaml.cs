/*
 * Code-behind for a page with three tab buttons. The constructor gives the page a
 * MedicalHistoryViewModel, each appearance bumps three reload counters on that view model, and
 * ChangeTabColor recolors the buttons from app resource colors in both light and dark themes.
 */
using RenlaVik.Resx;
using RenlaVik.ViewModels.MedicalHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalHistoryPage : BaseContentPage
    {
        public MedicalHistoryPage()
        {
            InitializeComponent();
            // Hands the view model a reference to this page.
            BindingContext = new MedicalHistoryViewModel(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((MedicalHistoryViewModel)BindingContext).ShouldReloadVaccinationResults++;
            ((MedicalHistoryViewModel)BindingContext).ShouldReloadAntibodyTiterResults++;
            ((MedicalHistoryViewModel)BindingContext).ShouldReloadLabTestResults++;
        }

        public void ChangeTabColor(string tabName)
        {
            Color activeColor = (Color)Application.Current.Resources["LightAppWhiteColor"];
            Color inactiveColor = (Color)Application.Current.Resources["LightInActiveTabWhiteColor"];
            Color darkActiveColor = (Color)Application.Current.Resources["DarkAppListCellBGColor"];
            Color darkInactiveColor = (Color)Application.Current.Resources["DarkInActiveTabWhiteColor"];

            // Exactly one button gets the active pair and the other two get the inactive pair; for
            // example, "testing" highlights only LabTestingBtn, while an unmatched name leaves all
            // colors as they were.
            if (tabName == "vaccination")
            {
                // The first color applies in the light theme and the second in the dark theme.
                VaccinationBtn.SetAppThemeColor(Button.BackgroundColorProperty, activeColor, darkActiveColor);
                AntibodyTiterBtn.SetAppThemeColor(Button.BackgroundColorProperty, inactiveColor, darkInactiveColor);
                LabTestingBtn.SetAppThemeColor(Button.BackgroundColorProperty, inactiveColor, darkInactiveColor);
            }
            else if (tabName == "antibodytitertest")
            {
                VaccinationBtn.SetAppThemeColor(Button.BackgroundColorProperty, inactiveColor, darkInactiveColor);
                AntibodyTiterBtn.SetAppThemeColor(Button.BackgroundColorProperty, activeColor, darkActiveColor);
                LabTestingBtn.SetAppThemeColor(Button.BackgroundColorProperty, inactiveColor, darkInactiveColor);
            }
            else if (tabName == "testing")
            {
                VaccinationBtn.SetAppThemeColor(Button.BackgroundColorProperty, inactiveColor, darkInactiveColor);
                AntibodyTiterBtn.SetAppThemeColor(Button.BackgroundColorProperty, inactiveColor, darkInactiveColor);
                LabTestingBtn.SetAppThemeColor(Button.BackgroundColorProperty, activeColor, darkActiveColor);
            }
        }
    }
}
