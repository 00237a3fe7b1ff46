/*
 * Time zone option. TimezoneId is nullable, so the placeholder from DefaultValues uses null rather
 * than 0 and keeps Offset at 0. UserPreferenceParams.TimezoneId is a plain int, so a null here
 * must be handled before a value is copied there.
 */
namespace RenlaVik.Models
{
    public class TimeZoneModel
    {
        public int? TimezoneId { get; set; }
        public double Offset { get; set; }
        public string TZChoice { get; set; }
        public string TimezoneFullValue { get; set; }

        public static TimeZoneModel DefaultValues()
        {
            return new TimeZoneModel
            {
                TZChoice = Resx.AppResources.Select,
                TimezoneFullValue = Resx.AppResources.Select,
                TimezoneId = null
            };
        }

    }
}
