/*
 * Builds, in code, the row template for a list of antibody titer records. Each row is a rounded
 * frame holding a five-row grid: four label pairs for test type, date, lab name and result, then a
 * separator and a strip of buttons. Per-row data binds to the row's item. Fonts, commands and the
 * edit/delete visibility flag bind to the BindingContext of the `antibodyTiterList` element, so
 * one view model drives every row. Colours come from resource dictionaries and switch between
 * light and dark theme values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenlaVik.Controls;
using RenlaVik.Helpers;
using RenlaVik.Resx;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AntibodyTiterView : BaseContentView
    {
        /// <summary>
        /// Looks the key up in this view's own dictionary first, so a local entry overrides one
        /// with the same key in the application dictionary. Otherwise it reads the application
        /// dictionary's indexer directly, without a TryGetValue check.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Casts the resource to Color, so a key holding any other type throws InvalidCastException
        /// here rather than when the colour is applied.
        /// </summary>
        private Color ColorResource(string key)
        {
            return (Color)FindResource(key);
        }

        private DataTemplate CreateAntibodyTiterTemplate()
        {
            // The factory lambda runs once for each cell the list creates. Every row therefore
            // gets its own frame, grid, styles and buttons, and nothing in the lambda is shared
            // between rows.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var antibodyTiterFrame = new Frame
                {
                    StyleId = "antibodyTiterFrame",
                    Margin = new Thickness(0, 0, 0, 5),
                    Padding = new Thickness(0),
                    HasShadow = false,
                    CornerRadius = 6f,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // These attached Grid values are read only if the frame is placed in a Grid; the
                // cell's View is the frame itself.
                Grid.SetRow(antibodyTiterFrame, 1);
                Grid.SetColumn(antibodyTiterFrame, 0);
                Grid.SetColumnSpan(antibodyTiterFrame, 2);
                antibodyTiterFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    ColorResource("LightAppWhiteColor"), ColorResource("DarkAppListCellBGColor"));

                var grid = new Grid
                {
                    RowSpacing = 10,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 15, 0, 15)
                };
                // All five rows size to their content: rows 0 to 3 hold the label pairs, and row 4
                // holds the separator and the buttons. The first column is as wide as the widest
                // key label, and the data column takes the remaining width.
                for (int i = 0; i < 5; i++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var keyLabelStyle = new Style(typeof(Label));
                keyLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 0, 0) });
                // The font size binds with the list element as its source, not the row item.
                // Changing `TestingResultKeyFont` on the list's view model therefore resizes the
                // key labels in every row at once.
                keyLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding("BindingContext.TestingResultKeyFont", source: antibodyTiterList) });
                keyLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-Regular" });
                keyLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
                // The style is also assigned directly to each label below, so this dictionary
                // entry is not what applies it.
                grid.Resources.Add("KeyLabelStyle", keyLabelStyle);

                var dataLabelStyle = new Style(typeof(Label));
                dataLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(8, 0, 5, 0) });
                dataLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding("BindingContext.TestingResultDataFont", source: antibodyTiterList) });
                dataLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-SemiBold" });
                dataLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
                grid.Resources.Add("DataLabelStyle", dataLabelStyle);

                // Local helper that places a fixed caption in column 0 of the given row. The
                // caption text comes from AppResources, and the text colour comes from the theme
                // resources.
                Label CreateKeyLabel(string text, int row)
                {
                    var label = new Label { Text = text, Style = keyLabelStyle };
                    label.SetAppThemeColor(Label.TextColorProperty,
                        ColorResource("LightTestingResultKitDarkGrayColor"), ColorResource("DarkTestingResultKitDarkGrayColor"));
                    Grid.SetRow(label, row);
                    Grid.SetColumn(label, 0);
                    return label;
                }

                // Local helper that places a bound value in column 1 of the given row, so it lines
                // up with the key label created for the same row.
                Label CreateDataLabel(BindingBase textBinding, int row)
                {
                    var label = new Label { Style = dataLabelStyle };
                    label.SetBinding(Label.TextProperty, textBinding);
                    label.SetAppThemeColor(Label.TextColorProperty,
                        ColorResource("LightAppBlackColor"), ColorResource("DarkAppBlackColor"));
                    Grid.SetRow(label, row);
                    Grid.SetColumn(label, 1);
                    return label;
                }

                // The hyphen converter is shared by the test type, lab name and result bindings.
                var hyphenConverter = (IValueConverter)FindResource("NullStringToHyphenConverter");

                var testTypeKeyLabel = CreateKeyLabel(AppResources.Test_Type, 0);
                // A margin set locally overrides the style's margin setter. Row 0 gets an extra 10
                // on top, and row 3 below gets an extra 10 at the bottom. This pads the block of
                // labels without changing the grid's spacing.
                testTypeKeyLabel.Margin = new Thickness(10, 10, 0, 0);
                grid.Children.Add(testTypeKeyLabel);

                var testTypeDataLabel = CreateDataLabel(new Binding("TestType", converter: hyphenConverter), 0);
                testTypeDataLabel.Margin = new Thickness(8, 10, 5, 0);
                grid.Children.Add(testTypeDataLabel);

                grid.Children.Add(CreateKeyLabel(AppResources.Test_Date, 1));
                // The binding runs the converter first and then applies the StringFormat to the
                // converted value. The label shows month/day/four-digit year only if the converter
                // hands back something that format can act on.
                grid.Children.Add(CreateDataLabel(new Binding("TestDate",
                    converter: (IValueConverter)FindResource("DateTimeToStringFormatConverter"),
                    stringFormat: "{0:MM/dd/yyyy}"), 1));

                grid.Children.Add(CreateKeyLabel(AppResources.Lab_Name, 2));
                grid.Children.Add(CreateDataLabel(new Binding("LabName", converter: hyphenConverter), 2));

                var resultKeyLabel = CreateKeyLabel(AppResources.Result, 3);
                resultKeyLabel.Margin = new Thickness(10, 0, 0, 10);
                grid.Children.Add(resultKeyLabel);

                var resultDataLabel = CreateDataLabel(new Binding("Result", converter: hyphenConverter), 3);
                resultDataLabel.Margin = new Thickness(8, 0, 5, 10);
                grid.Children.Add(resultDataLabel);

                var separator = new BoxView
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Start
                };
                // The separator and the buttons share row 4. Because the separator is anchored
                // with VerticalOptions Start, it draws as a 1-unit line across the top of that
                // row, above the buttons.
                Grid.SetRow(separator, 4);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                separator.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    ColorResource("LightAppPageBGColor"), ColorResource("LightTestingResultKitDarkGrayColor"));
                grid.Children.Add(separator);

                var buttonsLayout = new StackLayout
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    Padding = new Thickness(0),
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(buttonsLayout, 4);
                Grid.SetColumn(buttonsLayout, 0);
                Grid.SetColumnSpan(buttonsLayout, 2);

                // Its text, padding and font family are set through the Button bindable
                // properties, not as initializer properties.
                var viewDocumentsButton = new MultiLineButton
                {
                    StyleId = "ViewDocumentsButton",
                    Margin = new Thickness(0),
                    HeightRequest = 40,
                    WidthRequest = 150,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                viewDocumentsButton.SetValue(Button.PaddingProperty, new Thickness(0));
                viewDocumentsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ViewDocumentsCommand", source: antibodyTiterList));
                // Binding "." passes the row's own item as the command parameter, so the command
                // receives the record whose row was tapped. The delete and edit buttons below do
                // the same.
                viewDocumentsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                viewDocumentsButton.SetBinding(Button.FontSizeProperty, new Binding("BindingContext.SubmitButtonFont", source: antibodyTiterList));
                viewDocumentsButton.SetValue(Button.FontFamilyProperty, "OpenSans-Bold");
                viewDocumentsButton.SetValue(Button.TextProperty, AppResources.View_Documents);
                viewDocumentsButton.SetAppThemeColor(Button.TextColorProperty,
                    ColorResource("LightAppBlueColor"), ColorResource("LightAppBlueColor"));
                buttonsLayout.Children.Add(viewDocumentsButton);

                var deleteDetailsButton = new Button
                {
                    StyleId = "DeleteDetailsButton",
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HeightRequest = 40,
                    WidthRequest = 90,
                    FontFamily = "OpenSans-Bold",
                    Text = AppResources.Delete,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Delete and edit share the same visibility flag on the list's view model, so both
                // buttons show or hide together in every row. The documents button has no such
                // binding.
                deleteDetailsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsEditDeleteVisble", source: antibodyTiterList));
                deleteDetailsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteDetailsCommand", source: antibodyTiterList));
                deleteDetailsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                deleteDetailsButton.SetBinding(Button.FontSizeProperty, new Binding("BindingContext.SubmitButtonFont", source: antibodyTiterList));
                deleteDetailsButton.SetAppThemeColor(Button.TextColorProperty,
                    ColorResource("LightAppWarningRedColor"), ColorResource("LightAppWarningRedColor"));
                buttonsLayout.Children.Add(deleteDetailsButton);

                var viewDetailsButton = new Button
                {
                    StyleId = "ViewDetailsButton",
                    Margin = new Thickness(0, 0, 10, 0),
                    Padding = new Thickness(0),
                    HeightRequest = 40,
                    WidthRequest = 80,
                    FontFamily = "OpenSans-Bold",
                    Text = AppResources.Edit,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                viewDetailsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsEditDeleteVisble", source: antibodyTiterList));
                viewDetailsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditDetailsCommand", source: antibodyTiterList));
                viewDetailsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                viewDetailsButton.SetBinding(Button.FontSizeProperty, new Binding("BindingContext.SubmitButtonFont", source: antibodyTiterList));
                viewDetailsButton.SetAppThemeColor(Button.TextColorProperty,
                    ColorResource("LightAppBlueColor"), ColorResource("LightAppBlueColor"));
                buttonsLayout.Children.Add(viewDetailsButton);

                grid.Children.Add(buttonsLayout);

                // The frame is the cell's root view, and the grid becomes its single child.
                antibodyTiterFrame.Content = grid;
                cell.View = antibodyTiterFrame;
                return cell;
            });
        }
    }
}
