// Part of the SQL Server stand-in (see README): the cartoon procedures, on SQLite.
namespace SqlServerStandIn;

internal static partial class Procedures
{
    private const string CartoonRate = """
        (SELECT json_object('Rate', COALESCE(ROUND(AVG(CAST(r.Rate AS REAL)), 2), 0), 'Qty', COUNT(*))
         FROM RateCartoon r WHERE r.CartoonId = c.Id AND r.ExitDate IS NULL)
        """;
    private const string CartoonEpisodes = "(SELECT COUNT(*) FROM Video v WHERE v.CartoonId = c.Id AND v.IsActive = 1)";

    private static string CartoonList(string table, string id, string name) => $"""
        (SELECT json_group_array(json_object('Id', t.{id}, 'Name', t.{name})) FROM Cartoon{table} ct JOIN {table} t ON t.Id = ct.{table}Id
         WHERE ct.CartoonId = c.Id AND ct.ExitDate IS NULL)
        """;

    private static object ActiveCartoonId(ProcedureCall c) =>
        c.Scalar("SELECT Id FROM Cartoon WHERE UniqueId = @UniqueId AND IsActive = 1") ?? throw new InvalidOperationException("No such cartoon.");

    private static void Cartoon()
    {
        All["GetPagedCartoon"] = c =>
        {
            const string matches = """
                FROM Cartoon c JOIN Language l ON l.Id = c.LanguageId
                WHERE c.IsActive = 1
                  AND (@Title IS NULL OR c.Title LIKE '%' || @Title || '%' OR c.OrigName LIKE '%' || @Title || '%')
                  AND (@SubjectId IS NULL OR EXISTS (SELECT 1 FROM CartoonSubject cs JOIN Subject s ON s.Id = cs.SubjectId
                                                     WHERE cs.CartoonId = c.Id AND cs.ExitDate IS NULL AND s.UniqueId = @SubjectId))
                  AND (@AgeId IS NULL OR EXISTS (SELECT 1 FROM CartoonAge ca JOIN Age a ON a.Id = ca.AgeId
                                                 WHERE ca.CartoonId = c.Id AND ca.ExitDate IS NULL AND a.UniqueId = @AgeId))
                  AND (@IsMovie IS NULL OR COALESCE(c.IsMovie, 0) = @IsMovie)
                  AND (@LanguageId IS NULL OR c.LanguageId = @LanguageId)
                """;
            c.Out("Qty", c.Scalar("SELECT COUNT(*) " + matches));
            return c.Rows($"""
                SELECT c.CoverImagePath, c.UniqueId AS Id, c.Title, COALESCE(c.IsMovie, 0) AS IsMovie, l.Name AS Language,
                       {CartoonRate} AS Rate, {CartoonEpisodes} AS TotalEpisode,
                       (SELECT COUNT(*) FROM Season s WHERE s.CartoonId = c.Id AND s.IsActive = 1 AND s.ExitDate IS NULL) AS TotalSeason,
                       c.OrigName
                {matches}
                ORDER BY c.CreateDate DESC LIMIT @Take OFFSET @Skip
                """);
        };

        All["GetCartoonById"] = c => c["IsAdmin"] is { } isAdmin && Convert.ToBoolean(isAdmin)
            ? c.Rows($"""
                SELECT c.Id, c.Title, c.IsActive, c.Description, c.CoverImagePath AS Image, c.ProducerId, p.Name AS ProducerName,
                       c.LanguageId, c.ReleaseDate, c.AvgEpisodeTime,
                       EXISTS (SELECT 1 FROM WaterMark w WHERE w.CartoonId = c.Id AND w.DeleteDate IS NULL) AS IsWaterMark,
                       (SELECT w.Name FROM WaterMark w WHERE w.CartoonId = c.Id AND w.DeleteDate IS NULL AND w.IsDefault = 1) AS DefaultWatermark,
                       (SELECT w.DefaultPosition FROM WaterMark w WHERE w.CartoonId = c.Id AND w.DeleteDate IS NULL AND w.IsDefault = 1) AS WatermarkPosition,
                       {CartoonList("Age", "Id", "Name")} AS Age, {CartoonList("Tag", "Id", "Name")} AS Tag,
                       {CartoonList("Subject", "Id", "Name")} AS Subject, c.IsMovie, c.OrigName
                FROM Cartoon c LEFT JOIN Producer p ON p.Id = c.ProducerId
                WHERE c.Id = @Id
                """)
            : c.Rows($"""
                SELECT c.UniqueId AS Id, c.Title, c.Description, c.CoverImagePath AS CoverPath, {CartoonEpisodes} AS TotalEpisode,
                       l.Name AS Language, {CartoonList("Subject", "UniqueId", "Name")} AS Subjects,
                       {CartoonList("Tag", "UniqueId", "Name")} AS Tags, {CartoonRate} AS Rate,
                       (SELECT COALESCE(SUM(v.VisitCount), 0) FROM Video v WHERE v.CartoonId = c.Id AND v.IsActive = 1) AS VisitCount,
                       {CartoonList("Age", "UniqueId", "Name")} AS Ages,
                       (SELECT json_group_array(json_object('Id', s.UniqueId, 'Name', s.Caption)) FROM
                          (SELECT * FROM Season s WHERE s.CartoonId = c.Id AND s.IsActive = 1 AND s.ExitDate IS NULL ORDER BY s.[Order], s.Id) s) AS Seasons,
                       EXISTS (SELECT 1 FROM BookmarkCartoon b WHERE b.CartoonId = c.Id AND b.UserId = @UserId AND b.ExitDate IS NULL) AS IsBookmark,
                       (SELECT r.Rate FROM RateCartoon r WHERE r.CartoonId = c.Id AND r.UserId = @UserId AND r.ExitDate IS NULL) AS UserRate,
                       c.BgImage, COALESCE(c.IsMovie, 0) AS IsMovie, c.OrigName
                FROM Cartoon c JOIN Language l ON l.Id = c.LanguageId
                WHERE c.UniqueId = @UniqueId AND c.IsActive = 1
                """);

        All["InsertViewerLog"] = c =>
        {
            c.Run("INSERT INTO ViewerLog (CartoonId, UserId, CreateDate) SELECT Id, @UserId, @Now FROM Cartoon WHERE UniqueId = @CartoonId");
            return null;
        };

        All["UpdateCartoonBookmark"] = c =>
        {
            var cartoonId = ActiveCartoonId(c);
            var added = c.Run("UPDATE BookmarkCartoon SET ExitDate = @Now WHERE CartoonId = @v0 AND UserId = @UserId AND ExitDate IS NULL", cartoonId) == 0;
            if (added)
                c.Run("INSERT INTO BookmarkCartoon (UserId, CartoonId, CreateDate) VALUES (@UserId, @v0, @Now)", cartoonId);
            c.Out("Status", added);
            return null;
        };

        All["UpdateRateCartoon"] = c =>
        {
            var cartoonId = ActiveCartoonId(c);
            c.Run("""
                UPDATE RateCartoon SET ExitDate = @Now WHERE CartoonId = @v0 AND UserId = @UserId AND ExitDate IS NULL;
                INSERT INTO RateCartoon (UserId, CartoonId, Rate, CreateDate) VALUES (@UserId, @v0, @Rate, @Now);
                """, cartoonId);
            c.Out("AvgRate", c.Scalar("SELECT ROUND(AVG(CAST(Rate AS REAL)), 2) FROM RateCartoon WHERE CartoonId = @v0 AND ExitDate IS NULL", cartoonId));
            return null;
        };
    }
}
