// Stands in for System.Data.OleDb.OleDbConnection (OLE DB to Access / SQL Server; not implemented on
// Mono): the members 001_BrateNia, 002_GalveTix and 004_renlatra call, handed on to MySqlConnector
// and a local MariaDB. The connection string is the app's own: its Provider part is dropped.
using System.Data.Common;
using MySqlConnector;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly MySqlConnection Inner;

        public OleDbConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            builder.Remove("Provider");
            Inner = new MySqlConnection(new MySqlConnectionStringBuilder(builder.ConnectionString) { NoBackslashEscapes = true }.ConnectionString);
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open()
        {
            Inner.Open();
            // Access keeps backslashes in literals as they are (paths, XML); NoBackslashEscapes above
            // makes MySqlConnector pass parameter values the same way.
            using (var cmd = new MySqlCommand("SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES')", Inner))
                cmd.ExecuteNonQuery();
        }

        public void Close() { Inner.Close(); }

        public void Dispose() { Inner.Dispose(); }

        /// <summary>Only "COLUMNS": TABLE_NAME and COLUMN_NAME of the tables in the current database.</summary>
        public DataTable GetSchema(string collectionName)
        {
            if (!string.Equals(collectionName, "COLUMNS", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(collectionName);
            var table = new DataTable("COLUMNS");
            using (var cmd = new MySqlCommand("SELECT TABLE_NAME, COLUMN_NAME FROM information_schema.COLUMNS " +
                                              "WHERE TABLE_SCHEMA = DATABASE() ORDER BY TABLE_NAME, ORDINAL_POSITION", Inner))
            using (var adapter = new MySqlDataAdapter(cmd))
                adapter.Fill(table);
            return table;
        }
    }
}
