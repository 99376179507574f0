// Stand-in for SQL Server that runs on SQLite: System.Data.SqlClient's SqlConnection and
// SqlException over Microsoft.Data.Sqlite, rewriting the T-SQL the code sends just enough for SQLite.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// A connection to the SQLite file named by a SQLite connection string (Data Source=x.db).
    /// </summary>
    public sealed class SqlConnection : DbConnection
    {
        internal SqliteConnection Inner { get; }

        public SqlConnection(string connectionString)
        {
            Inner = new SqliteConnection(connectionString);
        }

        public override string ConnectionString
        {
            get => Inner.ConnectionString;
            set => Inner.ConnectionString = value;
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Close() => Inner.Close();

        public override void Open()
        {
            if (string.IsNullOrEmpty(Inner.ConnectionString))
            {
                throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            }
            try
            {
                Inner.Open();
            }
            catch (SqliteException ex)
            {
                throw new SqlException(ex.Message, ex);
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            new SqlTransaction(this, Inner.BeginTransaction(isolationLevel));

        protected override DbCommand CreateDbCommand() => new SqlCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Thrown in place of the SQLite error of a failed command.
    /// </summary>
    public sealed class SqlException : DbException
    {
        /// <summary>
        /// This stub's SqlException carries only a message and the SQLite error as its inner
        /// exception; SqlClient's also gives the server's Number, Class, State and Errors, none of
        /// which exist here.
        /// </summary>
        internal SqlException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    internal sealed class SqlTransaction : DbTransaction
    {
        private readonly SqlConnection _connection;

        internal SqliteTransaction Inner { get; }

        internal SqlTransaction(SqlConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        protected override DbConnection DbConnection => _connection;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Runs its T-SQL text (or the named stored procedure) as the SQLite text TSql makes of it.
    /// </summary>
    internal sealed class SqlCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlConnection _connection;
        private SqlTransaction _transaction;

        public override string CommandText { get; set; } = "";

        public override int CommandTimeout
        {
            get => _inner.CommandTimeout;
            set => _inner.CommandTimeout = value;
        }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public override bool DesignTimeVisible { get; set; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set => _connection = (SqlConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set => _transaction = (SqlTransaction)value;
        }

        public override void Cancel() => _inner.Cancel();

        /// <summary>
        /// Prepare does nothing in this stub, unlike SqlClient, which prepares the command on the
        /// server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) =>
            Run(() => _inner.ExecuteReader(behavior), "SELECT NULL WHERE 0");

        public override int ExecuteNonQuery() => Run(() => _inner.ExecuteNonQuery(), null, -1);

        public override object ExecuteScalar() => Run(() => _inner.ExecuteScalar(), null);

        /// <summary>
        /// When the translated text is blank (a CREATE PROCEDURE script, or only SET NOCOUNT and IF
        /// SCHEMA_ID lines), nothing reaches SQLite: ExecuteNonQuery gives -1, ExecuteScalar null
        /// and a reader an empty result set.
        /// </summary>
        private T Run<T>(Func<T> execute, string whenEmpty, T emptyResult = default)
        {
            _inner.Connection = _connection.Inner;
            _inner.Transaction = _transaction?.Inner;
            try
            {
                var sql = TSql.Translate(_connection, CommandText, CommandType);
                if (string.IsNullOrWhiteSpace(sql))
                {
                    if (whenEmpty == null)
                    {
                        return emptyResult;
                    }
                    sql = whenEmpty;
                }
                _inner.CommandText = sql;
                foreach (SqliteParameter parameter in _inner.Parameters)
                {
                    // String parameters in the yyyy MMM dd hh:mm:ss tt form are rewritten to the
                    // stored date text, which SqlClient never does to a parameter value.
                    parameter.Value = TSql.DateParameter(parameter.Value);
                }
                return execute();
            }
            catch (SqliteException ex)
            {
                throw new SqlException(ex.Message, ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The T-SQL to SQLite rewriting, and the stored procedures learnt from CREATE PROCEDURE
    /// scripts (kept in memory per database file).
    /// </summary>
    internal static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;

        /// <summary>
        /// Procedures live only in this process's memory, keyed by database file and lower-cased
        /// name without schema, unlike SQL Server, which stores them in the database; a new process
        /// knows none until the CREATE script runs again.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (string[] Parameters, string Body)> Procedures = new ConcurrentDictionary<string, (string[], string)>();

        private static readonly Regex Go = new Regex(@"^[ \t]*GO[ \t]*;?[ \t]*\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        private static readonly Regex LineComment = new Regex(@"^[ \t]*--[^\n]*", RegexOptions.Multiline);
        private static readonly Regex CreateProcedure = new Regex(@"^\s*CREATE\s+(?:OR\s+ALTER\s+)?PROC(?:EDURE)?\s+(?<name>[\w\[\].]+)(?<parameters>.*?)\bAS\b(?<body>.*)$", Options);
        private static readonly Regex BeginEnd = new Regex(@"^\s*BEGIN\b(?<body>.*)\bEND\s*;?\s*$", Options);
        private static readonly Regex Exec = new Regex(@"^\s*EXEC(?:UTE)?\s+(?<name>[\w\[\].]+)\s*(?<arguments>.*)$", Options);
        private static readonly Regex Argument = new Regex(@"'(?:[^']|'')*'|[^,\s][^,]*", Options);
        private static readonly Regex Skip = new Regex(@"^\s*(?:SET\s+NOCOUNT\b|IF\s+SCHEMA_ID\b)", Options);
        private static readonly Regex CreateTableIfMissing = new Regex(@"^\s*IF\s+OBJECT_ID\s*\([^)]*\)\s+IS\s+NULL\s+CREATE\s+TABLE\s+", Options);
        private static readonly Regex Schema = new Regex(@"(?:\[(?:Collection|dbo|Logs)\]|\b(?:Collection|dbo|Logs))\s*\.\s*(?=[\[\w])", Options);
        private static readonly Regex Identity = new Regex(@"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", Options);
        private static readonly Regex MaxLength = new Regex(@"\(\s*MAX\s*\)", Options);
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s*\(?\s*(?<count>\d+)\s*\)?", Options);
        private static readonly Regex DateLiteral = new Regex(@"'(?<date>\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d+)'", Options);
        private static readonly Regex NumberComparison = new Regex(@"(?<![\w.@'])(?<column>[A-Za-z_][\w.]*)\s*(?<op><=|>=|<|>)\s*(?<number>-?\d+(?:\.\d+)?)(?![\w.])", Options);

        /// <summary>
        /// The SQLite text for a command: GO batches, CREATE PROCEDURE (learnt, giving no text),
        /// EXEC and CommandType.StoredProcedure (the procedure's body), then per statement the
        /// schema prefixes, TOP n, IF OBJECT_ID(...) IS NULL CREATE TABLE and the date literals.
        /// </summary>
        internal static string Translate(SqlConnection connection, string text, CommandType commandType)
        {
            if (commandType == CommandType.StoredProcedure)
            {
                return TranslateBatch(connection, Procedure(connection, text).Body);
            }
            // GO lines split the text into batches here, while SqlClient passes GO on to the
            // server, which rejects it as a syntax error.
            var batches = Go.Split(LineComment.Replace(text ?? "", ""))
                .Select(batch => TranslateBatch(connection, batch))
                .Where(sql => sql.Length > 0);
            return string.Join(";\n", batches);
        }

        /// <summary>
        /// A string parameter in the form "yyyy MMM dd hh:mm:ss tt" becomes the stored date form.
        /// </summary>
        internal static object DateParameter(object value)
        {
            if (value is string text && DateTime.TryParseExact(text, "yyyy MMM dd hh:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return StoredDate(date);
            }
            return value;
        }

        private static string StoredDate(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);

        private static string TranslateBatch(SqlConnection connection, string batch)
        {
            var create = CreateProcedure.Match(batch);
            if (create.Success)
            {
                var parameters = Regex.Matches(create.Groups["parameters"].Value, @"@(\w+)").Select(m => m.Groups[1].Value).ToArray();
                var body = create.Groups["body"].Value;
                var inner = BeginEnd.Match(body);
                Procedures[Key(connection, create.Groups["name"].Value)] = (parameters, inner.Success ? inner.Groups["body"].Value : body);
                return "";
            }
            var statements = SplitStatements(batch)
                .Select(statement => TranslateStatement(connection, statement))
                .Where(sql => !string.IsNullOrWhiteSpace(sql));
            return string.Join(";\n", statements);
        }

        private static string TranslateStatement(SqlConnection connection, string statement)
        {
            if (Skip.IsMatch(statement))
            {
                return "";
            }
            var exec = Exec.Match(statement);
            if (exec.Success)
            {
                // EXEC binds the procedure's parameters by position to the arguments given.
                var procedure = Procedure(connection, exec.Groups["name"].Value);
                var arguments = Argument.Matches(exec.Groups["arguments"].Value).Select(m => m.Value.Trim()).ToArray();
                var byName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < procedure.Parameters.Length && i < arguments.Length; i++)
                {
                    byName[procedure.Parameters[i]] = arguments[i];
                }
                // Arguments are pasted into the body text by position, where SQL Server binds them
                // as parameter values.
                var body = Regex.Replace(procedure.Body, @"@(\w+)", m => byName.TryGetValue(m.Groups[1].Value, out var argument) ? argument : m.Value);
                return TranslateBatch(connection, body);
            }
            var sql = CreateTableIfMissing.Replace(statement, "CREATE TABLE IF NOT EXISTS ");
            sql = Schema.Replace(sql, "");
            sql = Identity.Replace(sql, "INTEGER");
            sql = MaxLength.Replace(sql, "");
            var top = Top.Match(sql);
            if (top.Success)
            {
                sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups["count"].Value;
            }
            // A date written as 'yyyy-MM-dd HH:mm:ss.fff' is compared as text with the stored
            // 'yyyy-MM-dd HH:mm:ss.FFFFFFF', so it drops its trailing zeros the same way.
            sql = DateLiteral.Replace(sql, m => DateTime.TryParseExact(m.Groups["date"].Value, "yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? "'" + StoredDate(date) + "'" : m.Value);
            // Decimals are stored as text, so a column compared with a number is compared as a number.
            sql = NumberComparison.Replace(sql, m => $"CAST({m.Groups["column"].Value} AS REAL) {m.Groups["op"].Value} {m.Groups["number"].Value}");
            return sql;
        }

        private static (string[] Parameters, string Body) Procedure(SqlConnection connection, string name)
        {
            if (Procedures.TryGetValue(Key(connection, name), out var procedure))
            {
                return procedure;
            }
            throw new SqlException($"Could not find stored procedure '{name}'.", null);
        }

        private static string Key(SqlConnection connection, string name)
        {
            var database = string.IsNullOrEmpty(connection.Inner.DataSource) ? connection.ConnectionString : connection.Inner.DataSource;
            return database + "|" + name.Replace("[", "").Replace("]", "").Split('.').Last().ToLowerInvariant();
        }

        private static IEnumerable<string> SplitStatements(string batch)
        {
            var statement = new StringBuilder();
            var quoted = false;
            foreach (var c in batch)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                if (c == ';' && !quoted)
                {
                    yield return statement.ToString();
                    statement.Clear();
                }
                else
                {
                    statement.Append(c);
                }
            }
            yield return statement.ToString();
        }
    }
}
