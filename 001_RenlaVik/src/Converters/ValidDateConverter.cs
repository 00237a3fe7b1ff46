using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenlaVik.Converters
{
    /// <summary>
    /// True when the bound date is set (not the default date) or its text reads as a date.
    /// </summary>
    public class ValidDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
            {
                return date != default(DateTime);
            }
            return DateTime.TryParse(value as string, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
