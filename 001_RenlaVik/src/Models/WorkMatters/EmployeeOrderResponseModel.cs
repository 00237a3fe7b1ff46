namespace RenlaVik.Models.WorkMatters
{
    /// <summary>
    /// Reply to an order; Message is shown to the user when set.
    /// </summary>
    public class EmployeeOrderResponseModel
    {
        public bool OrderPlaced { get; set; }
        public string Message { get; set; }
    }
}
