namespace RenlaVik.Models
{
    /// <summary>
    /// A test the user has added, as listed; TestingKey is the reference shown to the user.
    /// </summary>
    public class AddedTestModel
    {
        public string TestingKey { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string GenderName { get; set; }
        public string EthnicityName { get; set; }
        public string RaceName { get; set; }
        public string Email { get; set; }
        public bool EmailNotificationStatus { get; set; }
    }
}
