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
    IF NOT EXISTS (SELECT 1 FROM dbo.[Plan] WHERE Id = @PlanId) THROW 50002, N'No such plan.', 1;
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
           ISNULL((SELECT CASE WHEN MAX(p.ExpireDate) > GETDATE() THEN DATEDIFF(MINUTE, GETDATE(), MAX(p.ExpireDate)) / 1440 ELSE 0 END
                   FROM dbo.UserPlan p WHERE p.UserId = u.Id), 0) AS RemainingDays
    FROM dbo.[User] u
    WHERE u.Id = @UserId;
END
GO

-- Cartoons ------------------------------------------------------------------------------------------------

CREATE OR ALTER PROCEDURE dbo.GetPagedCartoon
    @Title NVARCHAR(MAX), @SubjectId NVARCHAR(MAX), @AgeId NVARCHAR(MAX), @IsMovie BIT, @LanguageId SMALLINT,
    @Skip INT, @Take INT, @Qty INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT c.Id INTO #Match
    FROM dbo.Cartoon c
    WHERE c.IsActive = 1
      AND (@Title IS NULL OR c.Title LIKE N'%' + @Title + N'%' OR c.OrigName LIKE N'%' + @Title + N'%')
      AND (@SubjectId IS NULL OR EXISTS (SELECT 1 FROM dbo.CartoonSubject cs JOIN dbo.Subject s ON s.Id = cs.SubjectId
                                         WHERE cs.CartoonId = c.Id AND cs.ExitDate IS NULL AND s.UniqueId = @SubjectId))
      AND (@AgeId IS NULL OR EXISTS (SELECT 1 FROM dbo.CartoonAge ca JOIN dbo.Age a ON a.Id = ca.AgeId
                                     WHERE ca.CartoonId = c.Id AND ca.ExitDate IS NULL AND a.UniqueId = @AgeId))
      AND (@IsMovie IS NULL OR ISNULL(c.IsMovie, 0) = @IsMovie)
      AND (@LanguageId IS NULL OR c.LanguageId = @LanguageId);
    SET @Qty = @@ROWCOUNT;

    SELECT c.CoverImagePath, c.UniqueId AS Id, c.Title, ISNULL(c.IsMovie, 0) AS IsMovie, l.Name AS Language,
           (SELECT ISNULL(CAST(AVG(r.Rate) AS DECIMAL(10, 2)), 0) AS Rate, COUNT(*) AS Qty FROM dbo.RateCartoon r
            WHERE r.CartoonId = c.Id AND r.ExitDate IS NULL FOR JSON PATH, WITHOUT_ARRAY_WRAPPER) AS Rate,
           (SELECT COUNT(*) FROM dbo.Video v WHERE v.CartoonId = c.Id AND v.IsActive = 1) AS TotalEpisode,
           (SELECT COUNT(*) FROM dbo.Season s WHERE s.CartoonId = c.Id AND s.IsActive = 1 AND s.ExitDate IS NULL) AS TotalSeason,
           c.OrigName
    FROM #Match m JOIN dbo.Cartoon c ON c.Id = m.Id JOIN dbo.Language l ON l.Id = c.LanguageId
    ORDER BY c.CreateDate DESC
    OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
END
GO

