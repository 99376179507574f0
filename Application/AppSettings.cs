/*
 * Carries the AppSettings section as string properties with public setters, which the
 * configuration binder can fill by matching each property to the key of the same name; a key
 * absent from the file leaves its property null.
 */
namespace Application
{
    /// <summary>
    /// The "AppSettings" section of appsettings.json. DefaultConnection and DMPSLOGEVENTSConnection
    /// name connection strings of the "ConnectionStrings" section.
    /// </summary>
    public class AppSettings
    {
        public string AssessmentRepositoryServiceBaseUrl { get; set; }
        public string AutoRegAgencyCode { get; set; }
        public string AutoRegAgencyName { get; set; }
        public string AutoRegMerchantCode { get; set; }
        public string AutoRegPasskey { get; set; }
        /// <summary>
        /// A text flag, not a bool, so readers must compare or parse the string themselves and
        /// decide what null means.
        /// </summary>
        public string AutoRegPaymentNotificationRequire { get; set; }
        public string AutoRegServiceBaseUrl { get; set; }
        public string AutoRegSourceName { get; set; }
        public string AutoRegStateCode { get; set; }
        public string BarcodeServiceUrl { get; set; }
        public string DMPSLOGEVENTSConnection { get; set; }
        public string DefaultConnection { get; set; }
        public string MerchantCode { get; set; }
        public string PAYERevenueCode { get; set; }
        /// <summary>
        /// Kept as text, so any date comparison first needs a parse that copes with a null or
        /// malformed value.
        /// </summary>
        public string PDMSStartDate { get; set; }
        public string PayValueServiceBaseUrl { get; set; }
        public string PaymentNormalizationBaseUrl { get; set; }
        public string ReceiptPrefixValue { get; set; }
        public string RemitaServiceUrl { get; set; }
        public string RoadWorthenessRevenueCode { get; set; }
        public string StateName { get; set; }
        public string UnclassifiedRevenueCode { get; set; }
        public string VISBearer { get; set; }
        public string VISNotificationRequire { get; set; }
        public string VISServiceUrl { get; set; }
        public string VisServiceBaseUrl { get; set; }
    }
}
