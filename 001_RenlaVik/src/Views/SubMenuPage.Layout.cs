/*
 * Builds the page in code: a three-row grid holds the nav bar, the web view and the credits, with
 * loading and image overlays on top, while wallet and audio overlays fill the whole page; all
 * content binds to the page's BindingContext.
 */
namespace RenlaVik.Views
{
	using System;
	using System.Linq;
	using Plugin.AudioRecorder;
	using RenlaVik.Layout;
	using RenlaVik.Resx;
	using RenlaVik.Services;
	using RenlaVik.ViewModels;
	using Xamarin.Forms;
	using Xamarin.Forms.PinchZoomImage;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubMenuPage: BaseContentPage
	{
		private SubMenuPage subMenuPage;
		private HybridWebView hybridWebView;
		private Button closeButton;
		private Button shareButton;
		private ContentView addWallet;
		private ContentView audioRecorder;
		private Sonde.AudioRecorderView AudioRecorderView;

		/// <summary>
		/// A missing key or a value that is not a Color makes the lookup or the cast throw.
		/// </summary>
		private static Color ResourceColor(string key)
		{
			return (Color)Application.Current.Resources[key];
		}

		/// <summary>
		/// Children added later are drawn above earlier ones, so the overlays must be added after
		/// the content they cover.
		/// </summary>
		private void InitializeComponent()
		{
			subMenuPage = this;

			this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			this.SetValue(NavigationPage.HasNavigationBarProperty, false);
			this.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("LightAppWhiteColor"), ResourceColor("DarkAppBGBlackColor"));

			var rootLayout = new AbsoluteLayout
			{
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var mainStack = new StackLayout();
			mainStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("LightAppWhiteColor"), ResourceColor("DarkAppBGBlackColor"));
			AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

			var mainGrid = new Grid
			{
				RowSpacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

			// Navigation bar
			var navBar = new CustomNavBarView();
			Grid.SetRow(navBar, 0);
			Grid.SetColumn(navBar, 0);
			navBar.SetBinding(CustomNavBarView.BackCommandProperty, new Binding("BindingContext.OnMenuSelected", source: this));
			navBar.SetValue(CustomNavBarView.IsRightImageVisibleProperty, true);
			navBar.SetBinding(CustomNavBarView.IsNotificationVisibleProperty, new Binding("BindingContext.IsNotificationVisible", source: this));
			navBar.SetValue(CustomNavBarView.IsRightButtonVisibleProperty, true);
			navBar.SetBinding(CustomNavBarView.RightButtonImageProperty, new Binding("BellNavIcon"));
			navBar.SetBinding(CustomNavBarView.RightButtonCommandProperty, new Binding("BindingContext.OnNotificatinsSelected", source: this));
			mainGrid.Children.Add(navBar);

			var contentBackground = new BoxView();
			Grid.SetRow(contentBackground, 1);
			Grid.SetRowSpan(contentBackground, 2);
			Grid.SetColumn(contentBackground, 0);
			contentBackground.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));
			mainGrid.Children.Add(contentBackground);

