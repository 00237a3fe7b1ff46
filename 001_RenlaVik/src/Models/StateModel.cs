/*
 * The static import lets Select stand for AppResources.Select. DefaultValues fills StateName and
 * StateCode with that text and leaves CountryCode null.
 */
using static RenlaVik.Resx.AppResources;

namespace RenlaVik.Models
{
    public class StateModel
    {
        public string StateCode { get; set; }
        public string CountryCode { get; set; }
        public string StateName { get; set; }
        public static StateModel DefaultValues()
        {
            return new StateModel
            {
                StateName = Select,
                StateCode = Select
            };
        }
    }
}
