using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenlaVik.Converters
{
    /// <summary>
    /// Hands a set date (or a text that reads as one) on as a DateTime for the binding's
    /// StringFormat, formatted with the converter parameter if one is given; an unset date shows
    /// as "-".
    /// </summary>
    public class DateTimeToStringFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date;
            if (value is DateTime dateValue)
            {
                date = dateValue;
            }
            else if (!DateTime.TryParse(value as string, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return "-";
            }

            if (date == default(DateTime))
            {
                return "-";
            }
            return parameter is string format ? date.ToString(format, CultureInfo.InvariantCulture) : (object)date;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
