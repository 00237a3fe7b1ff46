using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenlaVik.Converters
{
    /// <summary>
    /// A notification's send time (UTC) as the user reads it: the local time for today's, the
    /// local date for older ones.
    /// </summary>
    public class NotificationDisplayDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime sent;
            if (value is DateTime date)
            {
                sent = date;
            }
            else if (!DateTime.TryParse(value as string, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out sent))
            {
                return string.Empty;
            }

            DateTime local = DateTime.SpecifyKind(sent, DateTimeKind.Utc).ToLocalTime();
            return local.Date == DateTime.Today ? local.ToString("hh:mm tt", CultureInfo.InvariantCulture) : local.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
