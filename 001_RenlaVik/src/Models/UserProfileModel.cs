/*
 * Holds profile and contact preferences. TimezoneId is a string here, unlike the int TimezoneId on
 * UserModel, so copying between them needs a conversion.
 */
namespace RenlaVik.Models
{
    public class UserProfileModel
    {
		public string CountryCode { get; set; }
		public string PreferedLanguage { get; set; }
		public string PreferredContact { get; set; }
		public string PreferredContactDB { get; set; }
		public string PreferredEmail { get; set; }
		public bool SmsOptIn { get; set; }
		public string UserId { get; set; }
		public string TimezoneId { get; set; }
		public string StateCode { get; set; }
	}
}
