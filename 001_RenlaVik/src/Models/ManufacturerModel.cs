/*
 * Manufacturer option. DefaultValues marks the placeholder with ManufacturerId -1 and the
 * localized Select name, so it differs from both null and a real id.
 */
namespace RenlaVik.Models
{
    public class ManufacturerModel
    {
        public long? ManufacturerId { get; set; }
        public string ManufacturerName { get; set; }
        public static ManufacturerModel DefaultValues()
        {
            return new ManufacturerModel
            {
                ManufacturerName = Resx.AppResources.Select,
                ManufacturerId = -1
            };
        }
    }
}
