/*
 * Maps the road tax tables: the main record with its VIS and AutoReg notification state, its
 * product lines, the revenue codes counted as road tax, AutoReg billing rows and FRSC ownership
 * payments. Product lines join the main record by the TransactionRefNo string, with no foreign key
 * or navigation property declared. The main record, its product lines and the ownership payments
 * each carry their own IsDownloadedToPDMS flag, so that state is kept per row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Entities
{
    /// <summary>
    /// A road tax (vehicle licence) payment, with its VIS and AutoReg notification state.
    /// </summary>
    [Table("RoadTaxesRecord", Schema = "dbo")]
    public class RoadTaxesRecord
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// TransactionRefNo, PaymentRefNumber and UniqueReference are three separate strings, and
        /// product lines join on TransactionRefNo only.
        /// </summary>
        public string TransactionRefNo { get; set; }
        public string PaymentRefNumber { get; set; }
        public string UniqueReference { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public decimal Amount { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public DateTime DateCreated { get; set; }
        public string TransactionTypeCode { get; set; }
        public string TransactionTypeName { get; set; }
        public string VehicleType { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleColor { get; set; }
        public string VehicleNo { get; set; }
        public string VehicleEngineNo { get; set; }
        public string VehicleChasisNo { get; set; }
        public string StateRegistered { get; set; }
        public string OwnersStateofResidence { get; set; }
        public string EngineCapacity { get; set; }
        /// <summary>
        /// IssueDate, ExpiryDate and TransDate are stored as text, so sorting or comparing them
        /// needs a parse first.
        /// </summary>
        public string IssueDate { get; set; }
        public string ExpiryDate { get; set; }
        public string TransDate { get; set; }
        public string ProcessingPoint { get; set; }
        public bool IsDownloadedToPDMS { get; set; }
        /// <summary>
        /// Each notification has a flag, a nullable time and a text message, and the VIS trio and
        /// the AutoReg trio are independent of each other.
        /// </summary>
        public bool IsSentToVIS { get; set; }
        public DateTime? SentToVISOn { get; set; }
        public string VISResponseMsg { get; set; }
        public bool NotifyAutoReg { get; set; }
        public DateTime? NotifyAutoRegOn { get; set; }
        public string NotifyAutoRegMsg { get; set; }
    }

    /// <summary>
    /// One product line of a road tax transaction, linked by the parent's TransactionRefNo.
    /// </summary>
    [Table("RoadTaxesTransactionDetails", Schema = "dbo")]
    public class RoadTaxesTransactionDetails
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// For example, a parent with TransactionRefNo T1 and two product lines gives two rows
        /// here, both holding T1 and each with its own ProductPaymentRefNumber.
        /// </summary>
        public string TransactionRefNo { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public decimal Amount { get; set; }
        public string ProductPaymentRefNumber { get; set; }
        /// <summary>
        /// Non-nullable with no initializer, unlike FRSCVehicleOwnership.ReceivedOn, so it reads
        /// DateTime.MinValue unless set.
        /// </summary>
        public DateTime CreationTime { get; set; }
        public bool IsDownloadedToPDMS { get; set; }
    }

    /// <summary>
    /// A revenue code that counts as road tax.
    /// </summary>
    [Table("RoadTaxesRevenue")]
    public class RoadTaxesRevenue
    {
        /// <summary>
        /// The code itself is the key, so each code is listed at most once, and testing a revenue
        /// is a key lookup.
        /// </summary>
        [Key]
        public string RevenueCode { get; set; }
    }

    /// <summary>
    /// A road tax item AutoReg has billed to a customer, payable while its payment window is open.
    /// </summary>
    [Table("AutoRegRoadTaxInfo")]
    public class AutoRegRoadTaxInfo
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// CustomerId is not the key, so one customer can have several billed rows.
        /// </summary>
        public string CustomerId { get; set; }
        public bool isExpiredPaymentWindow { get; set; }
        public decimal EffectiveFee { get; set; }
        public decimal OtherPaymentChargies { get; set; }
        /// <summary>
        /// TotalAmount is a stored column; nothing in the type derives it from EffectiveFee,
        /// OtherPaymentChargies and VatAmount.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public decimal VatAmount { get; set; }
        /// <summary>
        /// Its descriptive columns share names with CollectionRevenue's payment and revenue fields.
        /// </summary>
        public int CritiriaId { get; set; }
        public string PaymentCode { get; set; }
        public string PaymentIdDescription { get; set; }
        public string PaymentIdDescriptionArabic { get; set; }
        public string ItemCode { get; set; }
        public string BankName { get; set; }
        public string CollectionRevenueCode { get; set; }
        public string CollectionFeesCode { get; set; }
        public string RevenueDescription { get; set; }
        public string RevenueCategory { get; set; }
        public string RevenueName { get; set; }
        public string RevenueNameArabic { get; set; }
        public string AgencyCode { get; set; }
        public string MerchantCode { get; set; }
    }

    /// <summary>
    /// A vehicle proof-of-ownership payment received from FRSC; ReceivedOn is stamped when the
    /// row is created.
    /// </summary>
    [Table("FRSCVehicleOwnership", Schema = "Collection")]
    public class FRSCVehicleOwnership
    {
        [Key]
        public int Id { get; set; }
        public string Reference { get; set; }
        public string PlateNumber { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhoneNumber { get; set; }
        public string CustomerAddress { get; set; }
        public decimal Amount { get; set; }
        public string ServiceName { get; set; }
        public DateTime ServiceDate { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleCategory { get; set; }
        public string VehicleType { get; set; }
        public string Center { get; set; }
        /// <summary>
        /// DateTime.Now gives the local server time at object construction, not at insert, and a
        /// value loaded from the database or set by the caller replaces it.
        /// </summary>
        public DateTime ReceivedOn { get; set; } = DateTime.Now;
        public bool IsDownloadedToPDMS { get; set; }
    }
}
