/*
 * Carries a success flag with a success or error message.
 */
namespace RenlaVik.Models
{
    public class WalletStatusModel
    {
        public bool IsSuccess { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }
	}
}