-- The client's cartoon page (@UniqueId, @UserId), or any cartoon for the back office (@IsAdmin = 1, @Id).
CREATE OR ALTER PROCEDURE dbo.GetCartoonById
    @UniqueId NVARCHAR(MAX) = NULL, @UserId INT = NULL, @IsAdmin BIT = 0, @Id INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @IsAdmin = 1
        SELECT c.Id, c.Title, c.IsActive, c.Description, c.CoverImagePath AS Image, c.ProducerId, p.Name AS ProducerName,
               c.LanguageId, c.ReleaseDate, c.AvgEpisodeTime,
               CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.WaterMark w WHERE w.CartoonId = c.Id AND w.DeleteDate IS NULL)
                         THEN 1 ELSE 0 END AS BIT) AS IsWaterMark,
               w.Name AS DefaultWatermark, w.DefaultPosition AS WatermarkPosition,
               ISNULL((SELECT a.Id, a.Name FROM dbo.CartoonAge ca JOIN dbo.Age a ON a.Id = ca.AgeId
                       WHERE ca.CartoonId = c.Id AND ca.ExitDate IS NULL FOR JSON PATH), N'[]') AS Age,
               ISNULL((SELECT t.Id, t.Name FROM dbo.CartoonTag ct JOIN dbo.Tag t ON t.Id = ct.TagId
                       WHERE ct.CartoonId = c.Id AND ct.ExitDate IS NULL FOR JSON PATH), N'[]') AS Tag,
               ISNULL((SELECT s.Id, s.Name FROM dbo.CartoonSubject cs JOIN dbo.Subject s ON s.Id = cs.SubjectId
                       WHERE cs.CartoonId = c.Id AND cs.ExitDate IS NULL FOR JSON PATH), N'[]') AS Subject,
               c.IsMovie, c.OrigName
        FROM dbo.Cartoon c
        LEFT JOIN dbo.Producer p ON p.Id = c.ProducerId
        OUTER APPLY (SELECT TOP (1) w.Name, w.DefaultPosition FROM dbo.WaterMark w
                     WHERE w.CartoonId = c.Id AND w.DeleteDate IS NULL AND w.IsDefault = 1) w
        WHERE c.Id = @Id;
    ELSE
        SELECT c.UniqueId AS Id, c.Title, c.Description, c.CoverImagePath AS CoverPath,
               (SELECT COUNT(*) FROM dbo.Video v WHERE v.CartoonId = c.Id AND v.IsActive = 1) AS TotalEpisode,
               l.Name AS Language,
               ISNULL((SELECT s.UniqueId AS Id, s.Name FROM dbo.CartoonSubject cs JOIN dbo.Subject s ON s.Id = cs.SubjectId
                       WHERE cs.CartoonId = c.Id AND cs.ExitDate IS NULL FOR JSON PATH), N'[]') AS Subjects,
               ISNULL((SELECT t.UniqueId AS Id, t.Name FROM dbo.CartoonTag ct JOIN dbo.Tag t ON t.Id = ct.TagId
                       WHERE ct.CartoonId = c.Id AND ct.ExitDate IS NULL FOR JSON PATH), N'[]') AS Tags,
               (SELECT ISNULL(CAST(AVG(r.Rate) AS DECIMAL(10, 2)), 0) AS Rate, COUNT(*) AS Qty FROM dbo.RateCartoon r
                WHERE r.CartoonId = c.Id AND r.ExitDate IS NULL FOR JSON PATH, WITHOUT_ARRAY_WRAPPER) AS Rate,
               (SELECT ISNULL(SUM(v.VisitCount), 0) FROM dbo.Video v WHERE v.CartoonId = c.Id AND v.IsActive = 1) AS VisitCount,
               ISNULL((SELECT a.UniqueId AS Id, a.Name FROM dbo.CartoonAge ca JOIN dbo.Age a ON a.Id = ca.AgeId
                       WHERE ca.CartoonId = c.Id AND ca.ExitDate IS NULL FOR JSON PATH), N'[]') AS Ages,
               ISNULL((SELECT s.UniqueId AS Id, s.Caption AS Name FROM dbo.Season s
                       WHERE s.CartoonId = c.Id AND s.IsActive = 1 AND s.ExitDate IS NULL
                       ORDER BY s.[Order], s.Id FOR JSON PATH), N'[]') AS Seasons,
               CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.BookmarkCartoon b
                                      WHERE b.CartoonId = c.Id AND b.UserId = @UserId AND b.ExitDate IS NULL)
                         THEN 1 ELSE 0 END AS BIT) AS IsBookmark,
               (SELECT TOP (1) r.Rate FROM dbo.RateCartoon r
                WHERE r.CartoonId = c.Id AND r.UserId = @UserId AND r.ExitDate IS NULL) AS UserRate,
               c.BgImage, ISNULL(c.IsMovie, 0) AS IsMovie, c.OrigName
        FROM dbo.Cartoon c JOIN dbo.Language l ON l.Id = c.LanguageId
        WHERE c.UniqueId = @UniqueId AND c.IsActive = 1;
