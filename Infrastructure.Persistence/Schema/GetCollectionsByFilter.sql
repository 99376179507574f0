-- Completed collections paid in the window, filtered as SearchCollection does (an empty code is
-- no filter only while the codes before it are empty too), as the CollectionSearchResponseDto
-- rows that GetCollectionSearch reads.
CREATE OR ALTER PROCEDURE [dbo].[GetCollectionsByFilter]
    @CollectionTypeRevenueCode NVARCHAR(100),
    @RevenueHeadCode NVARCHAR(100),
    @RevenueSubHeadCode NVARCHAR(100),
    @StartDate DATETIME2,
    @EndDate DATETIME2
AS
BEGIN
    SET NOCOUNT ON;

    SELECT coll.Id, coll.Amount, coll.PaymentReference, coll.TaxPayerId, coll.TaxPayerName, coll.TaxPayerTIN,
           coll.TaxPayerAddress, coll.TaxPayerEmailAddress, coll.TaxPayerPhoneNo,
           coll.RevenueHeadCode, renc.RevenueHeadName, coll.RevenueSubHeadCode, rsub.RevenueSubHeadName,
           coll.CollectionReference, coll.PaymentOrderReference, coll.CollectionDate, coll.PaymentDate,
           coll.CollectionStatus, coll.Description, coll.LoadById, coll.CollectionModeCode,
           coll.CollectionTypeCode, ctype.CollectionTypeName, coll.Quantity, coll.CollectionChannelId,
           coll.PaymentStatus, coll.ReceiptNumber
    FROM [dbo].[Collections] coll
    INNER JOIN [dbo].[RevenueHead] renc ON coll.RevenueHeadCode = renc.RevenueHeadCode
    INNER JOIN [dbo].[RevenueSubHead] rsub ON coll.RevenueSubHeadCode = rsub.RevenueSubHeadCodeCode
    INNER JOIN [dbo].[VWCollectionTypesWithRevenues] ctype ON coll.CollectionTypeCode = ctype.CollectionTypeCode
    WHERE coll.PaymentDate >= @StartDate
      AND coll.PaymentDate <= @EndDate
      AND LOWER(coll.PaymentStatus) = 'completed'
      AND ((@RevenueHeadCode = '' AND @RevenueSubHeadCode = '' AND @CollectionTypeRevenueCode = '') OR coll.CollectionTypeCode = @CollectionTypeRevenueCode)
      AND ((@RevenueHeadCode = '' AND @RevenueSubHeadCode = '') OR coll.RevenueSubHeadCode = @RevenueSubHeadCode)
      AND (@RevenueHeadCode = '' OR coll.RevenueHeadCode = @RevenueHeadCode)
    ORDER BY coll.CollectionDate;
END
