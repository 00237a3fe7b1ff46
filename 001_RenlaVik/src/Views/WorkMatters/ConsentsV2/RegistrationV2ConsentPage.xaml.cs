/*
 * Builds a consent screen in code: a title, two reminder labels, a consent list and cancel/submit
 * buttons, bound by name to the view model's properties and commands. A busy overlay bound to
 * IsPageBusy sits over the content.
 */
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Resx;
using RenlaVik.ViewModels;
using RenlaVik.ViewModels.WorkMatters.ConsentsV2;
using Xamarin.Forms;

namespace RenlaVik.Views.WorkMatters.ConsentsV2
{
    public partial class RegistrationV2ConsentPage : BaseContentPage 
    {
        private ListView consentListView;
        private Button CancelButton;
        private Button SubmitButton;
        private ContentView activityContent;
        private StackLayout activityStack;
        private ActivityIndicator actIndicator;

        public RegistrationV2ConsentPage(RegistrationDataModel registrationData)
        {
            InitializeComponent();
            BindingContext = new RegistrationV2ConsentViewModel(registrationData);
        }

        /// <summary>
        /// Page resources are checked before application resources. A non-Color entry fails the
        /// cast, and a key missing from both fails the application lookup.
        /// </summary>
        private Color ResourceColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Color)value;
            }
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// The overlay is added to rootLayout after the main content, so it draws on top and covers
        /// the page while busy.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);
            this.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));

            var rootLayout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootLayout.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));

            var contentView = new ContentView();
            AbsoluteLayout.SetLayoutBounds(contentView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(contentView, AbsoluteLayoutFlags.All);

            var grid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titleLabel = new Label
            {
                Margin = new Thickness(20, 5, 20, 15),
                Text = AppResources.Consent,
                FontSize = 18,
                FontFamily = "OpenSans-SemiBold",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            titleLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("LightAppBlackColor"), ResourceColor("DarkAppBlackColor"));
            grid.Children.Add(titleLabel, 0, 0);

            var remindLaterLabel = new Label
            {
                Margin = new Thickness(20, 0, 20, 10),
                Padding = new Thickness(0),
                Text = AppResources.By_selecting_RemindMe_Later,
                BackgroundColor = Color.Transparent,
                FontSize = 14,
                FontFamily = "OpenSans-SemiBold",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            remindLaterLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("LightAppBlackColor"), ResourceColor("DarkAppBlackColor"));
            grid.Children.Add(remindLaterLabel, 0, 1);

            var remindLaterSecondLabel = new Label
            {
                Margin = new Thickness(20, 0, 20, 20),
                Padding = new Thickness(0),
                Text = AppResources.By_selecting_RemindMe_Later2,
                BackgroundColor = Color.Transparent,
                FontSize = 14,
                FontFamily = "OpenSans-SemiBold",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            remindLaterSecondLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("LightAppBlackColor"), ResourceColor("DarkAppBlackColor"));
            grid.Children.Add(remindLaterSecondLabel, 0, 2);

            consentListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = "consentListView",
                Margin = new Thickness(0, 0, 0, 10),
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                SelectionMode = ListViewSelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                ItemTemplate = LoadDataTemplate()
            };
            consentListView.SetBinding(ListView.ItemsSourceProperty, "RegistrationConsentModelsList");
            grid.Children.Add(consentListView, 0, 3);

            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(20, 5, 20, 15),
                Spacing = 10
            };

            CancelButton = new Button
            {
                StyleId = "CancelButton",
                Padding = new Thickness(0),
                FontFamily = "OpenSans-Bold",
                Text = AppResources.cancel,
                HeightRequest = 46,
                CornerRadius = 23,
                BorderWidth = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };
            CancelButton.SetBinding(Button.CommandProperty, "CancelButtonCommand");
            CancelButton.SetBinding(Button.FontSizeProperty, "SubmitButtonFont");
            CancelButton.SetAppThemeColor(Button.TextColorProperty, ResourceColor("LightAppBlueColor"), ResourceColor("LightAppBlueColor"));
            CancelButton.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppWhiteColor"), ResourceColor("LightAppWhiteColor"));
            CancelButton.SetAppThemeColor(Button.BorderColorProperty, ResourceColor("LightAppBlueColor"), Color.Transparent);
            buttonStack.Children.Add(CancelButton);

            SubmitButton = new Button
            {
                StyleId = "SubmitButton",
                Padding = new Thickness(0),
                FontFamily = "OpenSans-Bold",
                Text = AppResources.submit,
                HeightRequest = 46,
                CornerRadius = 23,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };
            SubmitButton.SetBinding(Button.CommandProperty, "ContinueButtonCommand");
            SubmitButton.SetBinding(Button.FontSizeProperty, "SubmitButtonFont");
            SubmitButton.SetAppThemeColor(Button.TextColorProperty, ResourceColor("LightAppWhiteColor"), ResourceColor("LightAppWhiteColor"));
            SubmitButton.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAppBlueColor"), ResourceColor("LightAppBlueColor"));
            buttonStack.Children.Add(SubmitButton);

            grid.Children.Add(buttonStack, 0, 4);

            contentView.Content = grid;
            rootLayout.Children.Add(contentView);

            activityContent = new ContentView
            {
                StyleId = "activityContent",
                Margin = new Thickness(0, -60, 0, -60),
                BackgroundColor = Color.Transparent
            };
            activityContent.SetBinding(IsVisibleProperty, "IsPageBusy");
            AbsoluteLayout.SetLayoutBounds(activityContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(activityContent, AbsoluteLayoutFlags.All);

            activityStack = new StackLayout
            {
                StyleId = "activityStack",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            activityStack.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightAlertBGWhiteColor"), ResourceColor("DarkAlertBGBlackColor"));
            activityStack.SetBinding(IsVisibleProperty, "IsPageBusy");

            actIndicator = new ActivityIndicator
            {
                StyleId = "actIndicator",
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
    }
}
