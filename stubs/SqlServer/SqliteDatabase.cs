// Stand-in for SQL Server: SqlContext on SQLite. EnsureCreated makes the tables from the model,
// the SV_* view scripts that ship with the library are run after it, the database's own functions
// are registered with their C# bodies from Model.CustomDBFunction, and T-SQL's [dbo]. prefix is
// dropped from raw SQL.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Model;

namespace SqlServer
{
    public static class SqliteDatabase
    {
        // An open connection: ":memory:" (the default) lives as long as the connection.
        public static SqliteConnection Connect(string dataSource = ":memory:")
        {
            var connection = new SqliteConnection("Data Source=" + dataSource);
            connection.Open();
            connection.CreateFunction<string?, string?>("FN_ShadowText", CustomDBFunction.ShadowText, isDeterministic: true);
            connection.CreateFunction<string?, string?>(nameof(CustomDBFunction.ReplaceAndLower), CustomDBFunction.ReplaceAndLower, isDeterministic: true);
            return connection;
        }

        public static DbContextOptions<SqlContext> Options(SqliteConnection connection)
        {
            return new DbContextOptionsBuilder<SqlContext>().UseSqlite(connection).AddInterceptors(new TSqlInterceptor()).Options;
        }

        // Creates the tables and views once on a new database and hands back a context on it.
        public static SqlContext Open(SqliteConnection connection)
        {
            var db = new SqlContext(Options(connection));
            if (db.Database.EnsureCreated())
            {
                var assembly = typeof(SqlContext).Assembly;
                foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".sql")).Order())
                {
                    using var reader = new StreamReader(assembly.GetManifestResourceStream(name)!);
                    db.Database.ExecuteSqlRaw(reader.ReadToEnd());
                }
            }
            return db;
        }
    }

    public class TSqlInterceptor : DbCommandInterceptor
    {
        static readonly Regex DboPrefix = new(@"\[dbo\]\.\[(\w+)\]|\[dbo\]\.|\bdbo\.", RegexOptions.Compiled);

        // A table function call FROM FN_X(arg) reads the view FN_X that stands in for it (src/Model/Views), its Id column being the argument.
        static readonly Regex TableFunction = new(@"\bFROM\s+(FN_\w+)\s*\(([^()]*)\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        static void Rewrite(DbCommand command) => command.CommandText = TableFunction.Replace(DboPrefix.Replace(command.CommandText, m => m.Groups[1].Success ? m.Groups[1].Value : ""), "FROM (SELECT * FROM $1 WHERE Id = $2)");

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            Rewrite(command);
            return result;
        }

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
        {
            Rewrite(command);
            return ValueTask.FromResult(result);
        }
    }
}