			// Web content
			hybridWebView = new HybridWebView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(hybridWebView, 1);
			Grid.SetColumn(hybridWebView, 0);
			hybridWebView.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));
			hybridWebView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWebViewVisible"));
			hybridWebView.SetBinding(HybridWebView.UriProperty, new Binding("WebViewSource"));
			mainGrid.Children.Add(hybridWebView);

			// Source credits
			var sourceStack = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Vertical
			};
			Grid.SetRow(sourceStack, 2);
			Grid.SetColumn(sourceStack, 0);
			sourceStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));
			sourceStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWebViewVisible"));

			var sourcePrefixSpan = new Span
			{
				Text = "Source ",
				FontFamily = "OpenSans-Light",
				FontSize = 12
			};
			sourcePrefixSpan.SetAppThemeColor(Span.TextColorProperty, ResourceColor("LightAppBlackColor"), ResourceColor("DarkAppBlackColor"));

			var sourceLinkSpan = new Span
			{
				Text = "Centers for Disease Control and Prevention",
				TextDecorations = TextDecorations.Underline,
				FontFamily = "OpenSans-Light",
				FontSize = 13
			};
			sourceLinkSpan.SetAppThemeColor(Span.TextColorProperty, ResourceColor("LightAppBlueColor"), ResourceColor("LightAppBlueColor"));
			var sourceLinkTap = new TapGestureRecognizer();
			sourceLinkTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("URLClickCommand"));
			sourceLinkSpan.GestureRecognizers.Add(sourceLinkTap);

			var sourceText = new FormattedString();
			sourceText.Spans.Add(sourcePrefixSpan);
			sourceText.Spans.Add(sourceLinkSpan);
			var sourceLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FormattedText = sourceText
			};
			sourceStack.Children.Add(sourceLabel);

			var authorSpan = new Span
			{
				Text = "Dr. Jordan Ellis",
				FontFamily = "OpenSans-Light",
				FontSize = 12
			};
			authorSpan.SetAppThemeColor(Span.TextColorProperty, ResourceColor("LightAppBlackColor"), ResourceColor("DarkAppBlackColor"));
			var authorText = new FormattedString();
			authorText.Spans.Add(authorSpan);
			var authorLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FormattedText = authorText
			};
			sourceStack.Children.Add(authorLabel);

			var authorTitleSpan = new Span
			{
				Text = "MD. Associate Medical Director, ObraVo Inc.",
				FontFamily = "OpenSans-Light",
				FontSize = 11
			};
			authorTitleSpan.SetAppThemeColor(Span.TextColorProperty, ResourceColor("LightAppBlackColor"), ResourceColor("DarkAppBlackColor"));
			var authorTitleText = new FormattedString();
			authorTitleText.Spans.Add(authorTitleSpan);
			var authorTitleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FormattedText = authorTitleText
			};
			sourceStack.Children.Add(authorTitleLabel);

			mainGrid.Children.Add(sourceStack);

			// Loading overlay
			var loadingBackground = new BoxView
			{
				Opacity = 0.5
			};
			Grid.SetRow(loadingBackground, 1);
			Grid.SetRowSpan(loadingBackground, 2);
			Grid.SetColumn(loadingBackground, 0);
			loadingBackground.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
			loadingBackground.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("LightAppPageBGColor"), ResourceColor("DarkAppPageBGColor"));
			mainGrid.Children.Add(loadingBackground);

			var loadingStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(loadingStack, 1);
			Grid.SetColumn(loadingStack, 0);
			loadingStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));

			var loadingIndicator = new ActivityIndicator
			{
				Scale = 1.5,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			loadingIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, ResourceColor("LightAppBlueColor"), ResourceColor("DarkAppBlackColor"));
			loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
			loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
			loadingStack.Children.Add(loadingIndicator);
			mainGrid.Children.Add(loadingStack);

			// Image viewer overlay
			var imageBackground = new BoxView
			{
				Opacity = 0.6
			};
			Grid.SetRow(imageBackground, 0);
			Grid.SetRowSpan(imageBackground, 3);
			Grid.SetColumn(imageBackground, 0);
			imageBackground.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImage"));
			imageBackground.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("LightAppBlackColor"), ResourceColor("DarkAppBlackColor"));
			mainGrid.Children.Add(imageBackground);

			var imageStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(10)
			};
			Grid.SetRow(imageStack, 0);
			Grid.SetRowSpan(imageStack, 3);
			Grid.SetColumn(imageStack, 0);
			imageStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImage"));

			var imageGrid = new Grid
			{
				RowSpacing = 0,
				Margin = new Thickness(0)
			};
			imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			imageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

			var downloadedImage = new Image
			{
				Aspect = Aspect.AspectFit
			};
			downloadedImage.SetBinding(Image.SourceProperty, new Binding("DownLoadImage"));

			var pinchZoom = new PinchZoom
			{
				Margin = new Thickness(2),
				Content = downloadedImage
			};
			Grid.SetRow(pinchZoom, 0);
			pinchZoom.SetBinding(VisualElement.HeightRequestProperty, new Binding("ImagViewHeight"));
			imageGrid.Children.Add(pinchZoom);

			var imageButtons = new StackLayout
			{
				Margin = new Thickness(0, 0, 0, 0),
				Orientation = StackOrientation.Horizontal,
				Spacing = 20,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(imageButtons, 1);

			closeButton = new Button
			{
				Padding = new Thickness(0),
				FontFamily = "OpenSans-Bold",
				Text = AppResources.Close,
				HeightRequest = 40,
				CornerRadius = 20,
				WidthRequest = 150,
				BorderWidth = 2,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0)
			};
			closeButton.SetBinding(Button.CommandProperty, new Binding("OnCloseImageCommand"));
			closeButton.SetBinding(Button.FontSizeProperty, new Binding("SubmitButtonFont"));
			closeButton.SetAppThemeColor(Button.TextColorProperty, ResourceColor("LightAppBlueColor"), ResourceColor("LightAppBlueColor"));
			closeButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("LightAppWhiteColor"), ResourceColor("DarkAppWhiteColor"));
			closeButton.SetAppThemeColor(Button.BorderColorProperty, ResourceColor("LightAppWhiteColor"), ResourceColor("LightAppWhiteColor"));
			imageButtons.Children.Add(closeButton);

			shareButton = new Button
			{
				Padding = new Thickness(0),
				FontFamily = "OpenSans-Bold",
				Text = AppResources.Share,
				HeightRequest = 40,
				CornerRadius = 20,
				WidthRequest = 150,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0)
			};
			shareButton.SetBinding(Button.CommandProperty, new Binding("OnShareImageCommand"));
			shareButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ImageShareVisible"));
			shareButton.SetBinding(Button.FontSizeProperty, new Binding("SubmitButtonFont"));
			shareButton.SetAppThemeColor(Button.TextColorProperty, ResourceColor("LightAppWhiteColor"), ResourceColor("DarkAppWhiteColor"));
			shareButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("LightAppBlueColor"), ResourceColor("LightAppBlueColor"));
			imageButtons.Children.Add(shareButton);

			imageGrid.Children.Add(imageButtons);
			imageStack.Children.Add(imageGrid);
			mainGrid.Children.Add(imageStack);

			mainStack.Children.Add(mainGrid);
			rootLayout.Children.Add(mainStack);

			// Wallet overlay
			var walletView = new AddWalletContentView();
			walletView.SetBinding(AddWalletContentView.ShouldReloadWalletProperty, new Binding("ShouldReloadWalletView"));
			addWallet = new ContentView
			{
				Margin = new Thickness(0, -60, 0, -60),
				BackgroundColor = Color.FromRgba(128, 128, 128, 192),
				Padding = new Thickness(10, 0),
				Content = walletView
			};
			addWallet.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddWalletIsVisible"));
			AbsoluteLayout.SetLayoutBounds(addWallet, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(addWallet, AbsoluteLayoutFlags.All);
			rootLayout.Children.Add(addWallet);

			// Audio recorder overlay
			AudioRecorderView = new Sonde.AudioRecorderView();
			AudioRecorderView.SetBinding(Sonde.AudioRecorderView.ShouldReloadAudioProperty, new Binding("SurveyIdForRecorder"));
			audioRecorder = new ContentView
			{
				Margin = new Thickness(0, -60, 0, -60),
				Padding = new Thickness(0),
				Content = AudioRecorderView
			};
			audioRecorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAddAudioIsVisible"));
			AbsoluteLayout.SetLayoutBounds(audioRecorder, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(audioRecorder, AbsoluteLayoutFlags.All);
			rootLayout.Children.Add(audioRecorder);

			Content = rootLayout;
		}
	}
}
