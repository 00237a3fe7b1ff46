/*
 * Ethnicity option. DefaultValues builds a placeholder whose name and code both equal the
 * localized Select text and whose EthnicityId is 0.
 */
namespace RenlaVik.Models
{
    public class EthnicityModel
    {
        public int EthnicityId { get; set; }
        public string EthnicityName { get; set; }
        public string EthnicityCode { get; set; }
        public static EthnicityModel DefaultValues()
        {
            return new EthnicityModel
            {
                EthnicityName = Resx.AppResources.Select,
                EthnicityCode = Resx.AppResources.Select
            };
        }
    }
}