END
GO

CREATE OR ALTER PROCEDURE dbo.InsertViewerLog
    @CartoonId NVARCHAR(MAX), @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ViewerLog (CartoonId, UserId, CreateDate)
    SELECT Id, @UserId, GETDATE() FROM dbo.Cartoon WHERE UniqueId = @CartoonId;
END
GO

CREATE OR ALTER PROCEDURE dbo.UpdateCartoonBookmark
    @UniqueId NVARCHAR(MAX), @UserId INT, @Status BIT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @CartoonId INT = (SELECT Id FROM dbo.Cartoon WHERE UniqueId = @UniqueId AND IsActive = 1);
    IF @CartoonId IS NULL THROW 50001, N'No such cartoon.', 1;
    UPDATE dbo.BookmarkCartoon SET ExitDate = GETDATE()
    WHERE CartoonId = @CartoonId AND UserId = @UserId AND ExitDate IS NULL;
    SET @Status = CASE WHEN @@ROWCOUNT = 0 THEN 1 ELSE 0 END;
    IF @Status = 1
        INSERT INTO dbo.BookmarkCartoon (UserId, CartoonId, CreateDate) VALUES (@UserId, @CartoonId, GETDATE());
END
GO

CREATE OR ALTER PROCEDURE dbo.UpdateRateCartoon
    @UniqueId NVARCHAR(MAX), @UserId INT, @Rate DECIMAL(10, 2), @AvgRate DECIMAL(10, 2) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @CartoonId INT = (SELECT Id FROM dbo.Cartoon WHERE UniqueId = @UniqueId AND IsActive = 1);
    IF @CartoonId IS NULL THROW 50001, N'No such cartoon.', 1;
    UPDATE dbo.RateCartoon SET ExitDate = GETDATE()
    WHERE CartoonId = @CartoonId AND UserId = @UserId AND ExitDate IS NULL;
    INSERT INTO dbo.RateCartoon (UserId, CartoonId, Rate, CreateDate) VALUES (@UserId, @CartoonId, @Rate, GETDATE());
    SET @AvgRate = (SELECT AVG(Rate) FROM dbo.RateCartoon WHERE CartoonId = @CartoonId AND ExitDate IS NULL);
END
GO

-- Plans, vouchers and payments ----------------------------------------------------------------------------

-- PlanController passes the voucher's id as @VoucherPlanId: the discount of that voucher on each plan it covers.
CREATE OR ALTER PROCEDURE dbo.GetActivePlan
    @VoucherPlanId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT p.Id, p.Title, p.DurationByDay, p.Price, p.OffPrice, p.IsFeatured,
           (SELECT TOP (1) CASE WHEN vp.IsPercentage = 0 AND ISNULL(vp.AffectOffPrice, 0) = 0 THEN p.Price - vp.Amount
                                WHEN vp.IsPercentage = 0 THEN p.OffPrice - vp.Amount
                                WHEN ISNULL(vp.AffectOffPrice, 0) = 0 THEN p.Price - p.Price * vp.Amount / 100
                                ELSE p.OffPrice - p.OffPrice * vp.Amount / 100 END
            FROM dbo.VoucherPlan vp
            WHERE vp.VoucherId = @VoucherPlanId AND vp.PlanId = p.Id AND vp.ExpireDate IS NULL
              AND vp.StartDate <= GETDATE() AND vp.EndDate >= GETDATE()
            ORDER BY vp.Id) AS DiscountPrice
    FROM dbo.[Plan] p
    WHERE p.IsActive = 1 AND p.IsVisible = 1 AND p.ExitDate IS NULL
    ORDER BY p.Id;
END
GO

