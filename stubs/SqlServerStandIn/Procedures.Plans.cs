// Part of the SQL Server stand-in (see README): the plan, voucher and payment procedures, on SQLite.
namespace SqlServerStandIn;

internal static partial class Procedures
{
    private static void Plans()
    {
        All["GetActivePlan"] = c => c.Rows("""
            SELECT p.Id, p.Title, p.DurationByDay, p.Price, p.OffPrice, p.IsFeatured,
                   (SELECT CASE WHEN vp.IsPercentage = 0 AND COALESCE(vp.AffectOffPrice, 0) = 0 THEN p.Price - vp.Amount
                                WHEN vp.IsPercentage = 0 THEN p.OffPrice - vp.Amount
                                WHEN COALESCE(vp.AffectOffPrice, 0) = 0 THEN p.Price - p.Price * vp.Amount / 100
                                ELSE p.OffPrice - p.OffPrice * vp.Amount / 100 END
                    FROM VoucherPlan vp
                    WHERE vp.VoucherId = @VoucherPlanId AND vp.PlanId = p.Id AND vp.ExpireDate IS NULL
                      AND vp.StartDate <= @Now AND vp.EndDate >= @Now
                    ORDER BY vp.Id LIMIT 1) AS DiscountPrice
            FROM [Plan] p
            WHERE p.IsActive = 1 AND p.IsVisible = 1 AND p.ExitDate IS NULL
            ORDER BY p.Id
            """);

        All["VoucherValidation"] = c =>
        {
            using var voucher = c.Rows("""
                SELECT v.Id, vp.Id FROM Voucher v JOIN VoucherPlan vp ON vp.VoucherId = v.Id
                WHERE v.Code = @Voucher AND v.ExpireDate IS NULL AND vp.ExpireDate IS NULL
                  AND vp.StartDate <= @Now AND vp.EndDate >= @Now AND (@PlanId IS NULL OR vp.PlanId = @PlanId)
                  AND (SELECT COUNT(*) FROM UserPlan up WHERE up.VoucherPlanId = vp.Id AND up.UserId = @UserId) < vp.ValidCountPerUser
                ORDER BY vp.Id LIMIT 1
                """);
            var valid = voucher.Read();
            c.Out("VoucherId", valid ? voucher.GetInt64(0) : 0);
            c.Out("VoucherPlanId", valid && c["PlanId"] != null ? voucher.GetInt64(1) : 0);
            return null;
        };

        All["InsertUserPlan"] = c =>
        {
            c.Out("ExpireDate", AddUserPlan(c, c["UserId"]!, c["PlanId"]!, c["PaymentId"], c["VoucherPlanId"], c["Description"]).ExpireDate);
            return null;
        };

        All["GetPagedTransaction"] = c =>
        {
            c.Out("Qty", c.Scalar("SELECT COUNT(*) FROM PaymentInit WHERE UserId = @UserId"));
            return c.Rows("""
                SELECT i.CreateDate, i.Amount, r.IsVerified, r.TrackId, p.Title, v.Name AS VoucherName
                FROM PaymentInit i
                JOIN [Plan] p ON p.Id = i.PlanId
                LEFT JOIN PaymentResult r ON r.Id = (SELECT MAX(Id) FROM PaymentResult WHERE PaymentInitId = i.Id)
                LEFT JOIN VoucherPlan vp ON vp.Id = i.voucherPlanId
                LEFT JOIN Voucher v ON v.Id = vp.VoucherId
                WHERE i.UserId = @UserId
                ORDER BY i.CreateDate DESC, i.Id DESC LIMIT @Take OFFSET @Skip
                """);
        };
    }
}
