/*
 * Names four rate-and-review prompt states, including NotDisplayed.
 */
namespace RenlaVik.Settings
{
    public enum RateReviewShowValues
    {
        NoThanks,
        RemindMeLater,
        RatedApp,
        NotDisplayed
    }
}