CREATE OR ALTER PROCEDURE dbo.VoucherValidation
    @Voucher NVARCHAR(MAX), @PlanId INT = NULL, @UserId INT = NULL,
    @VoucherId INT OUTPUT, @VoucherPlanId INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @VoucherId = 0, @VoucherPlanId = 0;
    SELECT TOP (1) @VoucherId = v.Id, @VoucherPlanId = CASE WHEN @PlanId IS NULL THEN 0 ELSE vp.Id END
    FROM dbo.Voucher v JOIN dbo.VoucherPlan vp ON vp.VoucherId = v.Id
    WHERE v.Code = @Voucher AND v.ExpireDate IS NULL AND vp.ExpireDate IS NULL
      AND vp.StartDate <= GETDATE() AND vp.EndDate >= GETDATE() AND (@PlanId IS NULL OR vp.PlanId = @PlanId)
      AND (SELECT COUNT(*) FROM dbo.UserPlan up WHERE up.VoucherPlanId = vp.Id AND up.UserId = @UserId) < vp.ValidCountPerUser
    ORDER BY vp.Id;
END
GO

CREATE OR ALTER PROCEDURE dbo.GetPagedTransaction
    @UserId INT, @Skip INT, @Take INT, @Qty INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @Qty = (SELECT COUNT(*) FROM dbo.PaymentInit WHERE UserId = @UserId);
    SELECT i.CreateDate, i.Amount, r.IsVerified, r.TrackId, p.Title, v.Name AS VoucherName
    FROM dbo.PaymentInit i
    JOIN dbo.[Plan] p ON p.Id = i.PlanId
    OUTER APPLY (SELECT TOP (1) r.IsVerified, r.TrackId FROM dbo.PaymentResult r WHERE r.PaymentInitId = i.Id ORDER BY r.Id DESC) r
    LEFT JOIN dbo.VoucherPlan vp ON vp.Id = i.voucherPlanId
    LEFT JOIN dbo.Voucher v ON v.Id = vp.VoucherId
    WHERE i.UserId = @UserId
    ORDER BY i.CreateDate DESC, i.Id DESC
    OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
END
GO

-- Back-office catalogue ------------------------------------------------------------------------------------

CREATE OR ALTER PROCEDURE dbo.IsValidAgeUniqueId
    @UniqueId NVARCHAR(MAX), @IsValid BIT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @IsValid = CASE WHEN EXISTS (SELECT 1 FROM dbo.Age WHERE UniqueId = @UniqueId) THEN 0 ELSE 1 END;
END
GO

CREATE OR ALTER PROCEDURE dbo.IsValidSubjectUniqueId
    @UniqueId NVARCHAR(MAX), @IsValid BIT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @IsValid = CASE WHEN EXISTS (SELECT 1 FROM dbo.Subject WHERE UniqueId = @UniqueId) THEN 0 ELSE 1 END;
END
GO

CREATE OR ALTER PROCEDURE dbo.IsValidCartoonUniqueId
    @UniqueId NVARCHAR(MAX), @IsValid BIT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @IsValid = CASE WHEN EXISTS (SELECT 1 FROM dbo.Cartoon WHERE UniqueId = @UniqueId) THEN 0 ELSE 1 END;
END
GO

CREATE OR ALTER PROCEDURE dbo.GetTagByUsed
    @Name NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT t.Id, t.Name FROM dbo.Tag t
    WHERE (@Name IS NULL OR t.Name LIKE N'%' + @Name + N'%')
      AND (EXISTS (SELECT 1 FROM dbo.CartoonTag ct WHERE ct.TagId = t.Id AND ct.ExitDate IS NULL)
           OR EXISTS (SELECT 1 FROM dbo.VideoTag vt WHERE vt.TagId = t.Id))
    ORDER BY t.Name;
END
GO

CREATE OR ALTER PROCEDURE dbo.GetSubjectByActiveVideo
AS
BEGIN
    SET NOCOUNT ON;
    SELECT s.UniqueId AS Id, s.Name FROM dbo.Subject s
    WHERE s.IsActive = 1 AND s.ExitDate IS NULL
      AND EXISTS (SELECT 1 FROM dbo.VideoSubject vs JOIN dbo.Video v ON v.Id = vs.VideoId
                  WHERE vs.SubjectId = s.Id AND v.IsActive = 1 AND v.IsPublished = 1)
    ORDER BY s.[Order], s.Id;
