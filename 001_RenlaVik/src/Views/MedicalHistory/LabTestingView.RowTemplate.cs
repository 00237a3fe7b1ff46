/*
 * Builds, in code, the row template for a lab-test list: a ViewCell holding a rounded Frame with a
 * four-row key/value Grid, a separator and a row of Documents, Delete and Edit buttons. Values
 * that depend on the whole list come from the list's own BindingContext, reached through the named
 * "labTestList" element. Those values are the font sizes, the commands and the Delete/Edit
 * visibility. Styles and converters are looked up in parentValues first, then in the application
 * resources. Light/dark colours go through ThemeBinding, which runs an AppThemeBindingExtension
 * with a minimal service provider.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using RenlaVik.Resx;
using RenlaVik.Controls;

namespace RenlaVik.Views.MedicalHistory
{
	public partial class LabTestingView : BaseContentView
	{
		private sealed partial class LabTestRowTemplate
		{
			/// <summary>
			/// Each call creates a fresh cell and name scope, so every row owns its own named
			/// controls and no element is shared between rows.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();
				var nameScope = new NameScope();
				// The scope is attached before RegisterName runs, so later lookups by name on this
				// cell find the buttons and frame registered below.
				NameScope.SetNameScope(cell, nameScope);

				// The cell's own BindingContext is the row item, so list-level values are bound
				// with this element as source and a "BindingContext." path. If no parent scope
				// knows the name, this is null.
				object labTestList = FindReference("labTestList");
				// FindResource returns null for a missing key, and the cast then yields a null
				// converter rather than throwing.
				var nullStringToHyphenConverter = (IValueConverter)FindResource("NullStringToHyphenConverter");
				var dateTimeToStringFormatConverter = (IValueConverter)FindResource("DateTimeToStringFormatConverter");

				var frame = new Frame
				{
					Margin = new Thickness(0, 0, 0, 5),
					Padding = new Thickness(0),
					HasShadow = false,
					CornerRadius = 6f,
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				Grid.SetRow(frame, 1);
				Grid.SetColumn(frame, 0);
				Grid.SetColumnSpan(frame, 2);
				frame.SetBinding(VisualElement.BackgroundColorProperty,
					ThemeBinding(VisualElement.BackgroundColorProperty, FindResource("LightAppWhiteColor"), FindResource("DarkAppListCellBGColor")));
				RegisterName(nameScope, "LabTestFrame", frame);

				// The column widths keep the captions aligned: the Auto column fits the widest
				// caption and the Star column takes the remaining width for values.
				var grid = new Grid
				{
					RowSpacing = 10,
					ColumnSpacing = 0,
					Margin = new Thickness(0, 15, 0, 15)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var keyLabelStyle = new Style(typeof(Label));
				keyLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 0, 0) });
				keyLabelStyle.Setters.Add(new Setter
				{
					Property = Label.TextColorProperty,
					Value = ThemeBinding(Label.TextColorProperty, FindResource("LightTestingResultKitDarkGrayColor"), FindResource("DarkTestingResultKitDarkGrayColor"))
				});
				// Font size follows a value on the list's view model, so changing it there resizes
				// every row's captions at once.
				keyLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding("BindingContext.TestingResultKeyFont", source: labTestList) });
				keyLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-Regular" });
				keyLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
				grid.Resources.Add("KeyLabelStyle", keyLabelStyle);

				var dataLabelStyle = new Style(typeof(Label));
				dataLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(8, 0, 5, 0) });
				dataLabelStyle.Setters.Add(new Setter
				{
					Property = Label.TextColorProperty,
					Value = ThemeBinding(Label.TextColorProperty, FindResource("LightAppBlackColor"), FindResource("DarkAppBlackColor"))
				});
				dataLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding("BindingContext.TestingResultDataFont", source: labTestList) });
				dataLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-SemiBold" });
				dataLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
				grid.Resources.Add("DataLabelStyle", dataLabelStyle);

				// The first and last rows add 10 units of top or bottom margin on top of the
				// style, giving the card inner padding without a Grid padding.
				var testTypeKeyLabel = new Label { Text = AppResources.Test_Type, Style = keyLabelStyle, Margin = new Thickness(10, 10, 0, 0) };
				grid.Children.Add(testTypeKeyLabel, 0, 0);

				var testTypeLabel = new Label();
				testTypeLabel.SetBinding(Label.TextProperty, new Binding("TestType", converter: nullStringToHyphenConverter));
				testTypeLabel.Style = dataLabelStyle;
				testTypeLabel.Margin = new Thickness(8, 10, 5, 0);
				grid.Children.Add(testTypeLabel, 1, 0);

				var testDateKeyLabel = new Label { Text = AppResources.Test_Date, Style = keyLabelStyle };
				grid.Children.Add(testDateKeyLabel, 0, 1);

				var testDateLabel = new Label();
				// The converter runs first and the string format is applied to its result, giving
				// two-digit month and day and a four-digit year separated by slashes.
				testDateLabel.SetBinding(Label.TextProperty, new Binding("TestDate", converter: dateTimeToStringFormatConverter, stringFormat: "{0:MM/dd/yyyy}"));
				testDateLabel.Style = dataLabelStyle;
				grid.Children.Add(testDateLabel, 1, 1);

				var labNameKeyLabel = new Label { Text = AppResources.Lab_Name, Style = keyLabelStyle };
				grid.Children.Add(labNameKeyLabel, 0, 2);

				var labNameLabel = new Label();
				labNameLabel.SetBinding(Label.TextProperty, new Binding("LabName", converter: nullStringToHyphenConverter));
				labNameLabel.Style = dataLabelStyle;
				grid.Children.Add(labNameLabel, 1, 2);

				// Mirrors the first row: the extra bottom margin sits on the last data row instead
				// of the top.
				var resultKeyLabel = new Label { Text = AppResources.Result, Style = keyLabelStyle, Margin = new Thickness(10, 0, 0, 10) };
				grid.Children.Add(resultKeyLabel, 0, 3);

				var resultLabel = new Label();
				resultLabel.SetBinding(Label.TextProperty, new Binding("Result", converter: nullStringToHyphenConverter));
				resultLabel.Style = dataLabelStyle;
				resultLabel.Margin = new Thickness(8, 0, 5, 10);
				grid.Children.Add(resultLabel, 1, 3);

				var separator = new BoxView
				{
					Margin = new Thickness(10, 0, 10, 0),
					HeightRequest = 1,
					VerticalOptions = LayoutOptions.Start
				};
				separator.SetBinding(VisualElement.BackgroundColorProperty,
					ThemeBinding(VisualElement.BackgroundColorProperty, FindResource("LightAppPageBGColor"), FindResource("LightTestingResultKitDarkGrayColor")));
				// Column span 0 to 2 makes the line run under both columns. Row 4 is shared with
				// the buttons layout added below, so both occupy the same cell.
				grid.Children.Add(separator, 0, 2, 4, 5);

				var buttonsLayout = new StackLayout
				{
					Margin = new Thickness(10, 0, 0, 0),
					Padding = new Thickness(0),
					Spacing = 0,
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent
				};

				var viewDocumentsButton = new MultiLineButton
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					HeightRequest = 40,
					WidthRequest = 150
				};
				viewDocumentsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ViewDocumentsCommand", source: labTestList));
				// "." passes the row item itself as the command parameter, so the list-level
				// command knows which test was tapped.
				viewDocumentsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				viewDocumentsButton.SetBinding(Button.FontSizeProperty, new Binding("BindingContext.SubmitButtonFont", source: labTestList));
				viewDocumentsButton.FontFamily = "OpenSans-Bold";
				viewDocumentsButton.Text = AppResources.View_Documents;
				viewDocumentsButton.SetBinding(Button.TextColorProperty,
					ThemeBinding(Button.TextColorProperty, FindResource("LightAppBlueColor"), FindResource("LightAppBlueColor")));
				viewDocumentsButton.BackgroundColor = Color.Transparent;
				viewDocumentsButton.HorizontalOptions = LayoutOptions.StartAndExpand;
				RegisterName(nameScope, "ViewDocumentsButton", viewDocumentsButton);
				buttonsLayout.Children.Add(viewDocumentsButton);

				var deleteDetailsButton = new Button
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					HeightRequest = 40,
					WidthRequest = 90
				};
				// Delete and Edit share one visibility flag from the list's view model, while View
				// Documents has no such binding and always shows.
				deleteDetailsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsEditDeleteVisble", source: labTestList));
				deleteDetailsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteDetailsCommand", source: labTestList));
				deleteDetailsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				deleteDetailsButton.SetBinding(Button.FontSizeProperty, new Binding("BindingContext.SubmitButtonFont", source: labTestList));
				deleteDetailsButton.FontFamily = "OpenSans-Bold";
				deleteDetailsButton.Text = AppResources.Delete;
				deleteDetailsButton.SetBinding(Button.TextColorProperty,
					ThemeBinding(Button.TextColorProperty, FindResource("LightAppWarningRedColor"), FindResource("LightAppWarningRedColor")));
				deleteDetailsButton.BackgroundColor = Color.Transparent;
				deleteDetailsButton.HorizontalOptions = LayoutOptions.EndAndExpand;
				RegisterName(nameScope, "DeleteDetailsButton", deleteDetailsButton);
				buttonsLayout.Children.Add(deleteDetailsButton);

				var viewDetailsButton = new Button
				{
					Margin = new Thickness(0, 0, 10, 0),
					Padding = new Thickness(0),
					HeightRequest = 40,
					WidthRequest = 80
				};
				viewDetailsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsEditDeleteVisble", source: labTestList));
				viewDetailsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditDetailsCommand", source: labTestList));
				viewDetailsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				viewDetailsButton.SetBinding(Button.FontSizeProperty, new Binding("BindingContext.SubmitButtonFont", source: labTestList));
				viewDetailsButton.FontFamily = "OpenSans-Bold";
				viewDetailsButton.Text = AppResources.Edit;
				viewDetailsButton.SetBinding(Button.TextColorProperty,
					ThemeBinding(Button.TextColorProperty, FindResource("LightAppBlueColor"), FindResource("LightAppBlueColor")));
				viewDetailsButton.BackgroundColor = Color.Transparent;
				viewDetailsButton.HorizontalOptions = LayoutOptions.EndAndExpand;
				RegisterName(nameScope, "ViewDetailsButton", viewDetailsButton);
				buttonsLayout.Children.Add(viewDetailsButton);

				// Added after the separator, so the buttons are drawn above it in the same grid
				// cell.
				grid.Children.Add(buttonsLayout, 0, 2, 4, 5);

				frame.Content = grid;
				cell.View = frame;
				return cell;
			}

			/// <summary>
			/// Each entry of parentValues is searched in order, returning the first match.
			/// Application.Current resources are searched only when no parent has the key, and null
			/// means the key was found nowhere.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (object parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
					return appValue;
				return null;
			}

			/// <summary>
			/// Returns the first element with this name in any parent's name scope. A parent
			/// without a scope is skipped through the null-conditional.
			/// </summary>
			private object FindReference(string name)
			{
				foreach (object parent in parentValues)
				{
					if (parent is BindableObject bindable && NameScope.GetNameScope(bindable)?.FindByName(name) is object found)
						return found;
				}
				return null;
			}

			/// <summary>
			/// An existing StyleId is kept, so the registered name is only a fallback identifier
			/// for the element.
			/// </summary>
			private static void RegisterName(INameScope scope, string name, Element element)
			{
				scope.RegisterName(name, element);
				if (element.StyleId == null)
					element.StyleId = name;
			}

			/// <summary>
			/// Goes through the IMarkupExtension interface, so light and dark values are resolved
			/// for the given property just as when the extension appears in markup.
			/// </summary>
			private static BindingBase ThemeBinding(BindableProperty property, object light, object dark)
			{
				var extension = new AppThemeBindingExtension { Light = light, Dark = dark };
				return ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ThemeTargetProvider(property));
			}
		}

		/// <summary>
		/// Gives the markup extension only a target property. TargetObject is always null, because
		/// the resulting binding is applied later with SetBinding or a Setter.
		/// </summary>
		private sealed class ThemeTargetProvider : IServiceProvider, IProvideValueTarget
		{
			public ThemeTargetProvider(BindableProperty property)
			{
				TargetProperty = property;
			}

			public object TargetObject => null;

			public object TargetProperty { get; }

			public object GetService(Type serviceType)
			{
				// Any other service request gets null, so the extension sees this object only as
				// an IProvideValueTarget.
				return serviceType == typeof(IProvideValueTarget) ? this : null;
			}
		}
	}
}
