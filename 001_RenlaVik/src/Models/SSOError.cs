/*
 * Result of an SSO check, holding a Successful flag and an ErrorMessage per instance. Three static
 * properties return localized error texts and read AppResources on every access rather than
 * caching the text.
 */
namespace RenlaVik.Models
{
    public class SSOError
    {
        public static string ErrorEmailMismatch { get { return Resx.AppResources.Account_details_doesn_t_match; } }
        public static string ErrorEmailNotFound { get { return Resx.AppResources.Unable_to_verify_account_details; } }
        public static string ErrorUserDetailsNotFound { get { return Resx.AppResources.Unable_to_validate_login; } }
        public bool Successful { get; set; }

        public string ErrorMessage { get; set; }
    }
}
