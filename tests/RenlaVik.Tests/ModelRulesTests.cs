using RenlaVik.Helpers;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Models.WorkMatters;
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

        /// <summary>
        /// The pickers' first entry is a placeholder: the pages reject a choice whose title is the
        /// localized Select text, and the medical history ones carry id -1 rather than a real id.
        /// </summary>
        [Fact]
        public void PickerPlaceholdersCarryTheSelectText()
        {
            Assert.Equal("Select", TestTypeModel.DefaultValues().TestTypeTitle);
            Assert.Equal(-1, TestTypeModel.DefaultValues().TestTypeId);
            Assert.Equal("Select", VaccineModel.DefaultValues().VaccineName);
            Assert.Equal(-1, VaccineModel.DefaultValues().VaccineId);
            Assert.Equal("Select", VaccineProductModel.DefaultValues().ProductName);
            Assert.Equal(-1, VaccineProductModel.DefaultValues().ProductId);
            Assert.Equal("Select", OrderTypeModel.DefaultValues().OrderType);
            Assert.Equal("Select", TestKitTypeModel.DefaultValues().TestType);
        }
    }
}
