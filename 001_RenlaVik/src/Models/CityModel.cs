/*
 * City entry tied to a state code. DefaultValues builds a placeholder whose name is the localized
 * Select text and whose StateCode stays null.
 */
namespace RenlaVik.Models
{
    public class CityModel
    {
        public string CityName { get; set; }
        public string StateCode { get; set; }
        public static CityModel DefaultValues()
        {
            return new CityModel
            {
                CityName = Resx.AppResources.Select
            };
        }
    }
}
