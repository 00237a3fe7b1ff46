using System.Collections.Generic;

namespace RenlaVik.Models.WorkMatters.Registration
{
    /// <summary>
    /// Carries the user's details and consent answers from page to page during registration
    /// (IsRegistration) or a consent update after sign-in.
    /// </summary>
    public class RegistrationDataModel
    {
        public bool IsRegistration { get; set; }
        public RegisterUser RegisterUser { get; set; }
        public List<ConsentUpdateModel> ConsentUpdateList { get; set; }
        public List<RegistrationConsentModel> RegistrationConsentList { get; set; }
        public TestingStatusModel TestingConsentStatus { get; set; }
        public UserConsentSettingsModel UserConsentSettings { get; set; }
    }
}
