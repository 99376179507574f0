-- Payments dated in the window, as the CollectionReportDto rows that GetPaymentDetailsFromFinance reads.
CREATE OR ALTER PROCEDURE [dbo].[GetPaymentDetailsFromFinance]
    @StartDate DATETIME2,
    @EndDate DATETIME2
AS
BEGIN
    SET NOCOUNT ON;

    SELECT AgencyCode, AgencyName, RevenueCode, RevenueName, Amount, BankName, ChannelCode, ReceiptNo,
           PayerAddress, PaymentDate, PaymentRefNumber, PayerUtin, PayerName, BranchName, PostedBy
    FROM [Collection].[CollectionReport]
    WHERE PaymentDate >= @StartDate
      AND PaymentDate <= @EndDate
    ORDER BY PaymentDate;
END
