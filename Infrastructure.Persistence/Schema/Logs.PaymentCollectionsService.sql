-- The log table (Serilog's SQL Server sink columns) that DeletePreviousLogsAsync cleans by TimeStamp.
IF SCHEMA_ID(N'Logs') IS NULL EXEC(N'CREATE SCHEMA [Logs]');
GO
IF OBJECT_ID(N'[Logs].[PaymentCollectionsService]', N'U') IS NULL CREATE TABLE [Logs].[PaymentCollectionsService]
(
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Message] NVARCHAR(MAX) NULL,
    [MessageTemplate] NVARCHAR(MAX) NULL,
    [Level] NVARCHAR(128) NULL,
    [TimeStamp] DATETIME NOT NULL,
    [Exception] NVARCHAR(MAX) NULL,
    [Properties] NVARCHAR(MAX) NULL
);
