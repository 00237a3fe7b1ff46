using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenlaVik.Converters
{
    /// <summary>
    /// A missing or blank text shows as "-".
    /// </summary>
    public class NullStringToHyphenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString();
            // Whitespace-only text also shows as "-".
            return string.IsNullOrWhiteSpace(text) ? "-" : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Passed back unchanged, so a "-" comes back as "-".
            return value;
        }
    }
}
