// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is Windows-native: thin wrappers
// that hand the work to SQLite through Mono.Data.Sqlite, so that LINQ to SQL's SQL CE mode runs on
// a file under Mono. Only Data Source of the connection string matters to SQLite.
using System.Collections;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner { get; private set; }

        internal static string GetDataSource(string connectionString) =>
            (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value;
                Inner = new SqliteConnection("Data Source=" + GetDataSource(value));
            }
        }

        public override string Database => string.Empty;
        public override string DataSource => GetDataSource(_connectionString);
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = this };

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            new SqlCeTransaction(this, Inner.BeginTransaction(isolationLevel));

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }
        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
    }

    public sealed class SqlCeCommand : DbCommand
    {
        /// <summary>SQLite has no "SELECT TOP (n) ..."; it takes "SELECT ... LIMIT n".</summary>
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s*\(([^)]+)\)(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection { get => _connection; set => _connection = (SqlCeConnection)value; }
        protected override DbTransaction DbTransaction { get => _transaction; set => _transaction = (SqlCeTransaction)value; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();
        public override void Cancel() => _inner.Cancel();
        public override void Prepare() => Prepared().Prepare();
        public override int ExecuteNonQuery() => Prepared().ExecuteNonQuery();
        public override object ExecuteScalar() => Prepared().ExecuteScalar();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new SqlCeDataReader(Prepared().ExecuteReader(behavior));

        private SqliteCommand Prepared()
        {
            _inner.Connection = _connection?.Inner;
            _inner.Transaction = _transaction?.Inner;
            _inner.CommandText = Top.Replace(CommandText ?? string.Empty, "SELECT$2 LIMIT $1");
            return _inner;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader _inner;

        internal SqlCeDataReader(SqliteDataReader inner)
        {
            _inner = inner;
        }

        public override int Depth => _inner.Depth;
        public override int FieldCount => _inner.FieldCount;
        public override bool HasRows => _inner.HasRows;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;
        public override object this[int ordinal] => _inner[ordinal];
        public override object this[string name] => _inner[name];
        public override bool Read() => _inner.Read();
        public override bool NextResult() => _inner.NextResult();
        public override void Close() => _inner.Close();
        public override DataTable GetSchemaTable() => _inner.GetSchemaTable();
        public override IEnumerator GetEnumerator() => _inner.GetEnumerator();
        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);
        public override string GetName(int ordinal) => _inner.GetName(ordinal);
        public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
        public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);
        public override Type GetFieldType(int ordinal) => _inner.GetFieldType(ordinal);
        public override object GetValue(int ordinal) => _inner.GetValue(ordinal);
        public override int GetValues(object[] values) => _inner.GetValues(values);
        public override bool GetBoolean(int ordinal) => _inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => _inner.GetByte(ordinal);
        public override char GetChar(int ordinal) => _inner.GetChar(ordinal);
        public override DateTime GetDateTime(int ordinal) => _inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => _inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => _inner.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => _inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => _inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => _inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => _inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => _inner.GetInt64(ordinal);
        public override string GetString(int ordinal) => _inner.GetString(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) =>
            _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) =>
            _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
    }

    /// <summary>Creates the database file that a connection string's Data Source names.</summary>
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Mono.Data.Sqlite's CreateFile creates or truncates the file, so an existing database at
        /// that path is emptied here, whereas SQL Server Compact's CreateDatabase throws when the
        /// file already exists.
        /// </summary>
        public void CreateDatabase() => SqliteConnection.CreateFile(SqlCeConnection.GetDataSource(_connectionString));

        public void Dispose()
        {
        }
    }
}
