namespace RenlaVik.Views.Testing
{
    using RenlaVik.Resx;
    using RenlaVik.ViewModels.Testing;
    using RenlaVik.Views;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    /// <summary>
    /// Class for the Testing Page
    /// </summary>
    public partial class TestingPage : BaseContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestingPage"/> class.
        /// </summary>
        public TestingPage()
        {
            this.InitializeComponent();
            this.BindingContext = new TestingViewModel(this);
        }

        /// <inheritdoc/>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ShouldReloadTakeNewTest is used as a counter: while it is 0 nothing happens, so the
            // first appearance never triggers a reload. Once it is positive, each return to the
            // page bumps it, changing the bound value so TakeNewTestView sees a new value and can
            // reload.
            if ((this.BindingContext as TestingViewModel).ShouldReloadTakeNewTest > 0)
            {
                (this.BindingContext as TestingViewModel).ShouldReloadTakeNewTest += 1;
            }
        }

        /// <summary>
        /// Changes the tab color to active or inactive
        /// </summary>
        /// <param name="isTr">Define if it is for TR tab or Take New Test Tab</param>
        public void ChangeTabColor(bool isTr)
        {
            // Each pair below sets a light and a dark colour, so the highlight follows theme
            // changes without calling this again.
            Color activeColor = (Color)Application.Current.Resources["LightAppWhiteColor"];
            Color inActiveColor = (Color)Application.Current.Resources["LightInActiveTabWhiteColor"];
            Color darkActiveColor = (Color)Application.Current.Resources["DarkAppListCellBGColor"];
            Color darkInActiveColor = (Color)Application.Current.Resources["DarkInActiveTabWhiteColor"];
            // Exactly one tab is coloured active; the other always gets the inactive pair.
            if (isTr)
            {
                this.TRButton.SetAppThemeColor(Button.BackgroundColorProperty, activeColor, darkActiveColor);
                this.NTButton.SetAppThemeColor(Button.BackgroundColorProperty, inActiveColor, darkInActiveColor);
            }
            else
            {
                this.NTButton.SetAppThemeColor(Button.BackgroundColorProperty, activeColor, darkActiveColor);
                this.TRButton.SetAppThemeColor(Button.BackgroundColorProperty, inActiveColor, darkInActiveColor);
            }
        }
    }
}
