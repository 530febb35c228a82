-- The stored procedures of PelteRia's SQL Server schema (contracts: the callers in the services).
-- Run once after the tables are created; the client API runs it when it creates a new database.
-- The SQL Server stand-in (stubs/SqlServerStandIn) answers the same calls on SQLite.

-- Account -------------------------------------------------------------------------------------------------

CREATE OR ALTER PROCEDURE dbo.InsertUserPlan
    @PlanId INT, @PaymentId BIGINT, @VoucherPlanId INT, @UserId INT, @Description NVARCHAR(MAX),
    @ExpireDate DATETIME2 OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    -- The plan starts when the user's latest plan ends, or now.
    DECLARE @Start DATETIME2 = GETDATE();
    DECLARE @Latest DATETIME2 = (SELECT MAX(ExpireDate) FROM dbo.UserPlan WHERE UserId = @UserId);
    IF @Latest > @Start SET @Start = @Latest;
    SELECT @ExpireDate = DATEADD(DAY, DurationByDay, @Start) FROM dbo.[Plan] WHERE Id = @PlanId;
    INSERT INTO dbo.UserPlan (UserId, PlanId, PaymentId, VoucherPlanId, Description, CreateDate, ExpireDate)
    VALUES (@UserId, @PlanId, @PaymentId, @VoucherPlanId, @Description, @Start, @ExpireDate);
END
GO

CREATE OR ALTER PROCEDURE dbo.RegisterUser
    @Name NVARCHAR(MAX), @Mobile NVARCHAR(MAX), @BirthDate DATETIME2, @Gender TINYINT,
    @ReferrerCode NVARCHAR(MAX), @NewReferrerCode NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ReferrerId INT = (SELECT TOP (1) Id FROM dbo.[User] WHERE ReferrerCode = @ReferrerCode);
    UPDATE dbo.[User] SET Name = @Name, BirthDate = @BirthDate, Gender = @Gender, ReferrerId = @ReferrerId
    WHERE Mobile = @Mobile AND IsActive = 0 AND ExitDate IS NULL;
    IF @@ROWCOUNT = 0
    BEGIN
        INSERT INTO dbo.[User] (Name, Mobile, BirthDate, Gender, IsActive, CreateDate, ReferrerCode, ReferrerId)
        VALUES (@Name, @Mobile, @BirthDate, @Gender, 0, GETDATE(), @NewReferrerCode, @ReferrerId);
        DECLARE @UserId INT = SCOPE_IDENTITY();
        IF NOT EXISTS (SELECT 1 FROM dbo.Role WHERE Name = N'user')
            INSERT INTO dbo.Role (Name, Caption) VALUES (N'user', N'کاربر');
        INSERT INTO dbo.UserRole (UserId, RoleId, CreateDate)
        SELECT @UserId, Id, GETDATE() FROM dbo.Role WHERE Name = N'user';
    END
END
GO

CREATE OR ALTER PROCEDURE dbo.SetUserActive
    @Mobile NVARCHAR(MAX), @MaxUseReferrerCode INT, @IsFreePlan BIT,
    @UserPlanId INT OUTPUT, @NewUserPlanId INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @UserPlanId = 0, @NewUserPlanId = 0;
    DECLARE @UserId INT, @ReferrerId INT, @FreePlanId INT, @ExpireDate DATETIME2;
    -- Only the first activation gives plans.
    SELECT TOP (1) @UserId = Id, @ReferrerId = ReferrerId FROM dbo.[User]
    WHERE Mobile = @Mobile AND IsActive = 0 AND ExitDate IS NULL;
    IF @UserId IS NULL RETURN;
    UPDATE dbo.[User] SET IsActive = 1 WHERE Id = @UserId;

    SELECT TOP (1) @FreePlanId = Id FROM dbo.[Plan] WHERE IsFree = 1 AND IsActive = 1 AND ExitDate IS NULL ORDER BY Id;
    IF @FreePlanId IS NULL RETURN;
    IF @IsFreePlan = 1
    BEGIN
        EXEC dbo.InsertUserPlan @PlanId = @FreePlanId, @PaymentId = NULL, @VoucherPlanId = NULL, @UserId = @UserId,
            @Description = N'Free plan', @ExpireDate = @ExpireDate OUTPUT;
        SELECT @NewUserPlanId = MAX(Id) FROM dbo.UserPlan WHERE UserId = @UserId;
    END
    IF @ReferrerId IS NOT NULL
        AND (SELECT COUNT(*) FROM dbo.UserPlan WHERE UserId = @ReferrerId AND Description = N'Referral') < @MaxUseReferrerCode
    BEGIN
        EXEC dbo.InsertUserPlan @PlanId = @FreePlanId, @PaymentId = NULL, @VoucherPlanId = NULL, @UserId = @ReferrerId,
            @Description = N'Referral', @ExpireDate = @ExpireDate OUTPUT;
        SELECT @UserPlanId = MAX(Id) FROM dbo.UserPlan WHERE UserId = @ReferrerId;
    END
END
GO

CREATE OR ALTER PROCEDURE dbo.GetProfile
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.Name, u.BirthDate, u.Mobile, u.Gender, u.ReferrerCode,
           ISNULL((SELECT CASE WHEN MAX(p.ExpireDate) > GETDATE() THEN DATEDIFF(SECOND, GETDATE(), MAX(p.ExpireDate)) / 86400 ELSE 0 END
                   FROM dbo.UserPlan p WHERE p.UserId = u.Id), 0) AS RemainingDays
    FROM dbo.[User] u
    WHERE u.Id = @UserId;
END
GO
