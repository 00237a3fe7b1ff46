using RenlaVik.Resx;

namespace RenlaVik.Models.MedicalHistory
{
    public class TestTypeModel
    {
        public long? TestTypeId { get; set; }

        public string TestTypeTitle { get; set; }

        /// <summary>
        /// Picker placeholder; TestTypeId -1 marks that no real test type was chosen.
        /// </summary>
        public static TestTypeModel DefaultValues()
        {
            return new TestTypeModel
            {
                TestTypeTitle = AppResources.Select,
                TestTypeId = -1
            };
        }
    }
}
