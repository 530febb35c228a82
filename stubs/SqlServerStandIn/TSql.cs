// Part of the SQL Server stand-in (see README): reads the T-SQL the code sends.
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

internal static class TSql
{
    private static readonly Regex Exec = new(@"^\s*EXEC(?:UTE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*)$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);
    private static readonly Regex Argument = new(@"^\s*@(\w+)\s*=\s*(@\w+)(?:\s+output)?\s*$", RegexOptions.IgnoreCase);
    private static readonly Regex Top = new(@"\bTOP\s*\(\s*(\d+)\s*\)\s*", RegexOptions.IgnoreCase);

    /// <summary>`EXEC Name @A = @p0, @B = @Out output`: the procedure's name and each argument's parameter.</summary>
    public static bool TryParseExec(string sql, out string name, out Dictionary<string, string> arguments)
    {
        var match = Exec.Match(sql);
        name = match.Groups[1].Value;
        arguments = match.Success
            ? match.Groups[2].Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(a => Argument.Match(a)).ToDictionary(a => a.Groups[1].Value, a => a.Groups[2].Value, StringComparer.OrdinalIgnoreCase)
            : new();
        return match.Success;
    }

    /// <summary>`[dbo].`, `DELETE Table WHERE` and `TOP(n)` in their SQLite forms.</summary>
    public static string ToSqlite(string sql)
    {
        sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"^(\s*DELETE)\s+(?!FROM\b)", "$1 FROM ", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        for (var top = Top.Match(sql); top.Success; top = Top.Match(sql))
        {
            // The LIMIT goes where the SELECT that holds the TOP ends: its closing parenthesis or the end.
            int end = top.Index + top.Length, depth = 0;
            for (; end < sql.Length && !(depth == 0 && sql[end] is ')' or ';'); end++)
                depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
            sql = sql[..top.Index] + sql[(top.Index + top.Length)..end].TrimEnd() + $" LIMIT {top.Groups[1].Value}" + sql[end..];
        }
        return sql;
    }
}
