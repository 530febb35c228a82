// Part of the SQL Server stand-in (see README): text compares case-insensitively, as under SQL Server's default
// collation. Every text column is NOCASE (`=`, ORDER BY, LIKE) and `instr`, EF Core's Contains, ignores case.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace SqlServerStandIn;

internal sealed class CaseInsensitiveModel(ModelCustomizerDependencies dependencies) : RelationalModelCustomizer(dependencies)
{
    public override void Customize(ModelBuilder modelBuilder, DbContext context)
    {
        base.Customize(modelBuilder, context);
        foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetProperties()).Where(p => p.ClrType == typeof(string)))
            property.SetCollation("NOCASE");
    }
}

internal sealed class CaseInsensitiveInstr : DbConnectionInterceptor
{
    // Registered once on the new connection, which applies it each time it opens.
    public override DbConnection ConnectionCreated(ConnectionCreatedEventData eventData, DbConnection result)
    {
        ((SqliteConnection)result).CreateFunction("instr", (string? text, string? part) =>
            text == null || part == null ? (int?)null : text.IndexOf(part, StringComparison.OrdinalIgnoreCase) + 1, isDeterministic: true);
        return result;
    }
}
