/*
 * Builds this view's layout in code: a grid holding an empty-state label and a lab-test list,
 * covered while busy by a full-size activity overlay.
 */
using System.Linq;
using RenlaVik.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    public partial class LabTestingView : BaseContentView
    {
        private static Color ResourceColor(string key)
        {
            // A missing resource key falls back to Color.Default.
            return Application.Current.Resources.TryGetValue(key, out var value) ? (Color)value : Color.Default;
        }

        private void InitializeComponent()
        {
            this.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppWhiteColor"), ResourceColor("DarkAppBGBlackColor"));
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(NavigationPage.HasNavigationBarProperty, false);

            var rootLayout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var pageContent = new ContentView();
            AbsoluteLayout.SetLayoutBounds(pageContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(pageContent, AbsoluteLayoutFlags.All);

            var contentGrid = new Grid { RowSpacing = 0 };
            contentGrid.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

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
            contentGrid.Children.Add(noResultsLabel);

            labTestList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                SelectionMode = ListViewSelectionMode.None
            };
            Grid.SetRow(labTestList, 0);
            Grid.SetColumn(labTestList, 0);
            Grid.SetColumnSpan(labTestList, 3);
            labTestList.SetBinding(ListView.ItemsSourceProperty, "LabTestDisplayedList");
            labTestList.SetBinding(IsVisibleProperty, "LabTestListVisible");
            labTestList.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));

            var itemTemplateLoader = new LabTestRowTemplate();
            var itemTemplate = new DataTemplate(() => itemTemplateLoader.LoadDataTemplate());
            itemTemplateLoader.parentValues = new object[] { itemTemplate, labTestList, contentGrid, pageContent, rootLayout, this };
            itemTemplateLoader.root = this;
            labTestList.ItemTemplate = itemTemplate;
            contentGrid.Children.Add(labTestList);

            pageContent.Content = contentGrid;
            rootLayout.Children.Add(pageContent);

            actIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            actIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, ResourceColor("LightAppDarkPurpleColor"), ResourceColor("DarkAppBlackColor"));
            actIndicator.SetBinding(IsVisibleProperty, "IsPageBusy");
            actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsPageBusy");

            activityStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            activityStack.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAlertBGWhiteColor"), ResourceColor("DarkAlertBGBlackColor"));
            activityStack.SetBinding(IsVisibleProperty, "IsPageBusy");
            activityStack.Children.Add(actIndicator);

            activityContent = new ContentView
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Content = activityStack
            };
            activityContent.SetBinding(IsVisibleProperty, "IsPageBusy");
            AbsoluteLayout.SetLayoutBounds(activityContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(activityContent, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(activityContent);

            Content = rootLayout;
        }
    }
}
