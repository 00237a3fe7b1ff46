using System;

namespace RenlaVik.Models
{
    /// <summary>
    /// The user's details for testing. Gender, Race, Ethnicity, State and CountryCode are codes;
    /// Phone is the country code followed by the 10-digit number.
    /// </summary>
    public class UserTestingDemographicInfoModel
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public DateTime Dob { get; set; }
        public string Gender { get; set; }
        public string Race { get; set; }
        public string Ethnicity { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string CountryCode { get; set; }
        public int TimezoneId { get; set; }
    }
}
