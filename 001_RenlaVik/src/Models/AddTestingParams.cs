namespace RenlaVik.Models
{
    /// <summary>
    /// A new test with the tested person's details; DOB is text in MM/dd/yyyy.
    /// </summary>
    public class AddTestingParams
    {
        /// <summary>
        /// Nullable, unlike UserId and EmployerId, which are always sent.
        /// </summary>
        public long? TestingDemographyId { get; set; }
        public long UserId { get; set; }
        public long EmployerId { get; set; }
        public string CreatedBy { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Text, unlike the DateTime Dob of UserTestingDemographicInfoModel, so the caller must
        /// format it.
        /// </summary>
        public string DOB { get; set; }
        public string Gender { get; set; }
        public string Race { get; set; }
        public string Ethnicity { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string countryPhoneCodeFC { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string CountryCode { get; set; }
        /// <summary>
        /// Nullable here but a plain int in UserTestingDemographicInfoModel, where unset reads as
        /// 0.
        /// </summary>
        public int? TimezoneId { get; set; }
    }
}
