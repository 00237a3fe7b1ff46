namespace RenlaVik.Models
{
    /// <summary>
    /// The user's details sent with the consent email request.
    /// </summary>
    public class UserDetailsParams
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public string EmployerName { get; set; }
        public string PreferedLanguage { get; set; }
        public bool IsMFA { get; set; }
    }
}
