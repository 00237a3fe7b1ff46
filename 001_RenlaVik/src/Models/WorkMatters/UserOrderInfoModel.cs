namespace RenlaVik.Models.WorkMatters
{
    /// <summary>
    /// The user's test kit ordering terms and last order details. OrderType and TestTypeId are
    /// numeric ids sent as text.
    /// </summary>
    public class UserOrderInfoModel
    {
        public string EmployerId { get; set; }
        public string EmployerName { get; set; }
        public long? VendorID { get; set; }
        public string OrderType { get; set; }
        public string TestTypeId { get; set; }
        public string ChargeBackCode { get; set; }
        public string ChargeBackCodeLabel { get; set; }
        public bool ChargeBackCodeRequired { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public int TestKitQuantity { get; set; }
        public int WindowTimeDays { get; set; }
        public int RemainingQuantity { get; set; }
    }
}
