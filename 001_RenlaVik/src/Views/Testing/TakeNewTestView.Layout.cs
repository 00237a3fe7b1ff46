/*
 * Builds the test list page in code: an empty-state label and the list share one grid cell, and a
 * full-page busy overlay sits above both.
 */
using RenlaVik.Resx;
using Xamarin.Forms;

namespace RenlaVik.Views.Testing
{
    public partial class TakeNewTestView : BaseContentView
    {
        private void InitializeComponent()
        {
            SetThemeResource(this, VisualElement.BackgroundColorProperty, "LightAppWhiteColor", "DarkAppBGBlackColor");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(NavigationPage.HasNavigationBarProperty, false);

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
            SetThemeResource(listGrid, VisualElement.BackgroundColorProperty, "LightAppPageBGColor", "DarkAppPageBGColor");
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
            SetThemeResource(noResultsLabel, Label.TextColorProperty, "LightAppDarkGrayColor", "DarkAppBlackColor");
            noResultsLabel.SetBinding(VisualElement.IsVisibleProperty, "NoResultsWarningVisible");
            listGrid.Children.Add(noResultsLabel);

            takeNewTestList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = "takeNewTestList",
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                SelectionMode = ListViewSelectionMode.None
            };
            Grid.SetRow(takeNewTestList, 0);
            Grid.SetColumn(takeNewTestList, 0);
            Grid.SetColumnSpan(takeNewTestList, 3);
            takeNewTestList.SetBinding(ListView.ItemsSourceProperty, "NewTestingDisplayedList");
            takeNewTestList.SetBinding(VisualElement.IsVisibleProperty, "TestingListVisible");
            SetThemeResource(takeNewTestList, VisualElement.BackgroundColorProperty, "LightAppPageBGColor", "DarkAppPageBGColor");

            // Each cell is built in code by CreateTestItemCell, once per realized cell.
            takeNewTestList.ItemTemplate = new DataTemplate(CreateTestItemCell);
            listGrid.Children.Add(takeNewTestList);

            listContent.Content = listGrid;
            rootLayout.Children.Add(listContent);

            activityContent = new ContentView
            {
                StyleId = "activityContent",
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent
            };
            activityContent.SetBinding(VisualElement.IsVisibleProperty, "IsPageBusy");
            AbsoluteLayout.SetLayoutBounds(activityContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(activityContent, AbsoluteLayoutFlags.All);

            activityStack = new StackLayout
            {
                StyleId = "activityStack",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            SetThemeResource(activityStack, VisualElement.BackgroundColorProperty, "LightAlertBGWhiteColor", "DarkAlertBGBlackColor");
            activityStack.SetBinding(VisualElement.IsVisibleProperty, "IsPageBusy");

            actIndicator = new ActivityIndicator
            {
                StyleId = "actIndicator",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            SetThemeResource(actIndicator, ActivityIndicator.ColorProperty, "LightAppDarkPurpleColor", "DarkAppBlackColor");
            actIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsPageBusy");
            actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsPageBusy");
            activityStack.Children.Add(actIndicator);

            activityContent.Content = activityStack;
            rootLayout.Children.Add(activityContent);

            Content = rootLayout;
        }

        private static void SetThemeResource(BindableObject target, BindableProperty property, string lightKey, string darkKey)
        {
            var resources = Application.Current.Resources;
            // Both theme values are read once, when this runs.
            target.SetOnAppTheme<object>(property, resources[lightKey], resources[darkKey]);
        }
    }
}
