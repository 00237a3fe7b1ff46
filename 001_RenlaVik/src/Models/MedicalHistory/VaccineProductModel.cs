using RenlaVik.Resx;

namespace RenlaVik.Models.MedicalHistory
{
    public class VaccineProductModel
    {
        public long? ProductId { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Number of doses of the product; 0 offers no dose picker.
        /// </summary>
        public int MaxDosage { get; set; }

        /// <summary>
        /// Picker placeholder; ProductId -1 marks that no real product was chosen.
        /// </summary>
        public static VaccineProductModel DefaultValues()
        {
            return new VaccineProductModel
            {
                ProductName = AppResources.Select,
                ProductId = -1
            };
        }
    }
}
