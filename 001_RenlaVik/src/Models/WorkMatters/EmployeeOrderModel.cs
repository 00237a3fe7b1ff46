namespace RenlaVik.Models.WorkMatters
{
    /// <summary>
    /// A test kit order as the user places it.
    /// </summary>
    public class EmployeeOrderModel
    {
        public long? UserId { get; set; }
        public string EmployerId { get; set; }
        public string EmployerName { get; set; }
        /// <summary>
        /// VendorId differs in case from UserOrderInfoModel.VendorID, so the value has to be copied
        /// by hand.
        /// </summary>
        public long? VendorId { get; set; }
        public string OrderType { get; set; }
        /// <summary>
        /// TestTypeId and TestKitQuantity are text here. UserOrderInfoModel holds the quantity as
        /// an int, so convert it when copying.
        /// </summary>
        public string TestTypeId { get; set; }
        public string ChargeBackCode { get; set; }
        public bool ChargeBackCodeRequired { get; set; }
        public string TestKitQuantity { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public int WindowTimeDays { get; set; }
        public int RemainingQuantity { get; set; }
    }
}
