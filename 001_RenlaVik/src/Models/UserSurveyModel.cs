/*
 * Holds a user's survey settings and identity in camel-case properties, which Json.NET writes
 * unchanged as keys; RoleNames is the only Pascal-case name.
 */
namespace RenlaVik.Models
{
    //UserSurveyModel
    public class UserSurveyModel
    {
        public string userId { get; set; }
        public string userName { get; set; }
        public string userEmail { get; set; }
        public string fullName { get; set; }
        /// <summary>
        /// pcp, adu and c19 are strings, unlike the bool properties PCPRequired, ADUser and C19User
        /// on UserModel, so copying values across needs a conversion.
        /// </summary>
        public string pcp { get; set; }
        public string adu { get; set; }
        public string c19 { get; set; }
        public string employer { get; set; }
        public string employerId { get; set; }
        public string temperature { get; set; }
        public bool isSymptomTrackerEnabled { get; set; }
        public string rtwIsolation { get; set; }
        public string riskIsolation { get; set; }
        public string rtwQuarantine { get; set; }
        public string riskQuarantine { get; set; }
        public string rtwSheduler { get; set; }
        public bool dailyRetake { get; set; }
        public bool rtwRetake { get; set; }
        public bool riskRetake { get; set; }
        public bool dailyFailed { get; set; }
        public bool daily { get; set; }
        public bool rtw { get; set; }
        public bool risk { get; set; }
        public bool hasDailyAndRisk { get; set; }
        /// <summary>
        /// dob is text, while UserModel keeps DOB as a DateTime.
        /// </summary>
        public string dob { get; set; }
        public string surveyTypes { get; set; }
        public string RoleNames { get; set; }
        /// <summary>
        /// tokenInfo and refreshToken are plain strings with no attribute, so they are serialized
        /// along with the rest.
        /// </summary>
        public string tokenInfo { get; set; }
        public string refreshToken { get; set; }
        public bool isADUser { get; set; }
        public string language { get; set; }
	}
}
