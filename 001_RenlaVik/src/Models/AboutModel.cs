/*
 * Builds the About screen's list of name and URL links from localized titles and AdminSettings
 * addresses, choosing the privacy documents by the stored user's region.
 */
using System.Collections.Generic;

using RenlaVik.Helpers;
using RenlaVik.Resx;
using RenlaVik.Settings;

namespace RenlaVik.Models
{
    public class AboutModel
    {
        public string Name { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Gets the user through a new PreferencesHelper and reads user.Continent without a null
        /// check, so a stored user must exist. About and Data Privacy Policy always come first and
        /// Help always comes last. Continent is tested before CountryCode, using exact
        /// case-sensitive matches, so an EU user gets GDPR even when CountryCode is CA. A CA user
        /// outside the EU gets PIPEDA, for four entries. Anyone else gets both HIPAA and CCPA, for
        /// five entries.
        /// </summary>
        public static List<AboutModel> AboutUrlList()
        {
            var objhelper = new PreferencesHelper();
            var user = objhelper.GetUserDetails();
            List<AboutModel> results = new List<AboutModel>();
            AboutModel objabt = new AboutModel { Name = AppResources.About_ObraVo, Url = AdminSettings.AboutUrl };
            results.Add(objabt);
            AboutModel objPrivt = new AboutModel { Name = AppResources.Data_Privacy_Policy, Url = AdminSettings.DataPrivacyPolicyUrl };
            results.Add(objPrivt);
            if (user.Continent == "EU")
            {
                AboutModel objGDPR = new AboutModel { Name = AppResources.GDPR_Addendum, Url = AdminSettings.GDPRAddendumUrl };
                results.Add(objGDPR);
            }
            else if (user.CountryCode == "CA")
            {
                AboutModel obj = new AboutModel { Name = "PIPEDA", Url = AdminSettings.PIPEDAUrl };
                results.Add(obj);
            }
            else
            {
                AboutModel objHip = new AboutModel { Name = AppResources.HIPAA_Privacy_Practices, Url = AdminSettings.HIPAAPrivacyPracticesUrl };
                results.Add(objHip);
                AboutModel objCCPA = new AboutModel { Name = AppResources.CCPA_Addendum, Url = AdminSettings.CCPAAddendumUrl };
                results.Add(objCCPA);
            }
            AboutModel objHelp = new AboutModel { Name = AppResources.Help, Url = AdminSettings.Help };
            results.Add(objHelp);
            return results;
        }

    }
}
