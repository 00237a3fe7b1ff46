/*
 * One row pairing a country, with its code and phone code, with a language. Two factories build
 * placeholder entries, one for a country list and one for a language list. Each fills only its own
 * code and name fields with the localized Select text.
 */
namespace RenlaVik.Models
{
    public class CountryPhoneCodeModel
    {
        public int CountryId { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public string CountryPhoneCode { get; set; }
        public string LanguageName { get; set; }
        public string LanguageCode { get; set; }
        public static CountryPhoneCodeModel DefaultValues()
        {
            return new CountryPhoneCodeModel()
            {
                CountryCode = Resx.AppResources.Select,
                CountryName = Resx.AppResources.Select
            };
        }
        /// <summary>
        /// Leaves the country fields null and CountryId at 0, the mirror of DefaultValues, which
        /// leaves the language fields null.
        /// </summary>
        public static CountryPhoneCodeModel DefaultLanguageValues()
        {
            return new CountryPhoneCodeModel()
            {
                LanguageCode = Resx.AppResources.Select,
                LanguageName = Resx.AppResources.Select
            };
        }
    }
}
