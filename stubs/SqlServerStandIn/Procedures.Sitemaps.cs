// Part of the SQL Server stand-in (see README): the sitemap procedure, on SQLite.
namespace SqlServerStandIn;

internal static partial class Procedures
{
    private static void Sitemaps()
    {
        All["GetTagForSitemap"] = c => c.Rows("""
            SELECT t.UniqueId, t.Name, MAX(v.CreateDate) AS LastMod
            FROM Tag t JOIN VideoTag vt ON vt.TagId = t.Id JOIN Video v ON v.Id = vt.VideoId
            WHERE v.IsActive = 1 AND v.IsPublished = 1
            GROUP BY t.Id, t.UniqueId, t.Name
            """);
    }
}
