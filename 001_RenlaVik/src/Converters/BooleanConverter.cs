using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenlaVik.Converters
{
    /// <summary>
    /// Shows an element when the bound flag is false (and hides it when true).
    /// </summary>
    public class BooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
