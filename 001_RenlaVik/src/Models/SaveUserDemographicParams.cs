namespace RenlaVik.Models
{
    /// <summary>
    /// The user's testing details as saved, for the user named by UserName.
    /// </summary>
    public class SaveUserDemographicParams : UserTestingDemographicInfoModel
    {
        public string UserName { get; set; }
    }
}
