/*
 * Maps the bank, branch and payment-method lookup tables: [Table] fixes the table and schema, and
 * [Key] the primary key. A branch points to its bank through the BankCode string rather than
 * BankId, and no foreign key or navigation property links the two.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Entities
{
    /// <summary>
    /// A collecting bank.
    /// </summary>
    [Table("CollectionBank", Schema = "Collection")]
    public class CollectionBank
    {
        [Key]
        public int BankId { get; set; }
        public string BankCode { get; set; }
        public string BankName { get; set; }
        public string CbnCode { get; set; }
        public bool IsActive { get; set; }
        public bool isInternal { get; set; }
    }

    /// <summary>
    /// A branch of a collecting bank.
    /// </summary>
    [Table("CollectionBankBranch", Schema = "Collection")]
    public class CollectionBankBranch
    {
        [Key]
        public int BranchId { get; set; }
        public string BankCode { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// A way of paying (cash, cheque, card...).
    /// </summary>
    [Table("PaymentMethods")]
    public class PaymentMethod
    {
        [Key]
        public string PaymentMethodCode { get; set; }
        public string PaymentMethodName { get; set; }
    }
}
