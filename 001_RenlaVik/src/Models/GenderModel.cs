/*
 * Gender option. DefaultValues builds a placeholder whose name and code both equal the localized
 * Select text and whose GenderId stays 0.
 */
namespace RenlaVik.Models
{
    public class GenderModel
    {
        public int GenderId { get; set; }
        public string GenderName { get; set; }
        public string GenderCode { get; set; }
        public static GenderModel DefaultValues()
        {
            return new GenderModel
            {
                GenderName = Resx.AppResources.Select,
                GenderCode = Resx.AppResources.Select
            };
        }
    }
}
