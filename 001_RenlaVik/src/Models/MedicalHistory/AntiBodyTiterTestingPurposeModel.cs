/*
 * Pairs an optional purpose ID with its title. DefaultValues builds a fresh placeholder entry with
 * the localized Select text and ID -1.
 */
using RenlaVik.Resx;

namespace RenlaVik.Models.MedicalHistory
{
	public class AntiBodyTiterTestingPurposeModel
	{
		public long? TestingPurposeID { get; set; }

		public string TestingPurposeTitle { get; set; }

		public static AntiBodyTiterTestingPurposeModel DefaultValues()
		{
			return new AntiBodyTiterTestingPurposeModel
			{
				TestingPurposeTitle = AppResources.Select,
				TestingPurposeID = -1
			};
		}
	}
}
