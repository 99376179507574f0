namespace Application.Dtos
{
    /// <summary>
    /// A revenue with the agency it belongs to.
    /// </summary>
    public class RevenueDetailsDto
    {
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
    }

    /// <summary>
    /// Revenue and agency ids of a revenue code, read when a payment is moved to that revenue.
    /// </summary>
    public class ModifyRevenueDetails
    {
        public int RevenueId { get; set; }
        public int AgencyId { get; set; }
    }

    /// <summary>
    /// An agency as listed for payments.
    /// </summary>
    public class CollectionAgencyDto
    {
        public int AgencyId { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
    }

    /// <summary>
    /// A revenue of an agency, with the validations a payment to it needs.
    /// </summary>
    public class CollectionRevenueDto
    {
        public int RevenueId { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public int AgencyId { get; set; }
        public string AgencyCode { get; set; }
        public bool BillValidationRequired { get; set; }
        public bool PayerValidationRequired { get; set; }
    }

    /// <summary>
    /// A revenue looked up by its code for a payment, with its amount.
    /// </summary>
    public class CollectionRevenuePaymentsDto
    {
        public int RevenueId { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public int AgencyId { get; set; }
        public decimal Amount { get; set; }
        public bool BillValidationRequired { get; set; }
        public bool PayerValidationRequired { get; set; }
    }

    /// <summary>
    /// A revenue with its agency, the amount limit and the validations a payment to it needs.
    /// </summary>
    public class CollectionRevenueAgenciesDto
    {
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
        public decimal? MaximumAmountAllowed { get; set; }
        public bool BillValidationRequired { get; set; }
        public bool PayerValidationRequired { get; set; }
    }

    /// <summary>
    /// A revenue with its agency, for the merchant's agencies.
    /// </summary>
    public class AgenciesRevenueDto
    {
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string RevenueCode { get; set; }
        public string RevenueName { get; set; }
    }

    /// <summary>
    /// A collecting bank.
    /// </summary>
    public class CollectionBankDto
    {
        public string BankCode { get; set; }
        public string BankName { get; set; }
    }

    /// <summary>
    /// A branch of a collecting bank.
    /// </summary>
    public class CollectionBankBranchDto
    {
        public string BankCode { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
    }

    /// <summary>
    /// A branch together with its bank and the bank's CBN code.
    /// </summary>
    public class CollectionBankAndBranchDto
    {
        public string BankCode { get; set; }
        public string BankName { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public string CbnBankCode { get; set; }
    }
}
