// Stand-in for Plugin.Fingerprint: the sensor is a device, so its answer comes from a prompt the
// host answers (CrossFingerprint.StandInPrompt); with no prompt set there is no sensor.
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        #region Properties
        public static FingerprintImplementation Current { get; } = new FingerprintImplementation();

        /// <summary>
        /// NOT part of the real API: the host's prompt for the sensor (set by the Android stand-in).
        /// It shows the request and answers true when the user passes, false when not.
        /// </summary>
        public static Func<AuthenticationRequestConfiguration, Task<bool>> StandInPrompt { get; set; }

        /// <summary>
        /// The activity the prompt would attach to on a phone; kept only.
        /// </summary>
        internal static Func<object> CurrentActivityResolver { get; private set; }
        #endregion

        public static void SetCurrentActivityResolver(Func<object> resolver)
        {
            CurrentActivityResolver = resolver;
        }
    }

    /// <summary>
    /// The fingerprint sensor as the prompt plays it.
    /// </summary>
    public class FingerprintImplementation
    {
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(CrossFingerprint.StandInPrompt != null);
        }

        public Task<AuthenticationType> GetAuthenticationTypeAsync()
        {
            return Task.FromResult(CrossFingerprint.StandInPrompt != null ? AuthenticationType.Fingerprint : AuthenticationType.None);
        }

        /// <summary>
        /// Asks the prompt: Succeeded when it answers true, Failed when false, NotAvailable
        /// when there is no prompt.
        /// </summary>
        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            var prompt = CrossFingerprint.StandInPrompt;
            if (prompt == null)
                return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable };
            var passed = await prompt(authRequestConfig);
            return new FingerprintAuthenticationResult
            {
                Status = passed ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed
            };
        }
    }
}
