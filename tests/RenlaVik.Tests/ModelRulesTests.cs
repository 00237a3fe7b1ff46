using RenlaVik.Helpers;
using RenlaVik.Settings;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// Rules of the first commit's models and helpers that the jobs rest on.
    /// </summary>
    public class ModelRulesTests
    {
        /// <summary>
        /// The wallet pass request names the survey by its description ("Daily Screening"), and by
        /// its plain name where no description is set.
        /// </summary>
        [Fact]
        public void SurveyTypeIsSentByItsDescription()
        {
            Assert.Equal("Daily Screening", SurveyType.DailyScreening.GetDescription());
            Assert.Equal("Risk", SurveyType.Risk.GetDescription());
        }
    }
}
