using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenlaVik.Converters
{
    /// <summary>
    /// True for a missing or empty text; the opposite of NotificationMessageBoolConverter.
    /// </summary>
    public class EmptyStringToTrueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
