// Stand-in for SQL Server's ADO.NET provider over a SQLite file: an ADO.NET provider (invariant name
// SqlServerDialect, registered in Web.config) whose commands reach Mono.Data.Sqlite after TSql.Split and
// TSql.Rewrite, so that the AppUser database runs the handler's T-SQL.
using System.Data;
using System.Data.Common;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerDialect
{
    /// <summary>
    /// CreateDataAdapter and CreateCommandBuilder are not overridden here, so they give null from
    /// DbProviderFactory, unlike SqlClientFactory, which creates SQL Server ones.
    /// </summary>
    public sealed class SqlServerDialectFactory : DbProviderFactory
    {
        public static readonly SqlServerDialectFactory Instance = new SqlServerDialectFactory();

        static SqlServerDialectFactory()
        {
            SqliteFunction.RegisterFunction(typeof(IsNullFunction));
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
        }

        public override DbConnection CreateConnection() => new DialectConnection();
        public override DbCommand CreateCommand() => new DialectCommand(new SqliteCommand());
        /// <summary>
        /// Parameters are SqliteParameter objects, unlike SqlClientFactory, which creates
        /// SqlParameter.
        /// </summary>
        public override DbParameter CreateParameter() => new SqliteParameter();
    }

    public class DialectConnection : DbConnection
    {
        private readonly SqliteConnection inner = new SqliteConnection();

        internal SqliteConnection Inner => inner;

        public override string ConnectionString { get => inner.ConnectionString; set => inner.ConnectionString = value; }
        public override string Database => inner.Database;
        public override string DataSource => inner.DataSource;
        public override string ServerVersion => inner.ServerVersion;
        public override ConnectionState State => inner.State;
        public override void ChangeDatabase(string databaseName) => inner.ChangeDatabase(databaseName);
        public override void Open() => inner.Open();
        public override void Close() => inner.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new DialectCommand(inner.CreateCommand());

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class DialectCommand : DbCommand
    {
        private readonly SqliteCommand inner;
        private string text = "";

        public DialectCommand(SqliteCommand inner)
        {
            this.inner = inner;
        }

        /// <summary>The T-SQL as the caller wrote it; SQLite runs its statements rewritten.</summary>
        public override string CommandText
        {
            get => text;
            set
            {
                text = value ?? "";
                // SQLite runs the statements as TSql rewrote them, while the getter still returns
                // the T-SQL as set; SqlCommand sends its text to the server unchanged.
                inner.CommandText = string.Join(";\n", TSql.Split(text).Select(TSql.Rewrite));
            }
        }

        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get => inner.DesignTimeVisible; set => inner.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        protected override DbConnection DbConnection { get => inner.Connection; set => inner.Connection = (value as DialectConnection)?.Inner ?? (SqliteConnection)value; }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;
        protected override DbTransaction DbTransaction { get => inner.Transaction; set => inner.Transaction = (SqliteTransaction)value; }
        public override void Cancel() => inner.Cancel();
        public override void Prepare() => inner.Prepare();
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => inner.ExecuteReader(behavior);
        public override int ExecuteNonQuery() => inner.ExecuteNonQuery();
        public override object ExecuteScalar() => inner.ExecuteScalar();
    }
}
