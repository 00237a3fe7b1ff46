using System;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace RenlaVik.Views
{
    /// <summary>
    /// The bar at the top of a page: a back button on the left that pops the page (ShouldPop) or
    /// runs BackCommand, and on the right either a text button or an image button (with a dot for
    /// new notifications), both running RightButtonCommand.
    /// </summary>
    public class CustomNavBarView : ContentView
    {
        #region --Bindable Properties--

        /// <summary>
        /// Only the back button is visible by default; the right-hand buttons stay hidden until
        /// IsRightButtonVisible is set.
        /// </summary>
        public static readonly BindableProperty IsBackButtonVisibleProperty =
            BindableProperty.Create(nameof(IsBackButtonVisible), typeof(bool), typeof(CustomNavBarView), true);

        public static readonly BindableProperty BackCommandProperty =
            BindableProperty.Create(nameof(BackCommand), typeof(ICommand), typeof(CustomNavBarView), null);

        /// <summary>
        /// When ShouldPop is true the back button pops the page and BackCommand is not run, even if
        /// it is set.
        /// </summary>
        public static readonly BindableProperty ShouldPopProperty =
            BindableProperty.Create(nameof(ShouldPop), typeof(bool), typeof(CustomNavBarView), false);

        /// <summary>
        /// Only this flag and IsRightImageVisible trigger UpdateRightButtons; text, image, font
        /// size and command reach the buttons through bindings.
        /// </summary>
        public static readonly BindableProperty IsRightButtonVisibleProperty =
            BindableProperty.Create(nameof(IsRightButtonVisible), typeof(bool), typeof(CustomNavBarView), false,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomNavBarView)bindable).UpdateRightButtons());

        public static readonly BindableProperty RightButtonCommandProperty =
            BindableProperty.Create(nameof(RightButtonCommand), typeof(ICommand), typeof(CustomNavBarView), null);

        public static readonly BindableProperty RightButtonTextProperty =
            BindableProperty.Create(nameof(RightButtonText), typeof(string), typeof(CustomNavBarView), null);

        /// <summary>
        /// The default is written as 14.0 because the default value's type must match the
        /// property's double type; an int literal would fail when the property is created.
        /// </summary>
        public static readonly BindableProperty RightButtonFontSizeProperty =
            BindableProperty.Create(nameof(RightButtonFontSize), typeof(double), typeof(CustomNavBarView), 14.0);

        public static readonly BindableProperty IsRightImageVisibleProperty =
            BindableProperty.Create(nameof(IsRightImageVisible), typeof(bool), typeof(CustomNavBarView), false,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomNavBarView)bindable).UpdateRightButtons());

        public static readonly BindableProperty RightButtonImageProperty =
            BindableProperty.Create(nameof(RightButtonImage), typeof(ImageSource), typeof(CustomNavBarView), null);

        public static readonly BindableProperty IsNotificationVisibleProperty =
            BindableProperty.Create(nameof(IsNotificationVisible), typeof(bool), typeof(CustomNavBarView), false);

        public bool IsBackButtonVisible
        {
            get { return (bool)GetValue(IsBackButtonVisibleProperty); }
            set { SetValue(IsBackButtonVisibleProperty, value); }
        }

        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        public bool ShouldPop
        {
            get { return (bool)GetValue(ShouldPopProperty); }
            set { SetValue(ShouldPopProperty, value); }
        }

        public bool IsRightButtonVisible
        {
            get { return (bool)GetValue(IsRightButtonVisibleProperty); }
            set { SetValue(IsRightButtonVisibleProperty, value); }
        }

        public ICommand RightButtonCommand
        {
            get { return (ICommand)GetValue(RightButtonCommandProperty); }
            set { SetValue(RightButtonCommandProperty, value); }
        }

        public string RightButtonText
        {
            get { return (string)GetValue(RightButtonTextProperty); }
            set { SetValue(RightButtonTextProperty, value); }
        }

        public double RightButtonFontSize
        {
            get { return (double)GetValue(RightButtonFontSizeProperty); }
            set { SetValue(RightButtonFontSizeProperty, value); }
        }

        public bool IsRightImageVisible
        {
            get { return (bool)GetValue(IsRightImageVisibleProperty); }
            set { SetValue(IsRightImageVisibleProperty, value); }
        }

        public ImageSource RightButtonImage
        {
            get { return (ImageSource)GetValue(RightButtonImageProperty); }
            set { SetValue(RightButtonImageProperty, value); }
        }

        public bool IsNotificationVisible
        {
            get { return (bool)GetValue(IsNotificationVisibleProperty); }
            set { SetValue(IsNotificationVisibleProperty, value); }
        }

        #endregion

        /// <summary>
        /// Kept as fields because UpdateRightButtons toggles them after construction; the other
        /// controls are reached only through bindings.
        /// </summary>
        readonly Button _rightTextButton;
        readonly Grid _rightImageGrid;

        public CustomNavBarView()
        {
            // Needs Application.Current and these resource keys when the bar is created; a missing
            // key throws here.
            this.SetAppThemeColor(BackgroundColorProperty, (Color)Application.Current.Resources["LightAppWhiteColor"], (Color)Application.Current.Resources["DarkAppBGBlackColor"]);

            var backButton = new ImageButton
            {
                Source = "backNavIcon",
                BackgroundColor = Color.Transparent,
                WidthRequest = 44,
                HeightRequest = 44,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // Bindings use source: this so they read the bar's own properties, not the
            // BindingContext inherited from the page.
            backButton.SetBinding(IsVisibleProperty, new Binding(nameof(IsBackButtonVisible), source: this));
            backButton.Clicked += OnBackClicked;

            _rightTextButton = new Button
            {
                BackgroundColor = Color.Transparent,
                FontFamily = "OpenSans-Bold",
                TextColor = (Color)Application.Current.Resources["LightAppBlueColor"],
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            _rightTextButton.SetBinding(Button.TextProperty, new Binding(nameof(RightButtonText), source: this));
            _rightTextButton.SetBinding(Button.FontSizeProperty, new Binding(nameof(RightButtonFontSize), source: this));
            _rightTextButton.SetBinding(Button.CommandProperty, new Binding(nameof(RightButtonCommand), source: this));

            var rightImageButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                WidthRequest = 44,
                HeightRequest = 44
            };
            rightImageButton.SetBinding(ImageButton.SourceProperty, new Binding(nameof(RightButtonImage), source: this));
            rightImageButton.SetBinding(ImageButton.CommandProperty, new Binding(nameof(RightButtonCommand), source: this));

            // InputTransparent lets taps on the dot reach the image button beneath it.
            var notificationDot = new BoxView
            {
                Color = (Color)Application.Current.Resources["LightAppRedColor"],
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                InputTransparent = true
            };
            notificationDot.SetBinding(IsVisibleProperty, new Binding(nameof(IsNotificationVisible), source: this));

            _rightImageGrid = new Grid
            {
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Children = { rightImageButton, notificationDot }
            };

            // All three children share the grid's single cell; their horizontal alignments keep
            // them apart.
            Content = new Grid
            {
                HeightRequest = 70,
                Children = { backButton, _rightTextButton, _rightImageGrid }
            };
            // Property-changed callbacks do not run for default values, so visibility is set once
            // here; with the defaults both right-hand elements start hidden.
            UpdateRightButtons();
        }

        /// <summary>
        /// The right button shows as an image when IsRightImageVisible, else as text.
        /// </summary>
        void UpdateRightButtons()
        {
            // Returns if a callback arrives before the constructor has created the buttons.
            if (_rightTextButton == null)
            {
                return;
            }
            _rightTextButton.IsVisible = IsRightButtonVisible && !IsRightImageVisible;
            _rightImageGrid.IsVisible = IsRightButtonVisible && IsRightImageVisible;
        }

        /// <summary>
        /// An async void handler has no caller to observe failures, so everything is caught and
        /// reported to App Center.
        /// </summary>
        async void OnBackClicked(object sender, EventArgs e)
        {
            try
            {
                if (ShouldPop)
                {
                    await Navigation.PopAsync();
                }
                else if (BackCommand != null && BackCommand.CanExecute(null))
                {
                    // A command whose CanExecute is false is skipped with no feedback.
                    BackCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
