// Part of the SQL Server stand-in (see README): the back-office user, plan and payment procedures, on SQLite.
namespace SqlServerStandIn;

internal static partial class Procedures
{
    private const string PagedUsers = """
        WITH Users AS (
            SELECT u.*,
                   (SELECT p.Title FROM UserPlan up JOIN [Plan] p ON p.Id = up.PlanId
                    WHERE up.UserId = u.Id AND up.CreateDate <= @Now AND up.ExpireDate > @Now ORDER BY up.ExpireDate DESC LIMIT 1) AS RunningPlan,
                   (SELECT MAX(ExpireDate) FROM UserPlan WHERE UserId = u.Id) AS LatestExpiry
            FROM [User] u WHERE u.ExitDate IS NULL)
        SELECT {0} FROM Users u
        WHERE (@Name IS NULL OR u.Name LIKE '%' || @Name || '%') AND (@Mobile IS NULL OR u.Mobile LIKE '%' || @Mobile || '%')
          AND (@HasPlan IS NULL OR (u.RunningPlan IS NOT NULL) = @HasPlan)
          AND (@ExpireDateFrom IS NULL OR u.LatestExpiry >= @ExpireDateFrom) AND (@ExpireDateTo IS NULL OR u.LatestExpiry <= @ExpireDateTo)
          AND (@RoleId IS NULL OR EXISTS (SELECT 1 FROM UserRole ur WHERE ur.UserId = u.Id AND ur.RoleId = @RoleId))
          AND (@IsAdmin = 1 OR NOT EXISTS (SELECT 1 FROM UserRole ur JOIN Role r ON r.Id = ur.RoleId WHERE ur.UserId = u.Id AND r.Name = 'admin'))
        """;

    private const string UserTransactions = """
        FROM PaymentResult r JOIN PaymentInit i ON i.Id = r.PaymentInitId JOIN [Plan] p ON p.Id = i.PlanId
        WHERE (@UserId IS NULL OR i.UserId = @UserId) AND (@IsVerified IS NULL OR COALESCE(r.IsVerified, 0) = @IsVerified)
          AND (@CardNumber IS NULL OR r.CardNumber LIKE '%' || @CardNumber || '%')
          AND (@FromDate IS NULL OR r.CreateDate >= @FromDate) AND (@ToDate IS NULL OR r.CreateDate <= @ToDate)
        """;

    private static void People()
    {
        All["GetOperator"] = c => c.Rows("""
            SELECT u.Id, u.Name FROM [User] u
            WHERE u.ExitDate IS NULL
              AND EXISTS (SELECT 1 FROM UserRole ur JOIN Role r ON r.Id = ur.RoleId WHERE ur.UserId = u.Id AND r.Name = 'operator')
            ORDER BY u.Name
            """);

        All["GetPagedUserCount"] = c =>
        {
            c.Out("Qty", c.Scalar(string.Format(PagedUsers, "COUNT(*)")));
            return null;
        };

        All["GetPagedUser"] = c => c.Rows(string.Format(PagedUsers, """
            u.Id, u.Name, u.Mobile, u.CreateDate, COALESCE(u.RunningPlan, '') AS CurrentPlan, u.Gender, u.BirthDate,
            u.LatestExpiry AS ExpireDate,
            NULLIF((SELECT json_group_array(json_object('Id', i.Id, 'PlanName', p.Title))
                    FROM PaymentInit i JOIN PaymentResult r ON r.PaymentInitId = i.Id JOIN [Plan] p ON p.Id = i.PlanId
                    WHERE i.UserId = u.Id AND r.IsVerified = 1 AND NOT EXISTS (SELECT 1 FROM UserPlan up WHERE up.PaymentId = r.Id)), '[]')
                AS UnAssignedPlans
            """) + " ORDER BY u.CreateDate DESC, u.Id DESC LIMIT @Take OFFSET @Skip");

        All["GetUnCompletedRegister"] = c =>
            c.Rows("SELECT Mobile, Name FROM [User] WHERE IsActive = 0 AND ExitDate IS NULL AND RegisterReminderTime IS NULL");

        All["IsUserActivePlan"] = c =>
        {
            c.Out("Status", c.Scalar("SELECT EXISTS (SELECT 1 FROM UserPlan WHERE UserId = @UserId AND CreateDate <= @Now AND ExpireDate > @Now)"));
            return null;
        };

        All["GetRemainingDaysPlan"] = c => c.Rows("""
            SELECT up.UserId, up.ExpireDate, CAST(julianday(up.ExpireDate) - julianday(@Now) AS INTEGER) AS DaysLeft, u.Mobile
            FROM UserPlan up JOIN [User] u ON u.Id = up.UserId
            WHERE up.ExpireDate = (SELECT MAX(ExpireDate) FROM UserPlan WHERE UserId = up.UserId)
              AND julianday(up.ExpireDate) > julianday(@Now) AND julianday(up.ExpireDate) <= julianday(@Now) + @DaysLeft
              AND up.SentReminderDate IS NULL AND u.ExitDate IS NULL
            """);

        All["GetPagedUserTransaction"] = c =>
        {
            c.Out("Qty", c.Scalar("SELECT COUNT(*) " + UserTransactions));
            return c.Rows($"""
                SELECT COALESCE(r.CreateDate, i.CreateDate) AS CreateDate, r.CardNumber, COALESCE(r.IsVerified, 0) AS IsVerified,
                       r.Amount, p.Title AS PlanName, r.TrackId
                {UserTransactions}
                ORDER BY COALESCE(r.CreateDate, i.CreateDate) DESC, r.Id DESC LIMIT @Take OFFSET @Skip
                """);
        };
    }
}
