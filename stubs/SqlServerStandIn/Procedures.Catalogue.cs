// Part of the SQL Server stand-in (see README): the back-office catalogue procedures, on SQLite.
namespace SqlServerStandIn;

internal static partial class Procedures
{
    private static void Catalogue()
    {
        foreach (var table in new[] { "Age", "Subject", "Cartoon" })
            All[$"IsValid{table}UniqueId"] = c =>
            {
                c.Out("IsValid", Convert.ToInt64(c.Scalar($"SELECT COUNT(*) FROM {table} WHERE UniqueId = @UniqueId")) == 0);
                return null;
            };

        All["GetTagByUsed"] = c => c.Rows("""
            SELECT t.Id, t.Name FROM Tag t
            WHERE (@Name IS NULL OR t.Name LIKE '%' || @Name || '%')
              AND (EXISTS (SELECT 1 FROM CartoonTag ct WHERE ct.TagId = t.Id AND ct.ExitDate IS NULL)
                   OR EXISTS (SELECT 1 FROM VideoTag vt WHERE vt.TagId = t.Id))
            ORDER BY t.Name
            """);

        All["GetSubjectByActiveVideo"] = c => c.Rows("""
            SELECT s.UniqueId AS Id, s.Name FROM Subject s
            WHERE s.IsActive = 1 AND s.ExitDate IS NULL
              AND EXISTS (SELECT 1 FROM VideoSubject vs JOIN Video v ON v.Id = vs.VideoId
                          WHERE vs.SubjectId = s.Id AND v.IsActive = 1 AND v.IsPublished = 1)
            ORDER BY s.[Order], s.Id
            """);
    }
}
