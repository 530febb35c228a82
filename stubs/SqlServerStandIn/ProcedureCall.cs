// Part of the SQL Server stand-in (see README): one `EXEC` call, its arguments and the SQLite it runs.
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

internal sealed class ProcedureCall
{
    private readonly SqliteCommand _command;
    private readonly Dictionary<string, DbParameter> _arguments;

    internal ProcedureCall(SqliteCommand command, Dictionary<string, DbParameter> arguments)
    {
        _command = command;
        _arguments = new(arguments, StringComparer.OrdinalIgnoreCase);
    }

    public object? this[string name] =>
        _arguments.TryGetValue(name, out var p) && p.Value is not (null or DBNull) ? p.Value : null;

    /// <summary>Sets an output parameter, as the type its DbType names.</summary>
    public void Out(string name, object? value)
    {
        var parameter = _arguments[name];
        var type = parameter.DbType switch
        {
            DbType.Boolean => typeof(bool),
            DbType.DateTime or DbType.DateTime2 => typeof(DateTime),
            DbType.Decimal => typeof(decimal),
            _ => typeof(int)
        };
        parameter.Value = value is null or DBNull ? DBNull.Value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>Runs SQLite with every input argument bound by its name, @Now, and the values as @v0, @v1, ...</summary>
    public SqliteCommand Sql(string sql, params object?[] values)
    {
        var command = _command.Connection!.CreateCommand();
        command.Transaction = _command.Transaction;
        command.CommandText = sql;
        foreach (var (name, parameter) in _arguments.Where(a => a.Value.Direction != ParameterDirection.Output))
            command.Parameters.AddWithValue("@" + name, parameter.Value ?? DBNull.Value);
        command.Parameters.AddWithValue("@Now", DateTime.Now);
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@v" + i, values[i] ?? DBNull.Value);
        return command;
    }

    public DbDataReader Rows(string sql, params object?[] values) => Sql(sql, values).ExecuteReader();

    public int Run(string sql, params object?[] values)
    {
        using var command = Sql(sql, values);
        return command.ExecuteNonQuery();
    }

    public object? Scalar(string sql, params object?[] values)
    {
        using var command = Sql(sql, values);
        return command.ExecuteScalar() is var value and not DBNull ? value : null;
    }
}
