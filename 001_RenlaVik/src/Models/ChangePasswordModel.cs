namespace RenlaVik.Models
{
    /// <summary>
    /// A password change of the signed-in user; the current password is checked first.
    /// </summary>
    public class ChangePasswordModel
    {
        public string UserName { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
