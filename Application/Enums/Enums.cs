/*
 * Defines the application's enums and a fixed table of status codes. CollectionErrorCodes maps
 * each ErrorCodeEnum value to a two- or three-character code with a description, and hands out
 * copies.
 */
using System.Collections.Generic;

namespace Application.Enums
{
    public enum ErrorCodeEnum
    {
        DBCommitSuccess,
        DBCommitFailed,
        InvalidPlatform,
        InvalidMerchant,
        Norm01
    }

    public enum ColProviderCode
    {
        PSSP,
        NIBSS
    }

    public enum Platform
    {
        SSTOOL,
        SOLAR,
        PAYVALUE
    }

    /// <summary>
    /// How a new agency or revenue gets its code: generated, or as supplied in the request.
    /// </summary>
    public enum AgencyRevenueCreationModeEnum
    {
        MANUAL,
        AUTO_GENERATE
    }

    public class ErrorCode
    {
        public string StatusCode { get; set; }
        public string StatusDescription { get; set; }
    }

    public static class CollectionErrorCodes
    {
        /// <summary>
        /// There is one entry per ErrorCodeEnum member. A member added to the enum without an entry
        /// here makes GetErrorCode throw for that member.
        /// </summary>
        private static readonly Dictionary<ErrorCodeEnum, ErrorCode> ErrorCodes = new Dictionary<ErrorCodeEnum, ErrorCode>
        {
            { ErrorCodeEnum.DBCommitSuccess, new ErrorCode { StatusCode = "00", StatusDescription = "Record saved successfully" } },
            { ErrorCodeEnum.DBCommitFailed, new ErrorCode { StatusCode = "01", StatusDescription = "Unable to save record" } },
            { ErrorCodeEnum.InvalidPlatform, new ErrorCode { StatusCode = "02", StatusDescription = "Invalid platform" } },
            { ErrorCodeEnum.InvalidMerchant, new ErrorCode { StatusCode = "03", StatusDescription = "Invalid merchant" } },
            { ErrorCodeEnum.Norm01, new ErrorCode { StatusCode = "N01", StatusDescription = "Inconsistent normalisation record(s) count" } }
        };

        /// <summary>
        /// A copy, so a caller that changes it leaves the table as it is.
        /// </summary>
        public static ErrorCode GetErrorCode(ErrorCodeEnum code)
        {
            // The indexer throws KeyNotFoundException for a value with no entry, such as an
            // integer cast to the enum. For Norm01 it yields code "N01" with the
            // normalisation-count description.
            var errorCode = ErrorCodes[code];
            return new ErrorCode { StatusCode = errorCode.StatusCode, StatusDescription = errorCode.StatusDescription };
        }
    }
}
