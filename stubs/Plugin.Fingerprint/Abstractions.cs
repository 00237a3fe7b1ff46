// Stand-in for Plugin.Fingerprint.Abstractions: the request and result of a sensor prompt.
namespace Plugin.Fingerprint.Abstractions
{
    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face,
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        Failed,
        NotAvailable,
        TooManyAttempts,
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }

        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;

        /// <summary>
        /// Defaults to Succeeded here; the library's enum starts with Unknown.
        /// </summary>
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }
}
