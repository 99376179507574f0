/*
 * Relative routes that callers join to each outside service's base URL. OutsideServicesApp maps
 * its endpoints with the same strings, so a change here must be made there as well.
 */
namespace Infrastructure.Shared.Helpers
{
    /// <summary>
    /// Routes of the outside services, each appended to its base URL from AppSettings.
    /// </summary>
    public static class AppConstants
    {
        public const string VISServiceMethod = "/api/vis/post-transaction";
        /// <summary>
        /// This and the next value are suffixes, not whole routes: OutsideServicesApp joins them to
        /// its VIS job prefix, and "/single" is followed by a transaction reference segment.
        /// </summary>
        public const string VisPushAutoRegRoadWorthinessBackLogMethod = "/backlog";
        public const string VisPushAutoRegSingleRoadWorthinessMethod = "/single";
        public const string PushAutoRegTransactionToRoadTaxesTableMethod = "/api/roadtaxes/push";
        public const string PushAutoRegTransactionToRoadTaxesTableBackLogMethod = "/api/roadtaxes/push-backlog";
        public const string AutoRegInvoiceMethod = "/api/invoice";
        /// <summary>
        /// The trailing slash is needed because the merchant code is appended straight after it.
        /// </summary>
        public const string AutoRegPaymentNotificationMethod = "/api/payment-notification/";
        public const string UnSpecifyAgencyPaymentAssNormalizationMethod = "/api/normalization/unspecified-agency";
        public const string ProcessInvoicePaymentInAssessmentRepoMethod = "/api/normalization/invoice-payment";
        public const string ProcessPaymentAssessmentNormalizationMethod = "/api/normalization/payment";
        public const string PostPaymentInPaymentNormalizationMethod = "/api/payment-normalization/post";
    }
}