END
GO

-- Back-office users, plans and payments --------------------------------------------------------------------

CREATE OR ALTER PROCEDURE dbo.GetOperator
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.Id, u.Name FROM dbo.[User] u
    WHERE u.ExitDate IS NULL
      AND EXISTS (SELECT 1 FROM dbo.UserRole ur JOIN dbo.Role r ON r.Id = ur.RoleId WHERE ur.UserId = u.Id AND r.Name = N'operator')
    ORDER BY u.Name;
END
GO

-- The users GetPagedUser and GetPagedUserCount list: not exited, every given filter, admins only for an admin.
CREATE OR ALTER FUNCTION dbo.FilteredUsers
    (@Name NVARCHAR(MAX), @Mobile NVARCHAR(MAX), @HasPlan BIT, @ExpireDateFrom DATETIME2, @ExpireDateTo DATETIME2, @RoleId INT, @IsAdmin BIT)
RETURNS TABLE
AS
RETURN
    SELECT u.Id, u.Name, u.Mobile, u.CreateDate, u.Gender, u.BirthDate, running.Title AS RunningPlan, latest.ExpireDate AS LatestExpiry
    FROM dbo.[User] u
    OUTER APPLY (SELECT TOP (1) p.Title FROM dbo.UserPlan up JOIN dbo.[Plan] p ON p.Id = up.PlanId
                 WHERE up.UserId = u.Id AND up.CreateDate <= GETDATE() AND up.ExpireDate > GETDATE() ORDER BY up.ExpireDate DESC) running
    OUTER APPLY (SELECT MAX(up.ExpireDate) AS ExpireDate FROM dbo.UserPlan up WHERE up.UserId = u.Id) latest
    WHERE u.ExitDate IS NULL
      AND (@Name IS NULL OR u.Name LIKE N'%' + @Name + N'%') AND (@Mobile IS NULL OR u.Mobile LIKE N'%' + @Mobile + N'%')
      AND (@HasPlan IS NULL OR CASE WHEN running.Title IS NULL THEN 0 ELSE 1 END = @HasPlan)
      AND (@ExpireDateFrom IS NULL OR latest.ExpireDate >= @ExpireDateFrom) AND (@ExpireDateTo IS NULL OR latest.ExpireDate <= @ExpireDateTo)
      AND (@RoleId IS NULL OR EXISTS (SELECT 1 FROM dbo.UserRole ur WHERE ur.UserId = u.Id AND ur.RoleId = @RoleId))
      AND (@IsAdmin = 1 OR NOT EXISTS (SELECT 1 FROM dbo.UserRole ur JOIN dbo.Role r ON r.Id = ur.RoleId
                                       WHERE ur.UserId = u.Id AND r.Name = N'admin'));
GO

CREATE OR ALTER PROCEDURE dbo.GetPagedUserCount
    @Name NVARCHAR(MAX), @Mobile NVARCHAR(MAX), @HasPlan BIT, @ExpireDateFrom DATETIME2, @ExpireDateTo DATETIME2, @RoleId INT,
    @IsAdmin BIT, @Qty INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @Qty = (SELECT COUNT(*) FROM dbo.FilteredUsers(@Name, @Mobile, @HasPlan, @ExpireDateFrom, @ExpireDateTo, @RoleId, @IsAdmin));
END
GO

CREATE OR ALTER PROCEDURE dbo.GetPagedUser
    @Name NVARCHAR(MAX), @Mobile NVARCHAR(MAX), @HasPlan BIT, @ExpireDateFrom DATETIME2, @ExpireDateTo DATETIME2, @RoleId INT,
    @IsAdmin BIT, @Skip INT, @Take INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.Id, u.Name, u.Mobile, u.CreateDate, ISNULL(u.RunningPlan, N'') AS CurrentPlan, u.Gender, u.BirthDate,
           u.LatestExpiry AS ExpireDate,
           (SELECT i.Id, p.Title AS PlanName
            FROM dbo.PaymentInit i JOIN dbo.PaymentResult r ON r.PaymentInitId = i.Id JOIN dbo.[Plan] p ON p.Id = i.PlanId
            WHERE i.UserId = u.Id AND r.IsVerified = 1 AND NOT EXISTS (SELECT 1 FROM dbo.UserPlan up WHERE up.PaymentId = r.Id)
            FOR JSON PATH) AS UnAssignedPlans
    FROM dbo.FilteredUsers(@Name, @Mobile, @HasPlan, @ExpireDateFrom, @ExpireDateTo, @RoleId, @IsAdmin) u
    ORDER BY u.CreateDate DESC, u.Id DESC
    OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
