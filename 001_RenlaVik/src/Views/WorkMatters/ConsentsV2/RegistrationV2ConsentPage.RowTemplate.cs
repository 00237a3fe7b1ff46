/*
 * Builds, in code, the row template for the consent list. Each row is a rounded frame around a
 * tappable horizontal layout, which holds a two-line description-and-status block or a single
 * description label, followed by an arrow image. Row text binds to the item's Description,
 * StatusString and StatusStringColor. The tap command and the arrow icon bind through
 * consentListView to that list's binding context. Theme colours and converters come from
 * FindResource.
 */
using Xamarin.Forms;

namespace RenlaVik.Views.WorkMatters.ConsentsV2
{
    public partial class RegistrationV2ConsentPage : BaseContentPage
    {
        /// <summary>
        /// Looks in the page's own Resources first, then in Application.Current.Resources; a key
        /// missing from both makes the application dictionary's indexer throw, and callers cast the
        /// result, so a wrong type also fails at cell creation.
        /// </summary>
        object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        DataTemplate LoadDataTemplate()
        {
            // The factory runs for each cell the list creates, so every row gets its own views and
            // gesture, and resources are looked up again each time.
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                // The source is consentListView, so the path resolves against the list's binding
                // context rather than the row item; consentListView must already be set when cells
                // are built.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DownArrowTapCommand", source: consentListView));
                // "." passes the row's own bound item as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                //description and status
                var descriptionWithStatusLabel = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    FontSize = 15,
                    FontFamily = "OpenSans-Medium",
                    BackgroundColor = Color.Transparent,
                };
                descriptionWithStatusLabel.SetBinding(Label.TextProperty, "Description");
                descriptionWithStatusLabel.SetAppThemeColor(Label.TextColorProperty,
                    (Color)FindResource("LightAppBlackColor"), (Color)FindResource("DarkAppBlackColor"));

                var statusLabel = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    FontSize = 13,
                    FontFamily = "OpenSans-Regular",
                    BackgroundColor = Color.Transparent,
                };
                statusLabel.SetBinding(Label.TextProperty, "StatusString");
                statusLabel.SetBinding(Label.TextColorProperty, "StatusStringColor");

                var statusLayout = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children = { descriptionWithStatusLabel, statusLabel }
                };
                // The status block's visibility follows StatusString through
                // NotificationMessageBoolConverter, while the plain descriptionLabel below uses
                // EmptyStringToTrueConverter on the same property, so these two converters decide
                // which description variant a row shows.
                statusLayout.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("StatusString", converter: (IValueConverter)FindResource("NotificationMessageBoolConverter")));

                //item description
                var descriptionLabel = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 15,
                    FontFamily = "OpenSans-Medium",
                    BackgroundColor = Color.Transparent,
                };
                descriptionLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("StatusString", converter: (IValueConverter)FindResource("EmptyStringToTrueConverter")));
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.SetAppThemeColor(Label.TextColorProperty,
                    (Color)FindResource("LightAppBlackColor"), (Color)FindResource("DarkAppBlackColor"));

                //Down
                var forwardImage = new Image()
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 20,
                    HeightRequest = 30,
                };
                // The icon comes from the list's binding context, not the item, so every row shows
                // the same arrow.
                forwardImage.SetBinding(Image.SourceProperty,
                    new Binding("BindingContext.ForwardIcon", source: consentListView));

                var contentLayout = new StackLayout
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(0),
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    GestureRecognizers = { tapGesture },
                    Children = { statusLayout, descriptionLabel, forwardImage }
                };

                var frame = new Frame
                {
                    Margin = new Thickness(20, 0, 20, 5),
                    HeightRequest = 50,
                    HasShadow = false,
                    CornerRadius = 5,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Content = contentLayout
                };
                // The row background switches between the light and dark resource colours as the
                // app theme changes.
                frame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    (Color)FindResource("LightAppWhiteColor"), (Color)FindResource("DarkAppBGBlackColor"));

                // The ListView needs a Cell, so the frame is wrapped as the ViewCell's view.
                return new ViewCell()
                {
                    View = frame
                };
            });
        }
    }
}
