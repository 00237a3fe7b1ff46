/*
 * Carries one test result row as a flat set of properties covering the kit, specimen, lab, vendor,
 * employer and person, plus display flags. It raises no change notifications. Its identifiers mix
 * types, so code moving values between this class and others must convert between string and long.
 */
using System;
using RenlaVik.Helpers;
using RenlaVik.Resx;

namespace RenlaVik.Models
{
	public class TestingResultModel
	{
		/// <summary>
		/// TestResultID, TestKitID and TestKitTypeID are strings, while UserID, LabID and VendorID
		/// are long; a missing long reads 0 and a missing string reads null.
		/// </summary>
		public string TestResultID { get; set; }
		public int TimezoneID { get; set; }
		public string TestKitID { get; set; }
		public long UserID { get; set; }
		public long LabID { get; set; }
		public long VendorID { get; set; }
		public string TestKitTypeID { get; set; }
		public string EmployerId { get; set; }
		public string EmployeeIds { get; set; }
		public string UserName { get; set; }
		public string VendorName { get; set; }
		public string EmployerName { get; set; }
		public string VendorTestKitIdentifier { get; set; }
		public string TestKitTypeName { get; set; }
		public string EmployerIds { get; set; }
		public bool IsPositive { get; set; }
		public int CreatedBy { get; set; }
		/// <summary>
		/// The DateTime properties are not nullable, so one left unset reads as DateTime.MinValue
		/// rather than null.
		/// </summary>
		public DateTime CreatedDate { get; set; }
		public DateTime KitRegisteredTime { get; set; }
		public DateTime SpecimenReceivedTime { get; set; }
		public DateTime SpecimenCollectionTime { get; set; }
		public DateTime ResultReceivedDate { get; set; }
		/// <summary>
		/// StartDate, EndDate and UserDOBSearch are text, unlike the DateTime fields, so no date
		/// format is enforced for them here.
		/// </summary>
		public string StartDate { get; set; }
		public string EndDate { get; set; }
		public DateTime ResultResponseTime { get; set; }
		public string ReferenceFileName { get; set; }
		public string TestResultCode { get; set; }
		/// <summary>
		/// Limit and Offset are strings, while TotalCount is a long.
		/// </summary>
		public string Limit { get; set; }
		public string Offset { get; set; }
		public long TotalCount { get; set; }
		public string MatchStatus { get; set; }
		public string PatientName { get; set; }
		public DateTime UserDOB { get; set; }
		public DateTime PatientDOB { get; set; }
		public string UserDOBSearch { get; set; }
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public string LOB { get; set; }
		public string Homebase { get; set; }
		public string PreferredEmail { get; set; }
		public string PreferredPhone { get; set; }
		public string Gender { get; set; }
		public string ResultStatus { get; set; }
		public string Race { get; set; }
		public string Ethnicity { get; set; }
		public string Timezone { get; set; }
		public string SpecimenType { get; set; }
		public string ReferenceName { get; set; }
		public string SpecimenTypeID { get; set; }
		public string QualificationStatus { get; set; }
		public string ZipCode { get; set; }
		public string City { get; set; }
		public string County { get; set; }
		public string EmployeeId { get; set; }
		public string Address { get; set; }
		public string Country { get; set; }
		public string State { get; set; }
		public string TestMethod { get; set; }
		public string TestResultCreatedDate { get; set; }
		public string TestResultCodeName { get; set; }
		/// <summary>
		/// These display flags are plain auto-properties, so a bound view sees a change only if the
		/// object is rebound.
		/// </summary>
		public bool DownloadTestResultPdf { get; set; }
		public string TestingHeaderColor { get; set; }
		public bool IsViewResultVisible { get; set; }

		public bool IsAddToWalletVisible { get; set; }
		public string TestResult { get; set; }
	}
}