END
GO

CREATE OR ALTER PROCEDURE dbo.GetUnCompletedRegister
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Mobile, Name FROM dbo.[User] WHERE IsActive = 0 AND ExitDate IS NULL AND RegisterReminderTime IS NULL;
END
GO

CREATE OR ALTER PROCEDURE dbo.IsUserActivePlan
    @UserId INT, @Status BIT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @Status = CASE WHEN EXISTS (SELECT 1 FROM dbo.UserPlan
                                    WHERE UserId = @UserId AND CreateDate <= GETDATE() AND ExpireDate > GETDATE()) THEN 1 ELSE 0 END;
END
GO

CREATE OR ALTER PROCEDURE dbo.GetRemainingDaysPlan
    @DaysLeft INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT up.UserId, up.ExpireDate, DATEDIFF(MINUTE, GETDATE(), up.ExpireDate) / 1440 AS DaysLeft, u.Mobile
    FROM dbo.UserPlan up JOIN dbo.[User] u ON u.Id = up.UserId
    WHERE up.ExpireDate = (SELECT MAX(ExpireDate) FROM dbo.UserPlan WHERE UserId = up.UserId)
      AND up.ExpireDate > GETDATE() AND up.ExpireDate <= DATEADD(DAY, @DaysLeft, GETDATE())
      AND up.SentReminderDate IS NULL AND u.ExitDate IS NULL;
END
GO

CREATE OR ALTER PROCEDURE dbo.GetPagedUserTransaction
    @UserId INT, @IsVerified BIT, @CardNumber NVARCHAR(MAX), @FromDate DATETIME2, @ToDate DATETIME2, @Skip INT, @Take INT,
    @Qty INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT r.Id, ISNULL(r.CreateDate, i.CreateDate) AS CreateDate, r.CardNumber, ISNULL(r.IsVerified, 0) AS IsVerified, r.Amount,
           p.Title AS PlanName, r.TrackId
    INTO #Match
    FROM dbo.PaymentResult r JOIN dbo.PaymentInit i ON i.Id = r.PaymentInitId JOIN dbo.[Plan] p ON p.Id = i.PlanId
    WHERE (@UserId IS NULL OR i.UserId = @UserId) AND (@IsVerified IS NULL OR ISNULL(r.IsVerified, 0) = @IsVerified)
      AND (@CardNumber IS NULL OR r.CardNumber LIKE N'%' + @CardNumber + N'%')
      AND (@FromDate IS NULL OR r.CreateDate >= @FromDate) AND (@ToDate IS NULL OR r.CreateDate <= @ToDate);
    SET @Qty = @@ROWCOUNT;
    SELECT CreateDate, CardNumber, IsVerified, Amount, PlanName, TrackId FROM #Match
    ORDER BY CreateDate DESC, Id DESC
    OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
END
GO

-- Sitemaps ------------------------------------------------------------------------------------------------

CREATE OR ALTER PROCEDURE dbo.GetTagForSitemap
AS
BEGIN
    SET NOCOUNT ON;
    SELECT t.UniqueId, t.Name, MAX(v.CreateDate) AS LastMod
    FROM dbo.Tag t JOIN dbo.VideoTag vt ON vt.TagId = t.Id JOIN dbo.Video v ON v.Id = vt.VideoId
    WHERE v.IsActive = 1 AND v.IsPublished = 1
    GROUP BY t.Id, t.UniqueId, t.Name;
END
GO
