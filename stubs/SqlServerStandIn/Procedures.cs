// Part of the SQL Server stand-in (see README): the stand-in's own SQLite implementation of each stored
// procedure the code calls, with the contracts of the real ones (src/PelteRia.Entities/Data/Procedures.sql).
using System.Data.Common;

namespace SqlServerStandIn;

internal static partial class Procedures
{
    private static readonly Dictionary<string, Func<ProcedureCall, DbDataReader?>> All = new(StringComparer.OrdinalIgnoreCase);

    static Procedures()
    {
        Account();
        Cartoon();
        Plans();
        Catalogue();
        People();
        Sitemaps();
    }

    public static DbDataReader Run(string name, ProcedureCall call) =>
        All.TryGetValue(name, out var procedure)
            ? procedure(call) ?? call.Rows("SELECT NULL WHERE 0")
            : throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
}
