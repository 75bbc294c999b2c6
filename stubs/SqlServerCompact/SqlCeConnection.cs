// Stand-in for SQL Server Compact 4.0's ADO.NET classes (System.Data.SqlServerCe), which cannot be had here.
// The connection hands every call on to SQLite (System.Data.SQLite).
using System.Data;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        private readonly SQLiteConnection m_connection;

        public SqlCeConnection(string connectionString)
        {
            // as SQL Server Compact, a connection opens only a database that exists (SqlCeEngine creates one)
            m_connection = new SQLiteConnection(new SQLiteConnectionStringBuilder(connectionString) { FailIfMissing = true }.ConnectionString);
        }

        public ConnectionState State
        {
            get { return m_connection.State; }
        }

        public void Open()
        {
            m_connection.Open();
        }

        public void Close()
        {
            m_connection.Close();
        }

        public SQLiteCommand CreateCommand()
        {
            return m_connection.CreateCommand();
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }
    }

    public class SqlCeEngine
    {
        private readonly string m_connectionString;

        public SqlCeEngine(string connectionString)
        {
            m_connectionString = connectionString;
        }

        /// <summary>
        /// Creates the empty database file the connection string names
        /// </summary>
        public void CreateDatabase()
        {
            // An existing file is simply opened here, whereas SQL Server Compact's CreateDatabase
            // throws when the file already exists.
            using (var connection = new SQLiteConnection(m_connectionString))
                connection.Open();
        }
    }

    public class SqlCeConnectionStringBuilder
    {
        private const int PageSize = 4096;
        private readonly SQLiteConnectionStringBuilder m_builder;

        public SqlCeConnectionStringBuilder(string connectionString)
        {
            m_builder = new SQLiteConnectionStringBuilder(connectionString);
        }

        /// <summary>
        /// Largest size of the database in MB
        /// </summary>
        public int MaxDatabaseSize
        {
            get { return (int)((long)m_builder.MaxPageCount * PageSize / (1024 * 1024)); }
            set
            {
                m_builder.PageSize = PageSize;
                m_builder.MaxPageCount = (int)((long)value * 1024 * 1024 / PageSize);
            }
        }

        public string ConnectionString
        {
            get { return m_builder.ConnectionString; }
        }
    }
}
