namespace Domain.Constants
{
    /// <summary>
    /// Payment status values of online payments.
    /// </summary>
    public static class PaymentConstants
    {
        public const string Completed = "Completed";
        public const string Pending = "Pending";
    }
}
