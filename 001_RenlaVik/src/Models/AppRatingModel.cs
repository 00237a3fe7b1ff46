/*
 * Pairs a flag that allows an app review prompt with a reminder interval in days.
 */
namespace RenlaVik.Models
{
    public class AppRatingModel
    {
        public bool AppReviewAllowed { get; set; }
        public int RemindLaterIntervalDays { get; set; }
    }
}
