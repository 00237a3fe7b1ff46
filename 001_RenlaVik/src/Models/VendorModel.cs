/*
 * Holds a vendor and user pair. DefaultValues sets only the localized Select name and leaves
 * VendorID null rather than -1.
 */
using RenlaVik.Resx;

namespace RenlaVik.Models
{
    public class VendorModel
    {
        public long? VendorID { get; set; }
        public string VendorName { get; set; }
        public long? UserID { get; set; }
        public string UserName { get; set; }

		public static VendorModel DefaultValues()
		{
			return new VendorModel
			{
				VendorName = AppResources.Select
			};
		}
	}
}
