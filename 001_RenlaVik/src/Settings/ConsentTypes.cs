/*
 * Enumerates consent kinds, from testing to platform consent; each member carries a Description
 * attribute that holds its readable title.
 */
using System.ComponentModel;

namespace RenlaVik.Settings
{
    public enum ConsentTypes
    {
        [Description("Testing Consent")]
        testingConsent,
        [Description("Registration Consent")]
        registrationConsent,
        [Description("Screening Consent")]
        screeningConsent,
        [Description("Vaccination Consent")]
        vaccinationConsent,
        [Description("Admin User Consent")]
        adminUserConsent,
        [Description("ME&T Consent")]
        meAndTConsent,
        [Description("Platform Consent")]
        platformConsent,
    }
}
