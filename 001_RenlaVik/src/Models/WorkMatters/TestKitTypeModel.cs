using RenlaVik.Resx;

namespace RenlaVik.Models.WorkMatters
{
    public class TestKitTypeModel
    {
        public string TestTypeID { get; set; }
        public string TestType { get; set; }

        /// <summary>
        /// Picker placeholder, labelled with the localized Select text; it carries no id.
        /// </summary>
        public static TestKitTypeModel DefaultValues()
        {
            return new TestKitTypeModel
            {
                TestType = AppResources.Select
            };
        }
    }
}
