namespace RenlaVik.Models
{
	using System;
	using RenlaVik.Helpers;
	using RenlaVik.Resx;
	using Xamarin.Forms;
	using Newtonsoft.Json;

	/// <summary>
	/// Consent form data as received; ExpiryDate is a non-nullable DateTime, so a missing value
	/// reads as DateTime.MinValue.
	/// </summary>
	public class ConsentDataModel
    {
        public string ConsentId { get; set; }
        public long ConsentType { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string Template { get; set; }
        public string TemplatePath { get; set; }
    }

    /// <summary>
    /// Payload that records a user's answer to a consent form.
    /// </summary>
    public class ConsentUpdateModel
    {
        public long UserId { get; set; }
        public long ConsentId { get; set; }
        public long ConsentType { get; set; }
        public bool TestingConsentAgreement { get; set; }
        public string UserName { get; set; }

        public string ConsentStatus { get; set; }
    }
}
