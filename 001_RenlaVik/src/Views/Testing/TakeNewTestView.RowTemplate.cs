/*
 * Builds, in code, the list cell for the take-new-test list. The cell is a rounded frame around a
 * two-column grid of seven label rows: a fixed key label in column 0 and an item-bound value label
 * in column 1. Tapping the grid invokes the list's ItemSelectedCommand with the row item. Labels
 * are built through CreateKeyLabel or CreateDataLabel, which both use CreateLabel for grid
 * placement and theme colors. Font sizes come from bindings to the list's BindingContext, and
 * colors and converters come from FindResource.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenlaVik.Resx;

namespace RenlaVik.Views.Testing
{
	public partial class TakeNewTestView : BaseContentView
	{
		private ViewCell CreateTestItemCell()
		{
			var grid = new Grid
			{
				RowSpacing = 8,
				Margin = new Thickness(0, 5, 0, 5)
			};

			var tapGesture = new TapGestureRecognizer();
			// The source is takeNewTestList rather than the cell, because the cell's
			// BindingContext is the row item; the path reaches the list's own BindingContext to
			// find the command.
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemSelectedCommand", source: takeNewTestList));
			// Path "." passes the whole row item as the command parameter.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			grid.GestureRecognizers.Add(tapGesture);

			// One auto-height row per pair: testing key, name, gender, ethnicity, race, email and
			// status fill rows 0 to 6.
			for (int row = 0; row < 7; row++)
			{
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}
			// Column 0 sizes to the widest key label, and column 1 takes the remaining width for
			// the values.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var keyLabelStyle = CreateLabelStyle(new Thickness(10, 0, 5, 0), "BindingContext.TestingResultKeyFont", "OpenSans-Regular");
			var testingKeyDataLabelStyle = CreateLabelStyle(new Thickness(10, 0, 0, 0), "BindingContext.TestingResultTestKeyDataFont", "OpenSans-Bold");
			var dataLabelStyle = CreateLabelStyle(new Thickness(10, 0, 0, 0), "BindingContext.TestingResultDataFont", "OpenSans-Regular");
			var statusLabelStyle = CreateLabelStyle(new Thickness(10, 0, 0, 0), "BindingContext.TestingResultDataFont", "OpenSans-Bold");
			// The same Style objects are assigned directly to the labels below; these entries also
			// make them reachable by key inside the grid.
			grid.Resources.Add("KeyLabelStyle", keyLabelStyle);
			grid.Resources.Add("TestingKeyDataLabelStyle", testingKeyDataLabelStyle);
			grid.Resources.Add("DataLabelStyle", dataLabelStyle);
			grid.Resources.Add("StatusLabelStyle", statusLabelStyle);

			var testingKeyLabel = CreateKeyLabel(0, AppResources.Testing_Key, keyLabelStyle);
			// A locally set margin takes precedence over the style's Margin setter, so the first
			// and last rows get extra top and bottom spacing inside the zero-padding frame.
			testingKeyLabel.Margin = new Thickness(10, 10, 5, 0);
			grid.Children.Add(testingKeyLabel);

			var testingKeyDataLabel = CreateDataLabel(0, "TestingKey", "NullStringToHyphenConverter", testingKeyDataLabelStyle);
			testingKeyDataLabel.Margin = new Thickness(10, 10, 0, 0);
			grid.Children.Add(testingKeyDataLabel);

			grid.Children.Add(CreateKeyLabel(1, AppResources.Name, keyLabelStyle));

			var nameLabel = CreateLabel(1, 1, dataLabelStyle, "LightAppBlackColor", "DarkAppBlackColor");
			var formattedName = new FormattedString();
			// The three name parts are bound as separate spans joined by literal single spaces.
			formattedName.Spans.Add(CreateNameSpan("FirstName"));
			formattedName.Spans.Add(new Span { Text = " " });
			formattedName.Spans.Add(CreateNameSpan("MiddleName"));
			formattedName.Spans.Add(new Span { Text = " " });
			formattedName.Spans.Add(CreateNameSpan("LastName"));
			nameLabel.FormattedText = formattedName;
			grid.Children.Add(nameLabel);

			grid.Children.Add(CreateKeyLabel(2, AppResources.Gender, keyLabelStyle));
			grid.Children.Add(CreateDataLabel(2, "GenderName", "NullStringToHyphenConverter", dataLabelStyle));

			grid.Children.Add(CreateKeyLabel(3, AppResources.Ethnicity, keyLabelStyle));
			grid.Children.Add(CreateDataLabel(3, "EthnicityName", "NullStringToHyphenConverter", dataLabelStyle));

			grid.Children.Add(CreateKeyLabel(4, AppResources.Race, keyLabelStyle));
			grid.Children.Add(CreateDataLabel(4, "RaceName", "NullStringToHyphenConverter", dataLabelStyle));

			grid.Children.Add(CreateKeyLabel(5, AppResources.Email, keyLabelStyle));
			grid.Children.Add(CreateDataLabel(5, "Email", "NullStringToHyphenConverter", dataLabelStyle));

			var statusKeyLabel = CreateKeyLabel(6, AppResources.Status, keyLabelStyle);
			statusKeyLabel.Margin = new Thickness(10, 0, 5, 10);
			grid.Children.Add(statusKeyLabel);

			// The status value is bound to EmailNotificationStatus through a different converter
			// from the other rows and uses the bold style.
			var statusDataLabel = CreateDataLabel(6, "EmailNotificationStatus", "StatusBoolToValueConverter", statusLabelStyle);
			statusDataLabel.Margin = new Thickness(10, 0, 0, 10);
			grid.Children.Add(statusDataLabel);

			var frame = new Frame
			{
				StyleId = "takeNewTestListFrame",
				Margin = new Thickness(0, 0, 0, 5),
				Padding = new Thickness(0),
				HasShadow = false,
				CornerRadius = 6,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Content = grid
			};
			// These attached properties take effect only when the frame's parent is a Grid.
			Grid.SetRow(frame, 1);
			Grid.SetColumn(frame, 0);
			Grid.SetColumnSpan(frame, 2);
			// The background switches between the light and dark resource colors with the app
			// theme.
			frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("LightAppWhiteColor"), (Color)FindResource("DarkAppListCellBGColor"));

			return new ViewCell { View = frame };
		}

		private Style CreateLabelStyle(Thickness margin, string fontSizePath, string fontFamily)
		{
			var style = new Style(typeof(Label));
			style.Setters.Add(new Setter { Property = View.MarginProperty, Value = margin });
			// The setter's value is a Binding with takeNewTestList as its source, so label font
			// size follows a property of the list's BindingContext, such as
			// BindingContext.TestingResultKeyFont.
			style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding(fontSizePath, source: takeNewTestList) });
			style.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = fontFamily });
			style.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
			return style;
		}

		private Label CreateKeyLabel(int row, string text, Style style)
		{
			// Key labels always go in column 0 with the gray theme colors and fixed text.
			var label = CreateLabel(row, 0, style, "LightTestingResultKitDarkGrayColor", "DarkTestingResultKitDarkGrayColor");
			label.Text = text;
			return label;
		}

		private Label CreateDataLabel(int row, string path, string converterKey, Style style)
		{
			var label = CreateLabel(row, 1, style, "LightAppBlackColor", "DarkAppBlackColor");
			// Value labels go in column 1, and their text is bound to a row item property through
			// the converter found under converterKey.
			label.SetBinding(Label.TextProperty, new Binding(path, converter: (IValueConverter)FindResource(converterKey)));
			return label;
		}

		private Label CreateLabel(int row, int column, Style style, string lightColorKey, string darkColorKey)
		{
			var label = new Label { Style = style };
			Grid.SetRow(label, row);
			Grid.SetColumn(label, column);
			// The label's text color follows the current app theme, choosing between the light and
			// dark color resources.
			label.SetAppThemeColor(Label.TextColorProperty, (Color)FindResource(lightColorKey), (Color)FindResource(darkColorKey));
			return label;
		}

		private Span CreateNameSpan(string path)
		{
			var span = new Span();
			span.SetBinding(Span.TextProperty, new Binding(path, converter: (IValueConverter)FindResource("NullStringConverter")));
			return span;
		}

		private object FindResource(string key)
		{
			// The view's own resources are searched first, then the application resources, and
			// null is returned when neither holds the key.
			if (Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
