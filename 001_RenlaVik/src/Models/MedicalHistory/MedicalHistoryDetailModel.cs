using System;

namespace RenlaVik.Models.MedicalHistory
{
    /// <summary>
    /// One medical history record as listed; which fields are filled depends on its type
    /// (vaccination, antibody titer test or lab test). The record id of the other types is 0.
    /// </summary>
    public class MedicalHistoryDetailModel
    {
        public long EmployeeVaccinationId { get; set; }
        public long AntiBodyTiterResultId { get; set; }
        public long TestResultId { get; set; }
        public long? CreatedBy { get; set; }

        #region Vaccination

        public long? VaccineId { get; set; }
        public string Vaccine { get; set; }
        public long? ManufacturerId { get; set; }
        public string ManufacturerName { get; set; }
        public long? ProductId { get; set; }
        public string ProductName { get; set; }
        public int Dose { get; set; }
        public string LotNumber { get; set; }
        public DateTime VaccinationDate { get; set; }
        public string HealthCareProfessionalOrClinicSite { get; set; }

        #endregion

        #region Antibody titer and lab tests

        public DateTime TestDate { get; set; }
        public long? TestTypeId { get; set; }
        public string TestType { get; set; }
        public long? ResultId { get; set; }
        public string Result { get; set; }
        public long? LabId { get; set; }
        public string LabName { get; set; }

        #endregion
    }
}
