using System;

namespace Application.Dtos
{
    /// <summary>
    /// Request to the barcode service: the text to encode.
    /// </summary>
    public class BarCodeRequest
    {
        public string rawString { get; set; }
    }

    /// <summary>
    /// Reply of the barcode service; the names are its JSON names.
    /// </summary>
    public class BarcodeResponse
    {
        public string data { get; set; }
        public string message { get; set; }
        public bool succeeded { get; set; }
    }

    /// <summary>
    /// Payment status read from the Remita gateway; the names are its JSON names.
    /// </summary>
    public class RemitaApiResponse
    {
        public decimal? amount { get; set; }
        public string merchantId { get; set; }
        public string paymentMethod { get; set; }
        public string retrievalReferenceNumber { get; set; }
        public string settlementDate { get; set; }
        public string merchantPaymentReference { get; set; }
        public string rrr { get; set; }
        public string status { get; set; }
        public string authorization_code { get; set; }
        public string responseDescription { get; set; }
        public string TransactionId { get; set; }
    }

    /// <summary>
    /// An online payment confirmed through the gateway; stored in OnlinePayments and returned as
    /// the online receipt.
    /// </summary>
    public class OnlinePaymentDetails
    {
        public string OrderId { get; set; }
        public string CollectionsInterface { get; set; }
        public string PipelineName { get; set; }
        public decimal Amount { get; set; }
        public string MerchantCode { get; set; }
        public string PaymentMethod { get; set; }
        public string RetrievalReference { get; set; }
        public DateTime SettlementDate { get; set; }
        public string PaymentReference { get; set; }
        public string RRR { get; set; }
        public string PaymentStatus { get; set; }
        public bool IsProcessed { get; set; }
        public string AuthorizationCode { get; set; }
        public string Description { get; set; }
        public DateTime? PaymentDate { get; set; }
        public string TransactionRef { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
    }

    /// <summary>
    /// Body of the VIS road worthiness push; the service works within TimeOut milliseconds.
    /// </summary>
    public class PushRoadWorthinessTransactionToVisRequest
    {
        public int TimeOut { get; set; }
    }

    /// <summary>
    /// Body of the AutoReg push into the road taxes table; the service works within TimeOut
    /// milliseconds.
    /// </summary>
    public class PushAutoRegTransactionToRoadTaxesTblRequest
    {
        public int TimeOut { get; set; }
    }

    /// <summary>
    /// A payment sent to the assessment repository or a platform owner for normalization.
    /// </summary>
    public class NormalizedPaymentRequest
    {
        public string InvoiceNo { get; set; }
        public decimal? AmountPaid { get; set; }
        public string RevenueCode { get; set; }
        public string PaymentRefNumber { get; set; }
        public string PayerUtin { get; set; }
        public string PaymentProvider { get; set; }
        public string PaymentChannel { get; set; }
    }

    /// <summary>
    /// Data of the assessment repository's reply to a normalization request.
    /// </summary>
    public class NormalizedPaymentResponse
    {
    }
}
