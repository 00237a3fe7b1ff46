/*
 * Builds the view in code: a bound list or an empty-results label, under a busy overlay added last
 * so it draws on top.
 */
using RenlaVik.Models;
using RenlaVik.Resx;
using Xamarin.Forms;

namespace RenlaVik.Views.MedicalHistory
{
    public partial class AntibodyTiterView : BaseContentView
    {
        private void InitializeComponent()
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            NavigationPage.SetHasNavigationBar(this, false);
            this.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppWhiteColor"), ResourceColor("DarkAppBGBlackColor"));

            var rootLayout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var listContainer = new ContentView();
            AbsoluteLayout.SetLayoutBounds(listContainer, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listContainer, AbsoluteLayoutFlags.All);

            var listGrid = new Grid { RowSpacing = 0 };
            listGrid.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));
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
            noResultsLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("LightAppDarkGrayColor"), ResourceColor("DarkAppBlackColor"));
            noResultsLabel.SetBinding(IsVisibleProperty, "NoResultsWarningVisible");
            listGrid.Children.Add(noResultsLabel);

            antibodyTiterList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                SelectionMode = ListViewSelectionMode.None
            };
            Grid.SetRow(antibodyTiterList, 0);
            Grid.SetColumn(antibodyTiterList, 0);
            Grid.SetColumnSpan(antibodyTiterList, 3);
            antibodyTiterList.SetBinding(ListView.ItemsSourceProperty, "AntibodyTiterDisplayedList");
            antibodyTiterList.SetBinding(IsVisibleProperty, "AntibodyTiterListVisible");
            antibodyTiterList.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));

            antibodyTiterList.ItemTemplate = CreateAntibodyTiterTemplate();
            listGrid.Children.Add(antibodyTiterList);

            listContainer.Content = listGrid;
            rootLayout.Children.Add(listContainer);

            activityContent = new ContentView
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent
            };
            activityContent.SetBinding(IsVisibleProperty, "IsPageBusy");
            AbsoluteLayout.SetLayoutBounds(activityContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(activityContent, AbsoluteLayoutFlags.All);

            activityStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            activityStack.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAlertBGWhiteColor"), ResourceColor("DarkAlertBGBlackColor"));
            activityStack.SetBinding(IsVisibleProperty, "IsPageBusy");

            actIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            actIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, ResourceColor("LightAppDarkPurpleColor"), ResourceColor("DarkAppBlackColor"));
            actIndicator.SetBinding(IsVisibleProperty, "IsPageBusy");
            actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsPageBusy");

            activityStack.Children.Add(actIndicator);
            activityContent.Content = activityStack;
            rootLayout.Children.Add(activityContent);

            Content = rootLayout;
        }

        private static Color ResourceColor(string key)
        {
            // The cast requires each key to name a Color resource.
            return (Color)Application.Current.Resources[key];
        }
    }
}
