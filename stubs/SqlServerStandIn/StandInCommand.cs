// Stand-in for SQL Server (see README): EF Core on SQLite, with every command passed through
// StandInCommand, which accepts SqlClient parameters (output ones included), runs `EXEC Name ...`
// through the stand-in's own procedures and turns the T-SQL-only forms the code sends into SQLite.
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace SqlServerStandIn;

public static class StandInExtensions
{
    public static DbContextOptionsBuilder UseSqlServerStandIn(this DbContextOptionsBuilder options, string connectionString) =>
        options.UseSqlite(connectionString).ReplaceService<IModelCustomizer, CaseInsensitiveModel>()
            .AddInterceptors(new StandInInterceptor(), new CaseInsensitiveInstr());
}

internal sealed class StandInInterceptor : DbCommandInterceptor
{
    public override DbCommand CommandCreated(CommandEndEventData eventData, DbCommand result) =>
        new StandInCommand((SqliteCommand)result);
}

internal sealed class StandInCommand(SqliteCommand inner) : DbCommand
{
    private readonly ParameterList _parameters = new();

    [AllowNull]
    public override string CommandText { get; set; } = "";
    public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
    public override CommandType CommandType { get; set; }
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }
    protected override DbConnection? DbConnection { get => inner.Connection; set => inner.Connection = (SqliteConnection?)value; }
    protected override DbParameterCollection DbParameterCollection => _parameters;
    protected override DbTransaction? DbTransaction { get => inner.Transaction; set => inner.Transaction = (SqliteTransaction?)value; }

    public override void Cancel() => inner.Cancel();
    /// <summary>
    /// Prepare does nothing in this stub, while SqlClient's Prepare creates a prepared version of
    /// the command on the server.
    /// </summary>
    public override void Prepare() { }
    protected override DbParameter CreateDbParameter() => inner.CreateParameter();

    public override int ExecuteNonQuery()
    {
        if (!TSql.TryParseExec(CommandText, out _, out _))
            return Sqlite().ExecuteNonQuery();
        using var reader = ExecuteDbDataReader(CommandBehavior.Default);
        return -1;
    }

    public override object? ExecuteScalar()
    {
        using var reader = ExecuteDbDataReader(CommandBehavior.Default);
        return reader.Read() ? reader.GetValue(0) : null;
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
        if (!TSql.TryParseExec(CommandText, out var name, out var arguments))
            return Sqlite().ExecuteReader(behavior);
        var call = new ProcedureCall(inner, arguments.ToDictionary(a => a.Key, a => _parameters.Find(a.Value)));
        return Procedures.Run(name, call);
    }

    private SqliteCommand Sqlite()
    {
        inner.CommandText = TSql.ToSqlite(CommandText);
        inner.Parameters.Clear();
        foreach (DbParameter parameter in _parameters)
            inner.Parameters.Add(parameter as SqliteParameter ?? new SqliteParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
        return inner;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            inner.Dispose();
        base.Dispose(disposing);
    }

    private sealed class ParameterList : DbParameterCollection
    {
        private readonly List<DbParameter> _items = new();

        public DbParameter Find(string name) =>
            _items.First(p => p.ParameterName.TrimStart('@') == name.TrimStart('@'));

        public override int Count => _items.Count;
        public override object SyncRoot => _items;
        public override int Add(object value) { _items.Add((DbParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (var value in values) Add(value); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) => _items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => _items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => _items.Remove((DbParameter)value);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = value;
    }
}
