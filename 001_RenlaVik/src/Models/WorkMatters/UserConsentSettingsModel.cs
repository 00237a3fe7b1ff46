namespace RenlaVik.Models.WorkMatters
{
    /// <summary>
    /// The employer's consent settings; NewConsentFormat selects the consent list pages.
    /// </summary>
    public class UserConsentSettingsModel
    {
        public bool NewConsentFormat { get; set; }
        public bool RegistrationConsent { get; set; }
    }
}
