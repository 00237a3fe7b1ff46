/*
 * Holds one add-or-edit medical history entry in a flat class: a Documents list, test and
 * vaccination fields side by side, and a Type string. Each id is a nullable long, so an unset one
 * stays null rather than 0.
 */
using System.Collections.Generic;

namespace RenlaVik.Models.MedicalHistory
{
	public class AddEditMedicalHistoryModel
	{
		public List<string> Documents { get; set; }
		public long? UserId { get; set; }
		public string Type { get; set; }
		public long? CreatedBy { get; set; }
		public long? ModifiedBy { get; set; }
		/// <summary>
		/// TestDate and VaccinationDate are free text, and nothing here checks their format.
		/// </summary>
		public string TestDate { get; set; }
		public long? ResultId { get; set; }
		public string Result { get; set; }
		public long? LabId { get; set; }
		public string LabName { get; set; }
		public long? TestTypeId { get; set; }
		public long? VaccineId { get; set; }
		public long? ManufacturerId { get; set; }
		public long? ProductId { get; set; }
		public string LotNumber { get; set; }
		public string VaccinationDate { get; set; }
		public string HealthCareProfessionalOrClinicSite { get; set; }
		public int? Dose { get; set; }
		public long? EmployeeVaccinationId { get; set; }
        public long? AntiBodyTiterResultId { get; set; }
        public long? TestResultId { get; set; }
	}
}
