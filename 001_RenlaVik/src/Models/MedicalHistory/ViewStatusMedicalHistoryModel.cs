namespace RenlaVik.Models.MedicalHistory
{
    /// <summary>
    /// Which medical history sections the user's employer shows.
    /// </summary>
    public class ViewStatusMedicalHistoryModel
    {
        public bool IsVaccinationVisible { get; set; }
        public bool IsAntibodyTiterVisible { get; set; }
        public bool IsLabTestingVisible { get; set; }
    }
}
