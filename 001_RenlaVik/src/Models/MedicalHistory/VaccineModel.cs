using RenlaVik.Resx;

namespace RenlaVik.Models.MedicalHistory
{
    public class VaccineModel
    {
        public long? VaccineId { get; set; }

        public string VaccineName { get; set; }

        /// <summary>
        /// Picker placeholder; VaccineId -1 marks that no real vaccine was chosen.
        /// </summary>
        public static VaccineModel DefaultValues()
        {
            return new VaccineModel
            {
                VaccineName = AppResources.Select,
                VaccineId = -1
            };
        }
    }
}
