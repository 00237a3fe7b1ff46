/*
 * Carries a Successful flag plus a ResponseFrom string.
 */
namespace RenlaVik.Models
{
    public class PasswordValidRespError
    {
        public bool Successful { get; set; }
		public string ResponseFrom { get; set; }
    }
}
