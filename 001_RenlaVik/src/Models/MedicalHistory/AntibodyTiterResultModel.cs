/*
 * Pairs a result ID with its name. DefaultValues returns a new placeholder with the localized
 * Select text and ID -1.
 */
using RenlaVik.Resx;

namespace RenlaVik.Models.MedicalHistory
{
	public class AntibodyTiterResultModel
	{
		public long? ResultId { get; set; }

		public string ResultName { get; set; }

		public static AntibodyTiterResultModel DefaultValues()
		{
			return new AntibodyTiterResultModel
			{
				ResultName = AppResources.Select,
				ResultId = -1
			};
		}
	}
}
