/*
 * County entry tied to a state code. DefaultValues builds a placeholder whose CountyName is the
 * localized Select text and whose StateCode stays null.
 */
namespace RenlaVik.Models
{
    public class CountyModel
    {
        public string StateCode { get; set; }
        public string CountyName { get; set; }
        public static CountyModel DefaultValues()
        {
            return new CountyModel
            {
                CountyName = Resx.AppResources.Select
            };
        }
    }
}
