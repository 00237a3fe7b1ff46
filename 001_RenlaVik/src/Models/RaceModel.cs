/*
 * Race option. DefaultValues builds a placeholder whose name and code both equal the localized
 * Select text and whose RaceId stays 0.
 */
namespace RenlaVik.Models
{
    public class RaceModel
    {
        public int RaceId { get; set; }
        public string RaceName { get; set; }
        public string RaceCode { get; set; }
        public static RaceModel DefaultValues()
        {
            return new RaceModel
            {
                RaceName = Resx.AppResources.Select,
                RaceCode = Resx.AppResources.Select
            };
        }
    }
}
