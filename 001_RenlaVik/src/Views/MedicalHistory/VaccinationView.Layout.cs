/*
 * Builds the vaccination page in code as a bound list with an empty-state label, covered by a busy
 * overlay while IsPageBusy is true.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenlaVik.Services;
using RenlaVik.ViewModels;
using RenlaVik.Models;
using RenlaVik.Resx;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VaccinationView : BaseContentView
    {
        /// <summary>
        /// Throws if the resource key is missing or holds a non-Color value.
        /// </summary>
        private static Color AppColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// The overlay is added after the list so it draws on top.
        /// </summary>
        private void InitializeComponent()
        {
            vaccinationList = new ListView(ListViewCachingStrategy.RecycleElement);
            activityContent = new ContentView();
            activityStack = new StackLayout();
            actIndicator = new ActivityIndicator();

            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColor("LightAppWhiteColor"), AppColor("DarkAppBGBlackColor"));
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var rootLayout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var listContent = new ContentView();
            AbsoluteLayout.SetLayoutBounds(listContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listContent, AbsoluteLayoutFlags.All);

            var listGrid = new Grid { RowSpacing = 0 };
            listGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColor("LightAppPageBGColor"), AppColor("DarkAppPageBGColor"));
            listGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var noResultsLabel = new Label
            {
                Text = AppResources.Nothing_to_show,
                FontSize = 16,
                FontFamily = "OpenSans-Light",
                HeightRequest = 25,
                Margin = new Thickness(0, 30, 0, 10),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(noResultsLabel, 0);
            Grid.SetColumn(noResultsLabel, 0);
            Grid.SetColumnSpan(noResultsLabel, 3);
            noResultsLabel.SetAppThemeColor(Label.TextColorProperty, AppColor("LightAppDarkGrayColor"), AppColor("DarkAppBlackColor"));
            noResultsLabel.SetBinding(VisualElement.IsVisibleProperty, "NoResultsWarningVisible");
            listGrid.Children.Add(noResultsLabel);

            Grid.SetRow(vaccinationList, 0);
            Grid.SetColumn(vaccinationList, 0);
            Grid.SetColumnSpan(vaccinationList, 3);
            vaccinationList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "VaccinationDisplayedList");
            vaccinationList.HasUnevenRows = true;
            vaccinationList.SeparatorVisibility = SeparatorVisibility.None;
            vaccinationList.SeparatorColor = Color.Transparent;
            vaccinationList.SetBinding(VisualElement.IsVisibleProperty, "VaccinationListVisible");
            vaccinationList.SelectionMode = ListViewSelectionMode.None;
            vaccinationList.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColor("LightAppPageBGColor"), AppColor("DarkAppPageBGColor"));
            vaccinationList.ItemTemplate = new DataTemplate(LoadVaccinationItemTemplate);
            listGrid.Children.Add(vaccinationList);

            listContent.Content = listGrid;
            rootLayout.Children.Add(listContent);

            activityContent.Margin = new Thickness(0);
            activityContent.BackgroundColor = Color.Transparent;
            activityContent.SetBinding(VisualElement.IsVisibleProperty, "IsPageBusy");
            AbsoluteLayout.SetLayoutBounds(activityContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(activityContent, AbsoluteLayoutFlags.All);

            activityStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColor("LightAlertBGWhiteColor"), AppColor("DarkAlertBGBlackColor"));
            activityStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            activityStack.VerticalOptions = LayoutOptions.FillAndExpand;
            activityStack.SetBinding(VisualElement.IsVisibleProperty, "IsPageBusy");

            actIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, AppColor("LightAppDarkPurpleColor"), AppColor("DarkAppBlackColor"));
            actIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsPageBusy");
            actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsPageBusy");
            actIndicator.HorizontalOptions = LayoutOptions.Center;
            actIndicator.VerticalOptions = LayoutOptions.FillAndExpand;
            activityStack.Children.Add(actIndicator);

            activityContent.Content = activityStack;
            rootLayout.Children.Add(activityContent);

            Content = rootLayout;
        }
    }

}
