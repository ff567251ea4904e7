// Stand-in for the third-party System.Data.SQLite provider (SQLiteConnection, SQLiteException),
// handing the work on to Mono's own Mono.Data.Sqlite, which runs on Debian's libsqlite3 on any
// processor (the served System.Data.SQLite.Core packages do not load under Mono here).
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteException : DbException
    {
        public SQLiteException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public override int ErrorCode { get { return InnerException is DbException ? ((DbException)InnerException).ErrorCode : base.ErrorCode; } }
    }

    /// <summary>A connection to a SQLite database file ("Data Source=path").</summary>
    public sealed class SQLiteConnection : DbConnection
    {
        private readonly SqliteConnection m_Conn = new SqliteConnection();

        public SQLiteConnection()
        {
        }

        public SQLiteConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return m_Conn.ConnectionString; }
            set { m_Conn.ConnectionString = value; }
        }

        public override string Database { get { return m_Conn.Database; } }
        public override string DataSource { get { return m_Conn.DataSource; } }
        public override string ServerVersion { get { return m_Conn.ServerVersion; } }
        public override ConnectionState State { get { return m_Conn.State; } }

        /// <summary>Opens the file; a missing folder or a file that is no database fails with SQLiteException.</summary>
        public override void Open()
        {
            try
            {
                m_Conn.Open();
            }
            catch (SqliteException ex)
            {
                throw new SQLiteException(ex.Message, ex);
            }
        }

        public override void Close()
        {
            m_Conn.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            m_Conn.ChangeDatabase(databaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return m_Conn.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return m_Conn.CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_Conn.Dispose();
            base.Dispose(disposing);
        }
    }
}
