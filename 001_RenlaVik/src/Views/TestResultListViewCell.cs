using System;
using RenlaVik.Converters;
using RenlaVik.Resx;
using Xamarin.Forms;

namespace RenlaVik.Views
{
    /// <summary>
    /// One test result (a TestingResultModel) in the results list: test type, test date, result
    /// and status. Tapping the row raises SelectTestResult with the cell as sender.
    /// </summary>
    public class TestResultListViewCell : ViewCell
    {
        /// <summary>
        /// Raised after the base Tapped handling, with the cell as sender and no event data; the
        /// tapped item is the cell's BindingContext.
        /// </summary>
        public event EventHandler SelectTestResult;

        public TestResultListViewCell()
        {
            var hyphenConverter = new NullStringToHyphenConverter();
            var grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 0,
                Margin = new Thickness(0, 15, 0, 15),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // Rows go in order 0 to 3, since each AddRow call appends the definition for the row
            // it fills.
            AddRow(grid, 0, AppResources.Test_Type, new Binding("TestKitTypeName", converter: hyphenConverter));
            // StringFormat applies to the converter's output, so the date pattern only takes
            // effect if that output is still a date.
            AddRow(grid, 1, AppResources.Test_Date, new Binding("SpecimenCollectionTime", converter: new DateTimeToStringFormatConverter(), stringFormat: "{0:MM/dd/yyyy}"));
            AddRow(grid, 2, AppResources.Result, new Binding("TestResultCodeName", converter: hyphenConverter));
            AddRow(grid, 3, AppResources.Status, new Binding("ResultStatus", converter: hyphenConverter));

            var frame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(0),
                HasShadow = false,
                CornerRadius = 6,
                Content = grid
            };
            // Both colours are read once here; a missing key throws from the resource indexer.
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)Application.Current.Resources["LightAppWhiteColor"], (Color)Application.Current.Resources["DarkAppListCellBGColor"]);
            View = frame;
        }

        static void AddRow(Grid grid, int row, string key, BindingBase valueBinding)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(new Label { Text = key, Margin = new Thickness(10, 0, 0, 0), FontFamily = "OpenSans-Regular" }, 0, row);
            var valueLabel = new Label { Margin = new Thickness(8, 0, 5, 0), FontFamily = "OpenSans-SemiBold" };
            valueLabel.SetBinding(Label.TextProperty, valueBinding);
            grid.Children.Add(valueLabel, 1, row);
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            SelectTestResult?.Invoke(this, EventArgs.Empty);
        }
    }
}
