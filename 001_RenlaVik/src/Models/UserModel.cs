/*
 * Holds a user's profile, credentials, tokens, survey switches and single sign-on settings in one
 * flat class with no behavior and no change notification. No property carries a serialization
 * attribute, so Json.NET reads and writes each one under its own name.
 */
using System;
using System.Collections.Generic;
using RenlaVik.Helpers;

namespace RenlaVik.Models
{
    public class UserModel
    {
		/// <summary>
		/// UserId and EmployerId are strings here, while TimezoneId and UserSession are ints.
		/// </summary>
		public string UserId { get; set; }
		public string Title { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string FullName { get; set; }
		public string Email { get; set; }
		/// <summary>
		/// DOB is a non-nullable DateTime, so an unset value reads as DateTime.MinValue;
		/// CreatedDate and ModifiedDate are plain strings.
		/// </summary>
		public DateTime DOB { get; set; }
		public string Phone { get; set; }
		public string UserName { get; set; }
		public string ValidationKey { get; set; }
		public string SiteKey { get; set; }
		/// <summary>
		/// Password, PasswordSalt, NewPassword, Token and RT are plain string properties with no
		/// attribute, so they go wherever the whole object is serialized or stored.
		/// </summary>
		public string Password { get; set; }
		public string PasswordSalt { get; set; }
		public bool AccountActive { get; set; }
		public bool AccountLocked { get; set; }
		public bool Legal_agreement { get; set; }
		public string Employer { get; set; }
		public string EmployerId { get; set; }
		public bool TwoFactorAuthEnabled { get; set; }
		/// <summary>
		/// AccessFailCount is text, not a number, so any arithmetic on it needs parsing first.
		/// </summary>
		public string AccessFailCount { get; set; }
		public string CreatedDate { get; set; }
		public string CreatedBy { get; set; }
		public string ModifiedDate { get; set; }
		public string ModifiedBy { get; set; }
		public string RoleName { get; set; }
		public bool ADUser { get; set; }
		public bool DailyFaild { get; set; }
		public bool PCPRequired { get; set; }
		public bool C19User { get; set; }
		public string Temperature { get; set; }
		public string RTWQuarantine { get; set; }
		public string RiskQuarantine { get; set; }
		public string RTWIsolation { get; set; }
		public string RiskIsolation { get; set; }
		public string RTWSheduler { get; set; }
		public bool RTWRetake { get; set; }
		public bool DailyRetake { get; set; }
		public string Gender { get; set; }
		public bool RiskRetake { get; set; }
		public bool IsSymptomTrackerEnabled { get; set; }
		/// <summary>
		/// MenuItems stays null until it is assigned, so code that iterates it must check first.
		/// </summary>
		public List<TileItem> MenuItems { get; set; }
		public string DeviceToken { get; set; }
		public int UserSession { get; set; }
		public string Token { get; set; } 
		public string RT { get; set; }
		public bool SSOFlag { get; set; }
		public string SSOMobile_LoginUrl { get; set; }
		public string SSOMobile_LogoutUrl { get; set; }
		public string SSOMobile_ClientId { get; set; }
		public string SSOMobile_RedirectLoginUri { get; set; }
		public string SSOMobile_RedirectLogoutUri { get; set; }
		public string AltEmail { get; set; }
		public string AltPhone { get; set; }
		public string PreferedLanguage { get; set; }
		public bool PasswordSaltBool { get; set; }
		public int TimezoneId { get; set; }
		public bool DoNotAsk_Email { get; set; }
		public string CountryCode { get; set; }
		public string Continent { get; set; }
		public bool Daily { get; set; }
		public bool RTW { get; set; }
		public bool Risk { get; set; }
		/// <summary>
		/// TemperatureFrom and TemperatureTo are strings, so comparing a reading against them needs
		/// parsing.
		/// </summary>
		public string TemperatureFrom { get; set; }
		public string TemperatureTo { get; set; }
		public bool IsEssentialWorker { get; set; }
        public bool IsAdPasswordSet { get; set; }
		public string SSOEmployer { get; set; }
        public string NewPassword { get; set; }
        public bool HasLoggedIn { get; set; }
		public bool HasVaccinationPackage { get; set; }
		public bool VaccinationRecordExists { get; set; }
		public bool IsMFA { get; set; }
	}
}
