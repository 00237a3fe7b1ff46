/*
 * Builds in code the ViewCell that shows one vaccination record in a list. The cell is a rounded
 * Frame around an eight-row, two-column Grid of caption and value pairs, a separator and a bar of
 * three buttons. Value labels and command parameters bind to the row's own item. Fonts, commands
 * and button visibility bind through the BindingContext of the element found under the name
 * "vaccinationList". Colours come from ThemeBinding, which picks a light or dark resource, and
 * both FindResource and FindReference search parentValues in order before giving up.
 */
using RenlaVik.Controls;
using RenlaVik.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    public partial class VaccinationView : BaseContentView
    {
        private sealed partial class VaccinationRowTemplate
        {
            /// <summary>
            /// Every call builds a fresh cell with its own NameScope, so the same three button
            /// names can be registered again for each row.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                // Looked up once per cell and reused as the Source of every binding that reads
                // page-level values. The lookup goes through the name scopes of parentValues, and
                // a failed lookup gives null.
                object vaccinationList = FindReference("vaccinationList");

                var frame = new Frame
                {
                    Margin = new Thickness(0, 0, 0, 5),
                    Padding = new Thickness(0),
                    CornerRadius = 6f,
                    HasShadow = false
                };
                Grid.SetRow(frame, 0);
                Grid.SetColumn(frame, 0);
                // The background follows the app theme and switches between the light and dark
                // resource colours.
                frame.SetBinding(VisualElement.BackgroundColorProperty, ThemeBinding("LightAppWhiteColor", "DarkAppListCellBGColor"));

                var grid = new Grid
                {
                    RowSpacing = 8,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 15, 0, 10)
                };
                // Rows 0 to 6 hold the caption and value pairs, and row 7 is shared by the
                // separator and the button bar, so adding a field means adding a row here.
                for (int row = 0; row < 8; row++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }
                // A 6:8 star split gives captions 6/14 of the width. For example, 280 units of
                // width become 120 for captions and 160 for values.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });

                // Each key label gets this Style object directly through CreateKeyLabel. It is
                // also stored in the grid's resources under "KeyLabelStyle".
                var keyLabelStyle = new Style(typeof(Label));
                keyLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 0, 0) });
                // The setter value is itself a theme binding, so caption colour tracks the light
                // or dark theme.
                keyLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ThemeBinding("LightTestingResultKitDarkGrayColor", "DarkTestingResultKitDarkGrayColor") });
                // The binding's source is the list element, so changing TestingResultKeyFont on
                // its BindingContext resizes the captions in every row at once.
                keyLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding("BindingContext.TestingResultKeyFont", source: vaccinationList) });
                keyLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-Regular" });
                keyLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
                grid.Resources.Add("KeyLabelStyle", keyLabelStyle);

                var dataLabelStyle = new Style(typeof(Label));
                dataLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(8, 0, 5, 0) });
                dataLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ThemeBinding("LightAppBlackColor", "DarkAppBlackColor") });
                // Value font size follows TestingResultDataFont on the list's BindingContext, in
                // the same way as the captions.
                dataLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding("BindingContext.TestingResultDataFont", source: vaccinationList) });
                dataLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-SemiBold" });
                dataLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
                grid.Resources.Add("DataLabelStyle", dataLabelStyle);

                // Every text value except the date goes through this converter, fetched once and
                // shared by six bindings.
                var hyphenConverter = (IValueConverter)FindResource("NullStringToHyphenConverter");

                Label vaccineKey = CreateKeyLabel(AppResources.Vaccine, 0, keyLabelStyle);
                // A locally set Margin outranks the style's setter. This gives the first pair an
                // extra 10 units on top, inside the grid's own top margin of 15.
                vaccineKey.Margin = new Thickness(10, 10, 0, 0);
                grid.Children.Add(vaccineKey);
                // The binding path is resolved against the cell's BindingContext, which is the
                // row's item.
                Label vaccineData = CreateDataLabel(new Binding("Vaccine", converter: hyphenConverter), 0, dataLabelStyle);
                vaccineData.Margin = new Thickness(8, 10, 5, 0);
                grid.Children.Add(vaccineData);

                grid.Children.Add(CreateKeyLabel(AppResources.Manufacturer, 1, keyLabelStyle));
                grid.Children.Add(CreateDataLabel(new Binding("ManufacturerName", converter: hyphenConverter), 1, dataLabelStyle));

                grid.Children.Add(CreateKeyLabel(AppResources.Product_Name, 2, keyLabelStyle));
                grid.Children.Add(CreateDataLabel(new Binding("ProductName", converter: hyphenConverter), 2, dataLabelStyle));

                grid.Children.Add(CreateKeyLabel(AppResources.Dose, 3, keyLabelStyle));
                grid.Children.Add(CreateDataLabel(new Binding("Dose", converter: hyphenConverter), 3, dataLabelStyle));

                grid.Children.Add(CreateKeyLabel(AppResources.Lot_Number, 4, keyLabelStyle));
                grid.Children.Add(CreateDataLabel(new Binding("LotNumber", converter: hyphenConverter), 4, dataLabelStyle));

                grid.Children.Add(CreateKeyLabel(AppResources.Vaccination_Date, 5, keyLabelStyle));
                var dateConverter = (IValueConverter)FindResource("DateTimeToStringFormatConverter");
                // The date uses a different converter plus a format string. The converted value is
                // formatted as two-digit month, two-digit day and four-digit year, separated by
                // slashes.
                grid.Children.Add(CreateDataLabel(new Binding("VaccinationDate", converter: dateConverter, stringFormat: "{0:MM/dd/yyyy}"), 5, dataLabelStyle));

                Label clinicKey = CreateKeyLabel(AppResources.HealthCare_Professional_Or_Clinic_Site, 6, keyLabelStyle);
                clinicKey.Margin = new Thickness(10, 0, 0, 0);
                grid.Children.Add(clinicKey);
                Label clinicData = CreateDataLabel(new Binding("HealthCareProfessionalOrClinicSite", converter: hyphenConverter), 6, dataLabelStyle);
                clinicData.Margin = new Thickness(8, 0, 5, 0);
                grid.Children.Add(clinicData);

                // Height 1 with VerticalOptions Start draws a thin line at the top of row 7, where
                // the button bar is laid over it.
                var separator = new BoxView
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(separator, 7);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                // Light theme uses the page background colour, and dark theme uses the dark grey
                // caption colour.
                separator.SetBinding(VisualElement.BackgroundColorProperty, ThemeBinding("LightAppPageBGColor", "LightTestingResultKitDarkGrayColor"));
                grid.Children.Add(separator);

                // Spans both columns of row 7, so its buttons can use the full cell width.
                var buttonBar = new StackLayout
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    Padding = new Thickness(0),
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(buttonBar, 7);
                Grid.SetColumn(buttonBar, 0);
                Grid.SetColumnSpan(buttonBar, 2);

                // StartAndExpand keeps this button on the left, while the two buttons with
                // EndAndExpand go to the right side of the bar.
                var viewDocumentsButton = new MultiLineButton
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HeightRequest = 40,
                    WidthRequest = 150,
                    FontFamily = "OpenSans-Bold",
                    Text = AppResources.View_Documents,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // The command lives on the list's view model. CommandParameter "." passes the
                // row's item, so the command knows which record was tapped.
                viewDocumentsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ViewDocumentsCommand", source: vaccinationList));
                viewDocumentsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                viewDocumentsButton.SetBinding(Button.FontSizeProperty, new Binding("BindingContext.SubmitButtonFont", source: vaccinationList));
                viewDocumentsButton.SetBinding(Button.TextColorProperty, ThemeBinding("LightAppBlueColor", "LightAppBlueColor"));
                buttonBar.Children.Add(viewDocumentsButton);

                var deleteDetailsButton = new Button
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HeightRequest = 40,
                    WidthRequest = 90,
                    FontFamily = "OpenSans-Bold",
                    Text = AppResources.Delete,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Delete and Edit share this visibility binding. View Documents has no IsVisible
                // binding and stays shown.
                deleteDetailsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsEditDeleteVisble", source: vaccinationList));
                deleteDetailsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteDetailsCommand", source: vaccinationList));
                deleteDetailsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                deleteDetailsButton.SetBinding(Button.FontSizeProperty, new Binding("BindingContext.SubmitButtonFont", source: vaccinationList));
                deleteDetailsButton.SetBinding(Button.TextColorProperty, ThemeBinding("LightAppWarningRedColor", "LightAppWarningRedColor"));
                buttonBar.Children.Add(deleteDetailsButton);

                // Shows the Edit text and runs EditDetailsCommand, but is stored and registered
                // under the name ViewDetailsButton.
                var viewDetailsButton = new Button
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HeightRequest = 40,
                    WidthRequest = 80,
                    FontFamily = "OpenSans-Bold",
                    Text = AppResources.Edit,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                viewDetailsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsEditDeleteVisble", source: vaccinationList));
                viewDetailsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditDetailsCommand", source: vaccinationList));
                viewDetailsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                viewDetailsButton.SetBinding(Button.FontSizeProperty, new Binding("BindingContext.SubmitButtonFont", source: vaccinationList));
                viewDetailsButton.SetBinding(Button.TextColorProperty, ThemeBinding("LightAppBlueColor", "LightAppBlueColor"));
                buttonBar.Children.Add(viewDetailsButton);

                grid.Children.Add(buttonBar);

                // Each button is registered in the cell's own scope, and its StyleId is set to the
                // same string.
                INameScope scope = nameScope;
                scope.RegisterName("ViewDocumentsButton", viewDocumentsButton);
                viewDocumentsButton.StyleId = "ViewDocumentsButton";
                scope.RegisterName("DeleteDetailsButton", deleteDetailsButton);
                deleteDetailsButton.StyleId = "DeleteDetailsButton";
                scope.RegisterName("ViewDetailsButton", viewDetailsButton);
                viewDetailsButton.StyleId = "ViewDetailsButton";

                // The frame holds the grid and becomes the cell's view, and the finished cell is
                // returned to the caller.
                frame.Content = grid;
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Caption labels always go in column 0 and take fixed localized text rather than a
            /// binding.
            /// </summary>
            private static Label CreateKeyLabel(string text, int row, Style style)
            {
                var label = new Label { Text = text, Style = style };
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 0);
                return label;
            }

            /// <summary>
            /// Value labels always go in column 1. Their Text comes from the given binding,
            /// evaluated against the row's item unless the binding names its own source.
            /// </summary>
            private static Label CreateDataLabel(BindingBase binding, int row, Style style)
            {
                var label = new Label { Style = style };
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 1);
                label.SetBinding(Label.TextProperty, binding);
                return label;
            }

            /// <summary>
            /// Resolves both resource keys at once through FindResource, so a missing key leaves
            /// that theme's value null. Feeding the extension a hand-made service provider lets
            /// code get the same BindingBase that XAML markup would produce.
            /// </summary>
            private BindingBase ThemeBinding(string lightKey, string darkKey)
            {
                var extension = new AppThemeBindingExtension
                {
                    Light = FindResource(lightKey),
                    Dark = FindResource(darkKey)
                };
                // The extension needs a target property to type the values; every caller binds a
                // Color property.
                var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] { null }, VisualElement.BackgroundColorProperty, null));
                return ((IMarkupExtension<BindingBase>)extension).ProvideValue(serviceProvider);
            }

            private object FindResource(string key)
            {
                // The first VisualElement in parentValues whose Resources contain the key wins.
                // Entries that are not VisualElements, or that have no Resources, are skipped.
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }
                // Falls back to the application-level resources. A key found nowhere returns null.
                return Application.Current.Resources.TryGetValue(key, out object appValue) ? appValue : null;
            }

            private object FindReference(string name)
            {
                // Returns the first match found through the name scope of any BindableObject in
                // parentValues. Entries without a scope, or whose scope lacks the name, are passed
                // over.
                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable
                        && NameScope.GetNameScope(bindable) is INameScope scope
                        && scope.FindByName(name) is object target)
                    {
                        return target;
                    }
                }
                // Reached only when no scope knows the name, so callers receive null.
                return null;
            }
        }
    }
}
