using System.Collections.Generic;

namespace Application.Models.RoadTaxesRequests
{
    /// <summary>
    /// Road worthiness record posted to VIS; the property names are the JSON names VIS reads.
    /// </summary>
    public class AutoRegVehicleDetails
    {
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string EngineNumber { get; set; }
        public string ChassisNumber { get; set; }
        public string OwnerName { get; set; }
        public string OwnerAddress { get; set; }
        public string VehicleColor { get; set; }
        public string StateOfRegistration { get; set; }
        public string ExpiryDate { get; set; }
        public string IssueDate { get; set; }
        public string PaymentReference { get; set; }
        public string ReferenceNumber { get; set; }
        public string Registration_Number { get; set; }
        public string Owner_Phone_number { get; set; }
        public string Vehicle_Type { get; set; }
        public string Registration_Center { get; set; }
        public string ServiceType { get; set; }
        public string PaymentStatus { get; set; }
        public string PaymentAmount { get; set; }
        public string EngineCapacity { get; set; }
    }

    /// <summary>
    /// VIS reply to a posted record: status false with "Transaction already Posted" for a repeat.
    /// </summary>
    public class VISResponse
    {
        public bool status { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// AutoReg reply to an invoice lookup.
    /// </summary>
    public class ValidatedAutoRegServiceResponse
    {
        public CustomerVerification customerVerification { get; set; }
    }

    /// <summary>
    /// AutoReg's verification of an invoice: the vehicle, the payer, the amount and the product
    /// lines; TransactionDetailsCount must equal the number of lines.
    /// </summary>
    public class CustomerVerification
    {
        public bool? Status { get; set; }
        public string StatusMessage { get; set; }
        public decimal? Amount { get; set; }
        public int TransactionDetailsCount { get; set; }
        public List<AutoRegTransactionDetail> TransactionDetails { get; set; }
        public string TransactionRefNo { get; set; }
        public string PayerName { get; set; }
        public string PayerPhoneNo { get; set; }
        public string PayerAddress { get; set; }
        public string VehicleType { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleUse { get; set; }
        public string VehicleColor { get; set; }
        public string VehicleNo { get; set; }
        public string VehicleEngineNo { get; set; }
        public string VehicleChasisNo { get; set; }
        public string StateRegistered { get; set; }
        public string OwnersStateofResidence { get; set; }
        public string EngineCapacity { get; set; }
        public string IssueDate { get; set; }
        public string ExpiryDate { get; set; }
        public string TransDate { get; set; }
        public string ProcessingPoint { get; set; }
    }

    /// <summary>
    /// One product line of an AutoReg invoice.
    /// </summary>
    public class AutoRegTransactionDetail
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public decimal ProductAmount { get; set; }
    }
}
