using System.Collections.Generic;

namespace RenlaVik.Models.WorkMatters
{
    /// <summary>
    /// The consents a user has answered, with the answer given to each.
    /// </summary>
    public class UserConsentDetailsModel
    {
        public string UserName { get; set; }
        public List<ConsentUpdateModel> Consents { get; set; }
    }
}
