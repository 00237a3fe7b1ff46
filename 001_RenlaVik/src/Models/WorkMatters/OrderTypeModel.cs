using RenlaVik.Resx;

namespace RenlaVik.Models.WorkMatters
{
    public class OrderTypeModel
    {
        public string orderTypeId { get; set; }
        public string OrderType { get; set; }

        /// <summary>
        /// Picker placeholder, labelled with the localized Select text; it carries no id.
        /// </summary>
        public static OrderTypeModel DefaultValues()
        {
            return new OrderTypeModel
            {
                OrderType = AppResources.Select
            };
        }
    }
}
